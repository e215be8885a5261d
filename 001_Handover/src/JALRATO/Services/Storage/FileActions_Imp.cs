/*
 * Lets the user pick one file or several through the Xamarin.Essentials file picker and returns
 * their full paths. Both pick methods build PickOptions titled with the question and filtered by
 * the type that GetFileType derives from the group name or extension. A failure ends in an empty
 * string or an empty array rather than an exception.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using JALRATO.Helper.Extension;
using JALRATO.Views.Dialog;
using System.Collections.Generic;

namespace JALRATO.Services.Storage
{
    public class FileActions_Imp : Device.IFileActions
    {
        async Task<string> Device.IFileActions.SelectFileAsync(string pGroupName, string pExtention, string pQuestion)
        {
            try
            {
                var fileType = GetFileType(pGroupName, pExtention);
                PickOptions _filePicker = new PickOptions { PickerTitle = pQuestion};
                // A null type leaves FileTypes unset, so the picker keeps its default filter.
                if (fileType != null) _filePicker.FileTypes = fileType;
                var file = await FilePicker.PickAsync(_filePicker);
                return file.FullPath;
            }
            catch (Exception ex)
            {
            }
            // Reached only when the try block throws, so callers must treat an empty string as no
            // selection.
            return "";
        }

        /// <summary>
        /// Group name is tested before extension and the first match wins, so group "images" with
        /// extension "pdf" yields Images; null means no filter.
        /// </summary>
        private static FilePickerFileType GetFileType(string pGroupName, string pExtention)
        {
            FilePickerFileType fileType = null;
            if (pGroupName.MatchesRegExp("images", true))
                fileType = FilePickerFileType.Images;
            else if (pGroupName.MatchesRegExp("videos", true))
                fileType = FilePickerFileType.Videos;
            else if (pExtention.MatchesRegExp("png", true)) fileType = FilePickerFileType.Png;
            else if (pExtention.MatchesRegExp("pdf", true)) fileType = FilePickerFileType.Pdf;
            else if (pExtention.MatchesRegExp("jpeg", true)) fileType = FilePickerFileType.Jpeg;
            else if (!string.IsNullOrEmpty(pExtention))
                fileType = new FilePickerFileType(
                    new Dictionary<DevicePlatform, IEnumerable<string>>
                    {
                    { DevicePlatform.iOS, new[] { pExtention } },
                    { DevicePlatform.Android, new[] { pExtention } },
                    { DevicePlatform.UWP, new[] { pExtention } },
                    { DevicePlatform.macOS, new[] { pExtention } }
                    });

            return fileType;
        }

        async Task<string[]> Device.IFileActions.SelectFilesAsync(string pGroupName, string pExtention, string pQuestion)
        {
            try
            {
                var fileType = GetFileType(pGroupName, pExtention);
                PickOptions _filePicker = new PickOptions { PickerTitle = pQuestion };
                if (fileType != null) _filePicker.FileTypes = fileType;
                var file = await FilePicker.PickMultipleAsync(_filePicker);
                // Paths keep the order of the picker's results.
                return file.Select(itm=>itm.FullPath).ToArray();
            }
            catch (Exception ex)
            {
            }
            // Returned when anything in the try block throws, so callers get an empty array
            // instead of an error.
            return new string[0];
        }
    }
}
