using System;
using BriroVex.Helpers;
using BriroVex.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BriroVex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage : ContentPage
    {
        public LoginPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            // Subscribed only while the page is visible, with the app as the subscriber; a sign-in
            // message from the app switches to the shell.
            MessagingCenter.Subscribe<App>(Xamarin.Forms.Application.Current, MessagingCenterStrings.UserLoggedIn, (sender) =>
            {
                Xamarin.Forms.Application.Current.MainPage = new AppShell();
            });
        }

        protected override void OnDisappearing()
        {
            // Unsubscribing stops a hidden page from replacing MainPage.
            MessagingCenter.Unsubscribe<App>(Xamarin.Forms.Application.Current, MessagingCenterStrings.UserLoggedIn);
        }
    }
}
