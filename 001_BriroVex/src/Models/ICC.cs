/*
 * Wraps three service calls for ICC work: saving an activation for a city, recharging an activated
 * ICC and fetching the city list. Each call builds its request through
 * Settings.GetBaseRequestWithAuth and posts JSON. The two ICC calls tag the body with the device
 * ID from Session. Any exception is reported to App Center Crashes, with the request fields as
 * properties, and is turned into a failure result or an empty list. Callers therefore never see an
 * exception from these calls and only inspect the returned object.
 */
using Flurl;
using Flurl.Http;
using Microsoft.AppCenter.Crashes;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BriroVex.Models
{
    public class ICC
    {
        public class StoreICCActivationRequest
        {
            public string ICC { get; set; }
            public int CityID { get; set; }
            public string From { get; set; }
        }

        public class StoreICCActivationResult
        {
            public bool Success { get; set; }
            public string Message { get; set; }
            /// <summary>
            /// When true, ActivationViewModel stops polling and enables its recharge button.
            /// </summary>
            public bool CanRecharge { get; set; }
            public string Phone { get; set; }
            /// <summary>
            /// ActivationViewModel keeps polling while either this or Success is true, so a pending
            /// activation is retried even when Success is false.
            /// </summary>
            public bool ActivationPending { get; set; }
        }

        public static async Task<StoreICCActivationResult> StoreActivation(int CityID, string ICC)
        {
            var data = new StoreICCActivationRequest() { CityID = CityID, ICC = ICC, From = Session.Instance.DeviceID };

            try
            {
                return await Settings.GetBaseRequestWithAuth("ICC/StoreICCActivation")
                            .PostJsonAsync(data)
                            .ReceiveJson<StoreICCActivationResult>();
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex, new Dictionary<string, string>() { { "CityID", data.CityID.ToString() }, { "ICC", data.ICC }, { "From", data.From } });
                // CanRecharge and ActivationPending stay false here, so an activation poll that
                // hits a connection error stops instead of retrying.
                return new StoreICCActivationResult() { Success = false, Message = "Error: Error en la conexion" };
            }
        }

        public class RechargeICCActivationRequest
        {
            public string From { get; set; }
            public string ICC { get; set; }
            public int CityID { get; set; }
            public int? UserID { get; set; }
        }

        public static async Task<Recharge.RechargeResult> Recharge(int CityID, string ICC)
        {
            var data = new RechargeICCActivationRequest() { CityID = CityID, ICC = ICC, From = Session.Instance.DeviceID, UserID = null };

            try
            {
                return await Settings.GetBaseRequestWithAuth("ICC/RechargeICCActivation")
                                .PostJsonAsync(data)
                                .ReceiveJson<Recharge.RechargeResult>();
            }
            catch (Exception ex)
            {
                // UserID is always null in this request, and ToString on a null int? gives an
                // empty string, so the reported property is blank.
                Crashes.TrackError(ex, new Dictionary<string, string>() { { "From", data.From }, { "ICC", data.ICC }, { "CityID", data.CityID.ToString() }, { "UserID", data.UserID.ToString() } });
                return new Recharge.RechargeResult() { Success = false, Text = "Error: Error en la conexion" };
            }
        }

        public class GetCitiesResult
        {
            public List<City> Cities { get; set; }
        }

        public static async Task<List<City>> GetCities()
        {
            try
            {
                var result = await Settings.GetBaseRequestWithAuth("ICC/GetCities")
                                .PostJsonAsync(new { })
                                .ReceiveJson<GetCitiesResult>();

                return result.Cities;
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex, new Dictionary<string, string>() { { "UserID", "-1" } });
                // An empty list raises no exception, so the city picker shows no cities and no
                // error alert.
                return new List<City>();
            }
        }
    }
}
