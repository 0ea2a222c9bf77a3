namespace BriroVex
{
    using System;
    using Xamarin.Essentials;

    /// <summary>
    /// What the app shares between its screens and its calls to the service.
    /// </summary>
    public class Session
    {
        public static Session Instance { get; } = new Session();

        /// <summary>
        /// This phone's id: made once and kept in the preferences, so the service pairs a sign-in
        /// with its close from one start to the next.
        /// </summary>
        public string DeviceID
        {
            get
            {
                var deviceID = Preferences.Get(nameof(DeviceID), string.Empty);
                if (string.IsNullOrEmpty(deviceID))
                {
                    deviceID = Guid.NewGuid().ToString();
                    Preferences.Set(nameof(DeviceID), deviceID);
                }
                return deviceID;
            }
        }

        /// <summary>
        /// Set by the scanner page; the activation page reads and clears it when it shows again.
        /// </summary>
        public string ScannedCode { get; set; }
    }
}
