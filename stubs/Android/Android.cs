// Stand-in for Xamarin.Android (Mono.Android), which can't be had here: what the Droid head calls.
namespace Android.App
{
    using System;
    using Android.OS;

    public class Activity
    {
        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        /// <summary>What Android does to start an activity; the screen calls it on the main thread.</summary>
        internal void PerformCreate(Bundle savedInstanceState)
        {
            OnCreate(savedInstanceState);
        }
    }

    /// <summary>Plays the manifest's part: the phone's launcher starts the activity marked MainLauncher.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
    }
}

namespace Android.OS
{
    public sealed class Bundle
    {
    }
}

namespace Android.Runtime
{
    public static class ResourceIdManager
    {
        /// <summary>The Resource classes call it; their ids are the given ones, so there is nothing to update.</summary>
        public static void UpdateIdValues()
        {
        }
    }
}
