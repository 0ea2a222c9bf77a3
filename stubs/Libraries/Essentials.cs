// Stand-in for Xamarin.Essentials, whose netstandard build served here throws for these calls:
// the phone's own services, as this machine gives them. Preferences are kept as JSON in one file,
// preferences.json, in the app's data folder (LocalApplicationData, which XDG_DATA_HOME moves).
namespace Xamarin.Essentials
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Net.NetworkInformation;
    using System.Reflection;
    using System.Threading.Tasks;
    using Newtonsoft.Json;

    public enum NetworkAccess
    {
        None,
        Internet
    }

    public static class Connectivity
    {
        public static NetworkAccess NetworkAccess =>
            NetworkInterface.GetAllNetworkInterfaces().Any(n => n.OperationalStatus == OperationalStatus.Up
                                                                && n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                ? NetworkAccess.Internet
                : NetworkAccess.None;
    }

    public static class AppInfo
    {
        public static string VersionString => Assembly.GetEntryAssembly()?.GetName().Version?.ToString();
    }

    public static class Launcher
    {
        /// <summary>The phone would open its mail app or browser; here the address is written out.</summary>
        public static Task OpenAsync(string uri)
        {
            Console.WriteLine("Opening " + uri);
            return Task.CompletedTask;
        }
    }

    public static class Preferences
    {
        private static string FilePath => Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create),
            "preferences.json");

        public static string Get(string key, string defaultValue)
        {
            return Load().TryGetValue(key, out var value) ? value : defaultValue;
        }

        public static void Set(string key, string value)
        {
            var preferences = Load();
            preferences[key] = value;
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(preferences));
        }

        private static Dictionary<string, string> Load()
        {
            return File.Exists(FilePath)
                ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(FilePath))
                : new Dictionary<string, string>();
        }
    }
}
