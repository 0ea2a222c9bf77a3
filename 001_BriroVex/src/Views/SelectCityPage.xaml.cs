/*
 * Code-behind for a Xamarin.Forms page whose XAML layout is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BriroVex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectCityPage : ContentPage
    {
        public SelectCityPage()
        {
            // Builds the controls declared in XAML; named elements are unusable before this call.
            InitializeComponent();
        }
    }
}
