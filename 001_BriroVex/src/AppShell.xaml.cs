using BriroVex.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BriroVex
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AppShell : Shell
    {
        public AppShell()
        {
            InitializeComponent();

            // The activation page goes to the city list by this route and comes back with "..".
            Routing.RegisterRoute(nameof(SelectCityPage), typeof(SelectCityPage));
        }
    }
}
