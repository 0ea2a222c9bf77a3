/*
 * Backs the About screen by showing the app version, the signed-in user and an icon credit, and by
 * offering commands to email support and to sign out. The constructor and CloseSession both take
 * the first User from the local Realm store. First throws when no user is stored, so the screen
 * depends on a prior login having saved one.
 */
using System;
using System.Linq;
using System.Net;
using System.Windows.Input;
using BriroVex.Helpers;
using BriroVex.Models;
using Microsoft.AppCenter.Crashes;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace BriroVex.ViewModels
{
    public class AboutViewModel : BaseViewModel
    {
        private string _IconsDisclaimer;
        private string _AppVersion = string.Empty;
        private string loggedAs = string.Empty;

        public AboutViewModel()
        {
            Title = "Acerca de";
            AppVersion = $"BRIROVEX v{AppInfo.VersionString}";
            OpenWebCommand = new Command(() => SendEmail());
            CloseSessionCommand = new Command(() => CloseSession());
            IconsDisclaimer = "Iconos diseñados por Freepik from www.flaticon.es";
            // First throws InvalidOperationException when the store holds no User, and that would
            // make building the view model fail.
            var user = LocalStorage.GetRealmInstance().All<User>().First();
            LoggedAs = $"Sesion iniciada como {user.Name} ({user.Email})";
        }

        private static async void SendEmail()
        {
            var subject  = "Email desde BriroVex app";
            var body     = $"Hola equipo de BriroVex, {Environment.NewLine}{Environment.NewLine}Los contacto por...";
            var to       = "soporte@recargas.example";

            try
            {
                // On Android the subject and body go into the mailto URI unencoded. On other
                // platforms they are URL-encoded first.
                var uri = Device.RuntimePlatform == Device.Android
                              ? $"mailto:{to}?subject={subject}&body={body}"
                              : $"mailto:{to}?subject={WebUtility.UrlEncode(subject)}&body={WebUtility.UrlEncode(body)}";
                
                await Launcher.OpenAsync(uri);
            }
            catch (Exception ex)
            {
                // If no mail app can be opened, the error is only reported to Crashes and the user
                // sees nothing.
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Closes the session on the service, then replaces the whole navigation root with a fresh
        /// login page, so the previous pages cannot be returned to with Back.
        /// </summary>
        private static async void CloseSession()
        {
            var user = LocalStorage.GetRealmInstance().All<User>().First();
            // When the service reports failure, the user stays signed in on this page and only
            // sees an alert.
            if (!await user.CloseSession())
            {
                await Application.Current.MainPage.DisplayAlert("Oops", "No se pudo cerrar la sesion, intenta mas tarde", "Ok");
                return;
            }

            Application.Current.MainPage = new NavigationPage(new Views.LoginPage());
            // The confirmation alert is shown on the new login page, because MainPage has already
            // been replaced.
            await Application.Current.MainPage.DisplayAlert("Listo", "Se cerro la sesion correctamente", "Ok");
        }

        public ICommand OpenWebCommand { get; }
        public ICommand CloseSessionCommand { get; }
        public string AppVersion { get => _AppVersion;  set => SetProperty(ref _AppVersion, value); }
        public string LoggedAs { get => loggedAs; set => SetProperty(ref loggedAs, value); }
        public string IconsDisclaimer { get => _IconsDisclaimer; set => SetProperty(ref _IconsDisclaimer, value); }
    }
}
