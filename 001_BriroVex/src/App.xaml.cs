using System.Linq;
using BriroVex.Helpers;
using BriroVex.Models;
using BriroVex.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BriroVex
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class App : Application
    {
        public App()
        {
            InitializeComponent();

            // A stored user means the session is still open, so the app starts on the shell.
            if (LocalStorage.GetRealmInstance().All<User>().Any())
                MainPage = new AppShell();
            else
                MainPage = new NavigationPage(new LoginPage());
        }
    }
}
