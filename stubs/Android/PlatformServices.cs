// Stand-in for the services Forms' Android platform gives Forms, headless: one main thread that
// runs its work in order, its timers, named sizes and the system resources.
namespace BriroVex.Stubs
{
    using System;
    using System.Collections.Concurrent;
    using System.IO;
    using System.Reflection;
    using System.Threading;
    using System.Threading.Tasks;
    using Xamarin.Forms;
    using Xamarin.Forms.Internals;

    internal static class MainThread
    {
        private static readonly BlockingCollection<Action> Work = new BlockingCollection<Action>();
        private static Thread thread;

        internal static bool IsCurrent => Thread.CurrentThread == thread;

        /// <summary>Starts the main thread once; idle runs each time its work runs out.</summary>
        internal static void Start(Action idle)
        {
            if (thread != null)
                return;
            thread = new Thread(() =>
            {
                SynchronizationContext.SetSynchronizationContext(new MainThreadContext());
                foreach (var action in Work.GetConsumingEnumerable())
                {
                    try
                    {
                        action();
                        if (Work.Count == 0)
                            idle();
                    }
                    catch (Exception ex)
                    {
                        // Work that throws is printed here and the loop goes on, unlike Android,
                        // where an unhandled exception on the main thread ends the app.
                        Console.Error.WriteLine("Unhandled exception on the main thread: " + ex);
                    }
                }
            }) { IsBackground = true, Name = "main" };
            thread.Start();
        }

        internal static void Post(Action action)
        {
            Work.Add(action);
        }

        /// <summary>Runs func on the main thread and waits for its result.</summary>
        internal static T Invoke<T>(Func<T> func)
        {
            if (IsCurrent)
                return func();
            var result = new TaskCompletionSource<T>();
            Post(() =>
            {
                try
                {
                    result.SetResult(func());
                }
                catch (Exception ex)
                {
                    result.SetException(ex);
                }
            });
            return result.Task.GetAwaiter().GetResult();
        }

        private class MainThreadContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state)
            {
                MainThread.Post(() => d(state));
            }

            public override void Send(SendOrPostCallback d, object state)
            {
                Invoke(() => { d(state); return true; });
            }

            public override SynchronizationContext CreateCopy()
            {
                return this;
            }
        }
    }

    internal class HeadlessPlatformServices : IPlatformServices
    {
        public bool IsInvokeRequired => !MainThread.IsCurrent;

        public string RuntimePlatform => Device.Android;

        /// <summary>
        /// Always Light in this stub, unlike Android's platform, which follows the phone's night
        /// mode.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action)
        {
            MainThread.Post(action);
        }

        /// <summary>As Android's handler does: the callback runs on the main thread after each
        /// interval, until it returns false.</summary>
        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Task.Delay(interval).ContinueWith(_ => MainThread.Post(() =>
            {
                if (callback())
                    StartTimer(interval, callback);
            }));
        }

        /// <summary>Android's sizes, in scaled pixels.</summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                case NamedSize.Body: return 16;
                case NamedSize.Caption: return 12;
                case NamedSize.Header: return 96;
                case NamedSize.Subtitle: return 16;
                case NamedSize.Title: return 24;
                default: return 14;
            }
        }

        public Color GetNamedColor(string name)
        {
            return Color.Default;
        }

        public Assembly[] GetAssemblies()
        {
            return AppDomain.CurrentDomain.GetAssemblies();
        }

        /// <summary>Nothing is measured on the terminal screen.</summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            // Always zero in this stub, unlike Android's platform, which measures the view's
            // native control.
            return new SizeRequest(Size.Zero);
        }

        /// <summary>
        /// Throws in this stub, unlike Android's platform, which gives a working animation ticker.
        /// </summary>
        public Ticker CreateTicker() => throw new NotSupportedException("The terminal screen has no animations.");

        public string GetHash(string input) => throw new NotSupportedException();

        public string GetMD5Hash(string input) => throw new NotSupportedException();

        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => throw new NotSupportedException();

        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();

        public void OpenUriAction(Uri uri) => throw new NotSupportedException();

        public void QuitApplication() => throw new NotSupportedException();
    }

    internal class SystemResourcesProvider : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources()
        {
            // Empty in this stub, unlike Android's provider, which fills the Device.Styles keys
            // such as the title and body styles.
            return new ResourceDictionary();
        }
    }
}
