using System;
using ZXing.Net.Mobile.Forms;
using BriroVex.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BriroVex.Views
{
    [QueryProperty(nameof(CityID), nameof(CityID))]
    [QueryProperty(nameof(City), nameof(City))]
    [QueryProperty(nameof(State), nameof(State))]
    [QueryProperty(nameof(Lada), nameof(Lada))]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ActivationPage : ContentPage
    {
        /// <summary>
        /// Each query setter writes straight into the view model, so BindingContext must already be
        /// an ActivationViewModel (set in the XAML) when navigation applies these values, or the
        /// setter throws.
        /// </summary>
        public string CityID
        {
            set
            {
                ((ViewModels.ActivationViewModel)BindingContext).CityID = value;
            }
        }

        public string City
        {
            set
            {
                ((ViewModels.ActivationViewModel)BindingContext).City = value;
            }
        }

        public string State
        {
            set
            {
                ((ViewModels.ActivationViewModel)BindingContext).State = value;
            }
        }

        public string Lada
        {
            set
            {
                ((ViewModels.ActivationViewModel)BindingContext).Lada = value;
            }
        }

        public ActivationPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            // The scan result reaches this page through the Session singleton: the scanner page
            // stores it, pops itself, and this page copies it into ICC when it reappears.
            if (!string.IsNullOrWhiteSpace(Session.Instance.ScannedCode))
            {
                ((ViewModels.ActivationViewModel)BindingContext).ICC = Session.Instance.ScannedCode;
                // Clearing the code makes it apply only once, so a later return to this page does
                // not overwrite an ICC edited by hand.
                Session.Instance.ScannedCode = null;
            }
        }

        async void ScanICC_Clicked(object sender, EventArgs e)
        {
            await ScanICC();
        }

        async System.Threading.Tasks.Task ScanICC()
        {
            try
            {
                ZXingScannerPage scanPage = Scanning.GetScanningPage("Escanea el codigo de barras", "Escanea ICC");
                scanPage.OnScanResult += (result) =>
                {
                    // Scanning stops at the first result so that later frames do not fire the
                    // handler again and pop a second page.
                    scanPage.IsScanning = false;
                    Session.Instance.ScannedCode = result.Text;

                    // OnScanResult can fire off the UI thread, and navigation must run on the main
                    // thread.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await Navigation.PopAsync();
                    });
                };

                await Navigation.PushAsync(scanPage);
            }
            catch (Exception ex)
            {
                // Only failures while building or pushing the scanner page reach this alert;
                // exceptions inside the result callback are not caught here.
                await DisplayAlert("Error", ex.Message, "OK");
            }
        }
    }
}
