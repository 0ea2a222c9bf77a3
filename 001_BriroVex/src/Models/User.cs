/*
 * Represents a user stored in Realm, together with the server calls that sign in and sign out.
 * LogIn posts the credentials and the session's device ID to the server, stamps the returned user
 * with that device ID and saves it locally. Any exception in LogIn becomes a failed result that
 * carries the error message instead of being thrown. CloseSession asks the server to end the
 * session for this user on this device. Only when the server confirms does it delete every object
 * in the local Realm.
 */
namespace BriroVex.Models
{
    using Flurl.Http;
    using BriroVex.Helpers;
    using Microsoft.AppCenter.Crashes;
    using Realms;
    using System;
    using System.Collections.Generic;
    using System.Net.Http.Headers;
    using System.Threading.Tasks;

    /// <summary>
    /// Persisted in Realm by ID, so a later sign-in with the same ID updates the stored row.
    /// </summary>
    public class User : RealmObject
    {
        public class UserLogInRequest
        {
            public string Username { get; set; }
            public string Password { get; set; }
            public string DeviceID { get; set; }
            public string AppName { get; set; }

        }
        public class UserLogInResult
        {
            public bool IsValidUser { get; set; }
            public User User { get; set; }
            public string Message { get; set; }
        }

        private class CloseSessionResult
        {
            public bool SessionClosed { get; set; }
        }

        [PrimaryKey]
        public int ID { get; set; }
        public int RoleID { get; set; }
        public string Email { get; set; }
        public string Name { get; set; }
        public string Phone { get; set; }
        public string DeviceID { get; set; }


        /// <summary>
        /// Returns the server's result as it is, which may be null. The user is saved locally only
        /// when both the result and its User are non-null.
        /// </summary>
        public static async Task<UserLogInResult> LogIn(string user, string pass)
        {
            UserLogInRequest request;
            try
            {
                request = new UserLogInRequest
                {
                    Username = user,
                    Password = pass,
                    DeviceID = Session.Instance.DeviceID,
                    AppName = "BriroVex"
                };
                var result = await Settings.GetBaseRequest("Users/LogIn").PostJsonAsync(request).ReceiveJson<UserLogInResult>();
                if (result != null && result.User != null)
                {
                    // Overwrites any device ID the server returned with this session's device ID
                    // before saving.
                    result.User.DeviceID = Session.Instance.DeviceID;
                    var realm = LocalStorage.GetRealmInstance();
                    // With update set to true, a user whose ID is already stored is updated.
                    realm.Write(() => realm.Add(result.User, true));
                }
                return result;
            }
            catch (Exception ex)
            {
                // Only the username is attached to the error report; the password is left out.
                Crashes.TrackError(ex, new Dictionary<string, string> { { "user", user } });
                return new UserLogInResult
                {
                    IsValidUser = false,
                    Message = "Error: " + ex.GetMessageWithoutDomain()
                };
            }
        }

        public async Task<bool> CloseSession()
        {
            try
            {
                // The anonymous object's property names become the keys of the posted JSON body.
                var sessionData = new { UserID = ID, DeviceID = Session.Instance.DeviceID };
                var result = await Settings.GetBaseRequestWithAuth("Users/CloseSession").PostJsonAsync(sessionData).ReceiveJson<CloseSessionResult>();
                if (result != null && result.SessionClosed)
                {
                    await RemoveAllRealmObjects();
                    return true;
                }
            }
            catch
            {
            }
            // Reached on any exception, on a null result, or when SessionClosed is false, and in
            // each of these cases local data is left untouched.
            return false;
        }

        private async Task RemoveAllRealmObjects()
        {
            // blocking realm.RemoveAll();
            await Task.Run(() => {
                // A Realm instance belongs to the thread that opened it, so the background task
                // opens its own instance. RemoveAll deletes objects of every type in the Realm,
                // not only users.
                using (var realm = LocalStorage.GetRealmInstance())
                using (var trans = realm.BeginWrite())
                {
                    realm.RemoveAll();
                    trans.Commit();
                }
            });
        }
    }
}
