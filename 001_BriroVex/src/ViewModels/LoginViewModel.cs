/*
 * Backs the login screen. It checks that email, password and a connection are present, then calls
 * User.LogIn with the trimmed values. It shows either a welcome or an error alert, and on success
 * broadcasts UserLoggedIn through MessagingCenter with the App as sender. While the call runs, the
 * spinner is shown and the buttons are disabled together.
 */
using System.Windows.Input;
using BriroVex.Helpers;
using BriroVex.Models;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace BriroVex.ViewModels
{
    public class LoginViewModel : BaseViewModel
    {
        private bool isSpinnerVisible;

        private string email = string.Empty;
        private string version = string.Empty;
        private string password = string.Empty;
        private bool areButtonsEnabled = true;

        public LoginViewModel()
        {
            Title = "Iniciar sesion";
            Version = AppInfo.VersionString;
            LogInCommand = new Command(() => TryToLogIn());
            // Opens the password-recovery web page in the system browser.
            RecoveryPasswordCommand = new Command(() => Launcher.OpenAsync("http://www.recargas.example/es-MX/Users/PasswordForgotten"));
        }

        public string Email { get => email; set => SetProperty(ref email, value); }
        public string Version { get => version; set => SetProperty(ref version, value); }
        public string Password { get => password; set => SetProperty(ref password, value); }
        public bool IsSpinnerVisible 
        {
            get => isSpinnerVisible;
            set
            {
                // Setting the spinner always sets the buttons to the opposite state, so they
                // cannot be pressed while a login runs.
                AreButtonsEnabled = !value;
                SetProperty(ref isSpinnerVisible, value);
            }
        }
        public bool AreButtonsEnabled { get => areButtonsEnabled; set => SetProperty(ref areButtonsEnabled, value); }
        public ICommand LogInCommand { get; }
        public ICommand RecoveryPasswordCommand { get; }

        private async void TryToLogIn()
        {
            if (string.IsNullOrWhiteSpace(Email))
            {
                await Application.Current.MainPage.DisplayAlert("Falta informacion", "Por favor ingresa tu correo", "Ok");
                return;
            }
            else if (string.IsNullOrWhiteSpace(Password))
            {
                await Application.Current.MainPage.DisplayAlert("Falta informacion", "Por favor ingresa la contraseña", "Ok");
                return;
            }
            else if (!Validations.DoesUserHaveInternetConnection())
            {
                await Application.Current.MainPage.DisplayAlert("Sin acceso a internet", "Conectate para cerrar tu sesion", "Ok");
                return;
            }

            IsSpinnerVisible = true;
            var result = await User.LogIn(Email.Trim(), Password.Trim());
            // Both a null result and a result without a User count as failure. The service message
            // is shown when there is one, and a generic text otherwise.
            if (result == null || result.User == null)
                await Application.Current.MainPage.DisplayAlert("Error", result?.Message ?? "Ocurrio un error, por favor intenta mas tarde", "Ok");
            else
            {
                await Application.Current.MainPage.DisplayAlert("Sesion iniciada", $"Bienvenido de nuevo {result.User.Name}", "Ok");
                MessagingCenter.Send((App)Application.Current, MessagingCenterStrings.UserLoggedIn);
            }
            // Reached after both outcomes, so the spinner hides and the buttons come back either
            // way.
            IsSpinnerVisible = false;
        }
    }
}
