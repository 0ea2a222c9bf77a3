// Stand-in for the phone's launcher: as Android does when the app's icon is tapped, it starts the
// installed app's activity that is marked MainLauncher, then runs the terminal screen.
namespace BriroVex.Stubs
{
    using System;
    using System.Linq;
    using System.Reflection;
    using Android.App;

    public static class Phone
    {
        // The app installed on this phone: the Droid head.
        private const string InstalledApp = "BriroVex.Android";

        public static Screen Start()
        {
            var launcher = Assembly.Load(InstalledApp).GetTypes()
                                   .Single(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            return Screen.Start(launcher);
        }

        public static void Main()
        {
            Start().Run(Console.In);
        }
    }
}
