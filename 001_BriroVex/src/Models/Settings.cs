/*
 * Builds service URLs by joining a base address with a service path. The authenticated builder
 * also attaches fixed app-token, UserID and KEY headers to every request.
 */
using Flurl;
using Flurl.Http;
using Microsoft.AppCenter.Crashes;

namespace BriroVex.Models
{
    class Settings
    {
        /// <summary>
        /// The variable is read on every access, so changing it affects the next request without a
        /// restart.
        /// </summary>
        static string BaseURL => System.Environment.GetEnvironmentVariable("BRIROVEX_API_URL") ?? "https://www.recargas.example/API/V2/";
        public static string GetBaseRequest(string restService)
        {
            return Url.Combine(BaseURL, restService);
        }

        public static IFlurlRequest GetBaseRequestWithAuth(string restService)
        {
            return Url.Combine(BaseURL, restService)
                            .WithHeaders(new
                            {
                                BriroVexAppToken = "YOUR_APP_TOKEN",
                                UserID = -1,
                                KEY = 0.1
                            }, true);
        }
    }
}
