/*
 * Sends one phone top-up request for the device in the current Session and returns the service's
 * text result. Any failure is reported to App Center Crashes with the request fields and becomes a
 * result carrying a generic retry message.
 */
using Flurl;
using Flurl.Http;
using Microsoft.AppCenter.Crashes;
using System;
using System.Threading.Tasks;

namespace BriroVex.Models
{
    public class Recharge
    {
        public class RechargeRequest
        {
            public string From { get; set; }
            public string PhoneToCharge { get; set; }
            public int? UserID { get; set; }
        }

        public class RechargeResult
        {
            public string Text { get; set; }
            public bool Success { get; set; }
        }

        public static async Task<RechargeResult> MakeRecharge(string Phone)
        {
            var data = new RechargeRequest() {
                From = Session.Instance.DeviceID,
                PhoneToCharge = Phone,
                UserID = null
            };

            try
            {
                return await Settings.GetBaseRequestWithAuth("Recharge/FromBriroVex")
                                    .PostJsonAsync(data)
                                    .ReceiveJson<RechargeResult>();
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex, new System.Collections.Generic.Dictionary<string, string>() { { "From", data.From }, { "PhoneToCharge", data.PhoneToCharge }, { "UserID", data.UserID.ToString() } });
                // Success keeps its default of false. RechargeViewModel judges success only by the
                // exact Text, so this always shows as an error alert.
                return new RechargeResult() { Text = "Error, intenta mas tarde" };
            }
        }
    }
}
