// Stand-in for the product's cloud service portal (JALRATODataPortal): runs the named cloud service on the cloud's
// data file (CloudStore). The one service called is ResetPasswordService, which records the request; no mail is sent.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using JALRATO.Cloud;
using JALRATO.Helper.Extension;

namespace JALRATO.API
{
    public static class JALRATODataPortal
    {
        /// <summary>
        /// Runs the cloud service <paramref name="pService"/> with its arguments. The answer's Data["value"] starts with a status
        /// code: "100" done, "401" refused (wrong security code), "404" unknown account.
        /// </summary>
        public static Task<APIBOReader> RunAsync(string pService, Dictionary<string, string> pArgs)
        {
            pArgs ??= new Dictionary<string, string>();
            switch (pService)
            {
                case "ResetPasswordService":
                    return Task.FromResult(ResetPassword(pArgs.GetValueByKey("userid"), pArgs.GetValueByKey("securitycode")));
                default:
                    throw new NotSupportedException($"The cloud stand-in has no service {pService}");
            }
        }

        /// <summary>
        /// Records a request to reset the password of <paramref name="pUserId"/> in the cloud's data file (ResetRequests). The security
        /// code must be the user id's CRC in base 36, as the app makes it.
        /// </summary>
        private static APIBOReader ResetPassword(string pUserId, string pSecurityCode)
        {
            pUserId = (pUserId ?? string.Empty).Trim().ToLowerInvariant();
            string value;
            if (string.IsNullOrEmpty(pUserId) || pSecurityCode != pUserId.CRCToBase36())
            {
                value = "401 The request's security code does not match";
            }
            else
            {
                value = CloudStore.Change(d =>
                {
                    var subscriber = d.FindSubscriber(pUserId);
                    if (subscriber == null) return "404 No account uses " + pUserId;
                    d.ResetRequests.Add(new ResetRequestRecord
                    {
                        SubscriberId = subscriber.SubscriberId,
                        SecurityCode = pSecurityCode,
                        RequestedAt = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture),
                        Note = "recorded by the cloud stand-in; no mail is sent"
                    });
                    return "100 Request to reset the password of " + subscriber.SubscriberId + " is recorded";
                });
            }
            return new APIBOReader { Data = new Dictionary<string, object> { ["value"] = value }, Message = value };
        }
    }
}
