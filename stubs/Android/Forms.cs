// Stand-in for Forms' Android platform (Xamarin.Forms.Platform.Android), which can't be had here:
// what the Droid head calls. The app is shown on the terminal screen instead of Android's views.
namespace Xamarin.Forms.Platform.Android
{
    using BriroVex.Stubs;

    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        internal Application Application { get; private set; }

        protected void LoadApplication(Application application)
        {
            Application = application;
            Screen.Current.Show(application);
        }
    }
}

namespace Xamarin.Forms
{
    using BriroVex.Stubs;
    using Xamarin.Forms.Internals;
    using Xamarin.Forms.Platform.Android;

    public static class Forms
    {
        /// <summary>Puts in place, headless, what Android's platform gives Forms.</summary>
        public static void Init(global::Android.App.Activity activity, global::Android.OS.Bundle bundle)
        {
            Device.PlatformServices = new HeadlessPlatformServices();
            DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();

            // As on Android, an activity shows the alerts of its own application's pages only.
            MessagingCenter.Subscribe<Page, AlertArguments>(activity, Page.AlertSignalName, (page, alert) =>
            {
                Element element = page;
                while (element.Parent != null)
                    element = element.Parent;
                if (element == ((FormsAppCompatActivity)activity).Application)
                    Screen.Current.Alert(alert);
            });
        }
    }
}
