/*
 * Backs the phone top-up screen. Recharge ignores presses while busy, then checks the connection
 * and that the phone is exactly ten digits before calling Recharge.MakeRecharge. Success is
 * recognised only by the exact result text, and a success also clears the phone field.
 */
using BriroVex.Helpers;
using BriroVex.Models;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace BriroVex.ViewModels
{
    public class RechargeViewModel : BaseViewModel
    {
        private const int PhoneLength = 10;
        private string _Phone;

        public RechargeViewModel()
        {
            Title = "Recargar numero";
            RechargeCommand = new Command(() => Recharge());
        }

        private async void Recharge()
        {
            if (IsBusy)
                return;

            if (!Validations.DoesUserHaveInternetConnection())
            {
                await Application.Current.MainPage.DisplayAlert("Oops", "Parece que no tienes internet, revisa tu conexion", "Ok");
                return;
            }

            if (string.IsNullOrWhiteSpace(Phone))
            {
                await Application.Current.MainPage.DisplayAlert("Oops", "Ingresa el telefono", "Ok");
                return;
            }
            else if (!IsPhoneValid(Phone))
            {
                await Application.Current.MainPage.DisplayAlert("Oops", "El telefono no es valido", "Ok");
                return;
            }

            IsBusy = true;

            var rechargeResult = await Models.Recharge.MakeRecharge(Phone.Trim());

            if (rechargeResult.Text == "Activacion exitosa")
            {
                Phone = string.Empty;
                await Application.Current.MainPage.DisplayAlert("Bien!", rechargeResult.Text, "Ok");
            }
            else
                await Application.Current.MainPage.DisplayAlert("Oops", rechargeResult.Text ?? "Ocurrio un error, intenta nuevamente", "Ok");

            IsBusy = false;
        }

        /// <summary>
        /// Valid means exactly PhoneLength characters, each of which parses alone as an int. For
        /// example "5512345678" passes, but "55-1234567" fails on the dash.
        /// </summary>
        bool IsPhoneValid(string phone)
        {
            if (phone.Length != PhoneLength) return false;

            for (int i = 0; i < PhoneLength; i++)
            {
                // A single character parses only when it is a digit from 0 to 9. A sign or a space
                // on its own does not parse.
                if (!int.TryParse(phone[i].ToString(), out _))
                    return false;
            }

            return true;
        }

        public ICommand RechargeCommand { get; }

        public string Phone
        {
            get => _Phone;
            set => SetProperty(ref _Phone, value);
        }
    }
}
