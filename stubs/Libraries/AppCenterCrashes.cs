// Stand-in for App Center Crashes (Microsoft.AppCenter.Crashes), which NuGet doesn't serve here:
// each error report is one line on standard error.
namespace Microsoft.AppCenter.Crashes
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public static class Crashes
    {
        public static void TrackError(Exception exception, IDictionary<string, string> properties = null)
        {
            var details = properties == null ? string.Empty : " " + string.Join(", ", properties.Select(p => p.Key + "=" + p.Value));
            Console.Error.WriteLine($"App Center error report: {exception.GetType().FullName}: {exception.Message}{details}");
        }
    }
}
