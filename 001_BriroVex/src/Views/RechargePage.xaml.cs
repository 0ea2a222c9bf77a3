/*
 * Xamarin.Forms page whose layout is defined in XAML and compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BriroVex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RechargePage : ContentPage
    {
        public RechargePage()
        {
            // Builds the XAML-defined controls; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
