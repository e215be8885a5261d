// Stands in for the mail server that the program's notification e-mails are handed to (there is none here):
// each message is written as a text file into an outbox folder, where a person or a test can read it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Outbox
{
    /// <summary>
    /// The outbox: the folder HANDOVER_OUTBOX, else "outbox" in the app's data folder (HANDOVER_DATA, else the user's
    /// local application data/Handover). One file per message: header lines ("To: ...", "Subject: ...", further headers),
    /// a blank line, the body.
    /// </summary>
    public static class MailOutbox
    {
        public static string Folder
        {
            get
            {
                var folder = Environment.GetEnvironmentVariable("HANDOVER_OUTBOX");
                if (string.IsNullOrEmpty(folder))
                {
                    var data = Environment.GetEnvironmentVariable("HANDOVER_DATA");
                    if (string.IsNullOrEmpty(data))
                        data = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "Handover");
                    folder = Path.Combine(data, "outbox");
                }
                Directory.CreateDirectory(folder);
                return folder;
            }
        }

        /// <summary>Accepts a message for <paramref name="pTo"/>; returns the file it was written to.</summary>
        public static string Send(string pTo, string pSubject, string pBody, IDictionary<string, string> pHeaders = null, IEnumerable<string> pAttachments = null)
        {
            if (string.IsNullOrWhiteSpace(pTo)) throw new ArgumentException("A message needs a recipient", nameof(pTo));
            var text = new StringBuilder();
            text.Append("To: ").AppendLine(pTo);
            text.Append("Subject: ").AppendLine(pSubject ?? string.Empty);
            text.Append("Date: ").AppendLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            if (pHeaders != null)
                foreach (var header in pHeaders) text.Append(header.Key).Append(": ").AppendLine(header.Value);
            if (pAttachments != null)
                foreach (var file in pAttachments) text.Append("Attachment: ").AppendLine(file);
            text.AppendLine().Append(pBody ?? string.Empty);
            var path = Path.Combine(Folder, $"{DateTime.Now:yyyyMMddHHmmssfff}-{Guid.NewGuid():N}.txt");
            File.WriteAllText(path, text.ToString());
            return path;
        }
    }
}
