using System;
using System.IO;

namespace JALRATO.Services
{
    /// <summary>The app's own data folder (HANDOVER_DATA, else the user's local application data).</summary>
    public static class FileRepository
    {
        public static string GetAppFolder()
        {
            var folder = Environment.GetEnvironmentVariable("HANDOVER_DATA");
            if (string.IsNullOrEmpty(folder))
                folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "Handover");
            Directory.CreateDirectory(folder);
            return folder;
        }
    }
}
