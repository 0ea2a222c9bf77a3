using BriroVex.Helpers;
using BriroVex.Models;
using Microsoft.AppCenter.Crashes;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace BriroVex.ViewModels
{
    /// <summary>
    /// Drives ICC activation. Activate starts two things that share ShowClock, APICalls, LastError
    /// and IsBusy: a one-second countdown timer from 5:00 and a loop that calls StoreActivation
    /// every 30 seconds. Either side ends the run. The timer stops when time runs out, ShowClock
    /// goes false or APICalls reaches 7, and it then clears IsBusy and reports the outcome. The
    /// loop stops when the service allows recharge, when a reply is neither successful nor pending,
    /// or at 7 calls. After that, RechargeCommand calls ICC.Recharge, and Clean resets the inputs.
    /// </summary>
    class ActivationViewModel : BaseViewModel
    {
        private string _ICC;
        private bool _CanRecharge;
        private bool _ShowClock;
        private string _CountdownClock;
        private int _SecondsRemaining;
        /// <summary>
        /// Counts replies that did not allow recharge. Both the timer and the loop stop once it
        /// reaches 7.
        /// </summary>
        private int _APICalls;
        private string _LastError;
        private string _CityID;
        private string _City;
        private string _State;
        private string _Lada;
        /// <summary>
        /// Goes up by one on each Activate call, so an older polling loop can tell that a newer
        /// activation has taken over.
        /// </summary>
        private int _Activations;

        public ActivationViewModel()
        {
            Title = "Activacion ICC";
            ICC = string.Empty;

            ActivateCommand   = new Command(Activate);
            SelectCityCommand = new Command(SelectCity);
            RechargeCommand   = new Command(RechargeFromBtn);
            CleanCommand      = new Command(Clean);

            CanRecharge = false;
        }

        private async void SelectCity(object obj)
        {
            if (!Validations.DoesUserHaveInternetConnection())
            {
                await Application.Current.MainPage.DisplayAlert("Oops", "Parece que no tienes internet, revisa tu conexion", "Ok");
                return;
            }

            // The chosen city comes back through the ".." navigation query built in
            // SelectCityViewModel and lands in the CityID, City, State and Lada setters.
            await Shell.Current.GoToAsync("SelectCityPage");
        }



        private async void Activate(object obj)
        {
            // While a run is busy, a second press is ignored. Once the timer clears IsBusy a new
            // run may start, and the counter below then retires the old loop.
            if (IsBusy)
                return;

            if (!Validations.DoesUserHaveInternetConnection())
            {
                await Application.Current.MainPage.DisplayAlert("Oops", "Parece que no tienes internet, revisa tu conexion", "Ok");
                return;
            }

            if (string.IsNullOrWhiteSpace(ICC))
            {
                await Application.Current.MainPage.DisplayAlert("Oops", "Escanea el ICC", "Ok");
                return;
            }
            
            if (string.IsNullOrWhiteSpace(CityID))
            {
                await Application.Current.MainPage.DisplayAlert("Oops", "Selecciona la lada", "Ok");
                return;
            }

            CanRecharge = false;
            IsBusy = true;
            ShowClock = true;
            
            // 300 seconds is five minutes, which matches the initial "5:00" text.
            SecondsRemaining = 300;
            CountdownClock = $"Procesando: 5:00";
            APICalls = 0;
            LastError = null;
            
            // Ticks every second. Returning true keeps the timer going and returning false stops
            // it. For example, 125 remaining seconds shows as "Procesando: 2:05".
            Device.StartTimer(new TimeSpan(0, 0, 1), () =>
            {
                if (SecondsRemaining > 0 && ShowClock && APICalls < 7)
                {
                    Device.BeginInvokeOnMainThread(() => CountdownClock = string.Format("Procesando: {0}:{1:00}", SecondsRemaining / 60, SecondsRemaining % 60));
                    SecondsRemaining--;
                    return true;
                }
                else
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        ShowClock = false;
                        IsBusy = false;

                        // An in-process server message wins over a plain error, so the user is
                        // told to check again rather than shown the raw message.
                        if (ActivationSavedOrInProcess())
                            await Application.Current.MainPage.DisplayAlert("Mensaje", "La activacion sigue en proceso, presiona el boton nuevo para verificar el estado de la activacion", "Ok");
                        else if (!string.IsNullOrWhiteSpace(LastError))
                            await Application.Current.MainPage.DisplayAlert("Mensaje", LastError, "Ok");
                    });
                    
                    return false;
                }
            });

            bool monitorActivation = true;
            // Once a later activation has started, this loop leaves its shared state to that one.
            var activation = ++_Activations;
            // ShowClock turns false when the timer ends, so a loop that wakes from its delay after
            // expiry exits here.
            while (monitorActivation && ShowClock)
            {
                // CityID arrives from navigation as a string and is parsed to an int for the
                // request.
                var result = await Models.ICC.StoreActivation(int.Parse(CityID), this.ICC);
                // Checked right after the await, because another Activate may have started while
                // the request was in flight.
                if (activation != _Activations)
                    return;
                if (result.CanRecharge)
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        ShowClock = false;
                        monitorActivation = false;
                        LastError = null;
                        CanRecharge = true;
                        await Application.Current.MainPage.DisplayAlert("Mensaje", result.Message, "Ok");
                    });
                    break;
                }
                else
                {
                    APICalls++;
                    LastError = result.Message;
                    // For example, with ActivationPending true and APICalls 3 polling continues,
                    // but when APICalls reaches 7 it stops whatever the reply says.
                    monitorActivation = (result.Success || result.ActivationPending) && APICalls < 7;
                    if (monitorActivation)
                    {
                        // The retry alert is skipped for the two in-process messages, since those
                        // are normal while the activation proceeds.
                        if (!ActivationSavedOrInProcess())
                        {
                            Device.BeginInvokeOnMainThread(async () =>
                            {
                                await Application.Current.MainPage.DisplayAlert("Mensaje", LastError + ", intentando de nuevo", "Ok");
                            });
                        }

                        // Replies are 30 seconds apart. Seven calls need at most six waits, about
                        // 180 seconds, which is within the 300-second clock.
                        await Task.Delay(30000);
                        if (activation != _Activations)
                            return;
                    }
                    else
                        Device.BeginInvokeOnMainThread(() => ShowClock = false);
                }
            }

            IsBusy = false;
        }

        private bool ActivationSavedOrInProcess()
        {
            // Compares against exact server message strings, so any change in the service wording
            // breaks this check.
            return LastError == "La activacion sigue en proceso" || LastError == "Se registro la activacion correctamente";
        }

        /// <summary>
        /// Command needs a void handler, so this wraps the Task-returning Recharge.
        /// </summary>
        private async void RechargeFromBtn(object obj)
        {
            await Recharge(obj);
        }

        private async Task Recharge(object obj)
        {
            if (IsBusy)
                return;

            if (!Validations.DoesUserHaveInternetConnection())
            {
                await Application.Current.MainPage.DisplayAlert("Oops", "Parece que no tienes internet, revisa tu conexion", "Ok");
                return;
            }

            if (string.IsNullOrWhiteSpace(ICC))
            {
                await Application.Current.MainPage.DisplayAlert("Oops", "Escanea el ICC", "Ok");
                return;
            }

            if (string.IsNullOrWhiteSpace(CityID))
            {
                await Application.Current.MainPage.DisplayAlert("Oops", "Selecciona la lada", "Ok");
                return;
            }

            IsBusy = true;
            CanRecharge = false;

            var rechargeResult = await Models.ICC.Recharge(int.Parse(CityID), this.ICC);

            // The result is handled on the main thread, and IsBusy is cleared below without
            // waiting for this alert.
            Device.BeginInvokeOnMainThread(async () =>
            {
                // Success is judged only by this exact text. The Success flag is not read.
                if (rechargeResult.Text == "Activacion exitosa")
                {
                    Clean(obj);
                    await Application.Current.MainPage.DisplayAlert("Bien!", rechargeResult.Text, "Ok");
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert("Oops", rechargeResult.Text ?? "Ocurrio un error, intenta nuevamente", "Ok");
                    // The recharge button is enabled again so the user can retry with the same ICC
                    // and city.
                    CanRecharge = true;
                }
            });

            IsBusy = false;
        }

        /// <summary>
        /// Resets the scanned ICC and the chosen city. IsBusy and ShowClock are left unchanged.
        /// </summary>
        private void Clean(object obj)
        {
            CanRecharge = false;
            ICC = string.Empty;
            CityID = string.Empty;
            City = string.Empty;
            State = string.Empty;
            Lada = string.Empty;
        }

        public Command ActivateCommand { get; }
        public Command RechargeCommand { get; }
        public Command CleanCommand { get; }
        public Command SelectCityCommand { get; }

        public string ICC
        {
            get => _ICC;
            set => SetProperty(ref _ICC, value);
        }

        public bool CanRecharge
        {
            get => _CanRecharge;
            set => SetProperty(ref _CanRecharge, value);
        }

        public bool ShowClock
        {
            get => _ShowClock;
            set => SetProperty(ref _ShowClock, value);
        }

        public string CountdownClock
        {
            get => _CountdownClock;
            set => SetProperty(ref _CountdownClock, value);
        }

        public int SecondsRemaining
        {
            get => _SecondsRemaining;
            set => SetProperty(ref _SecondsRemaining, value);
        }

        public int APICalls
        {
            get => _APICalls;
            set => SetProperty(ref _APICalls, value);
        }

        public string LastError
        {
            get => _LastError;
            set => SetProperty(ref _LastError, value);
        }

        public string CityID
        {
            get => _CityID;
            set => SetProperty(ref _CityID, value);
        }

        public string City
        {
            get => _City;
            // SelectCityViewModel escapes City and State into the navigation query, and the setter
            // unescapes them. For example, "San%20Luis" is stored as "San Luis". Lada is stored as
            // received.
            set => SetProperty(ref _City, Uri.UnescapeDataString(value));
        }

        public string State
        {
            get => _State;
            set => SetProperty(ref _State, Uri.UnescapeDataString(value));
        }

        public string Lada
        {
            get => _Lada;
            set => SetProperty(ref _Lada, value);
        }
    }
}
