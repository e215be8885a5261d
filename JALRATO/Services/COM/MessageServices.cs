using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using JALRATO.Helper.Extension;

namespace JALRATO.Services.COM
{
    /// <summary>
    /// Sends the program's notification e-mails. A message is a dictionary: SendTo, Subject, Body, and what it is about
    /// (ClassId, Reference, MsgType). There is no mail server here: the message goes to the stand-in outbox (stubs/Outbox).
    /// </summary>
    public static class MessageServices
    {
        /// <summary>Sends the message about <paramref name="pContext"/> (the object it tells of) and logs it.</summary>
        public static Task SendNotificationWithContextAsync(object pContext, Dictionary<string, string> pMessage, IEnumerable<string> pAttachments = null)
        {
            var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var key in new[] { "ClassId", "Reference", "MsgType" })
                headers[key] = pMessage.GetValueByKey(key, key == "ClassId" ? pContext?.GetType().ToString() ?? string.Empty : string.Empty);
            var file = Outbox.MailOutbox.Send(pMessage.GetValueByKey("SendTo", string.Empty), pMessage.GetValueByKey("Subject", string.Empty),
                pMessage.GetValueByKey("Body", string.Empty), headers, pAttachments);
            TextLogger.Log($"MAIL {headers["MsgType"]} {headers["Reference"]} to {pMessage.GetValueByKey("SendTo", string.Empty)}: {file}");
            return Task.CompletedTask;
        }
    }
}
