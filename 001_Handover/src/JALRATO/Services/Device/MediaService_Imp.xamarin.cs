/*
 * Wraps the Xamarin.Essentials media picker so that callers get file paths instead of FileResult
 * objects. Errors are shown through AlertService and turned into empty results.
 */
using Xamarin.Essentials;
using System;
using System.Threading.Tasks;
using System.IO;
using JALRATO.Services.UI;
using JALRATO.Helper;
using System.Collections.Generic;

namespace JALRATO.Services.Device
{
    public class MediaService_Imp : IMediaService
    {
        async Task<string> IMediaService.PickPhotoAsync()
        {
            try
            {
                var photo = await MediaPicker.PickPhotoAsync();
                if (photo != null)
                    return photo.FullPath;
            }
            catch (Exception ex)
            {
                AlertService.ShowError(ex);
            }
            // An empty string means the user cancelled or an error was already reported.
            return "";
        }

        async Task<List<string>> IMediaService.PickPhotosAsync()
        {
            // Only one photo is picked, so the list holds zero or one path.
            List<string> ret = new List<string>();
            try
            {
                var photo = await MediaPicker.PickPhotoAsync();
                if (photo != null) ret.Add(photo.FullPath);
            }
            catch (Exception ex)
            {
                AlertService.ShowError(ex);
            }
            return ret;
        }

        async Task<string> IMediaService.TakePhotoAsync()
        {
            try
            {
                var photo = await MediaPicker.CapturePhotoAsync(new MediaPickerOptions { Title = Voca.Translate("Take photo") });
                if (photo != null)
                {
                    // save the file into local storage
                    var newFile = Path.Combine(FileSystem.CacheDirectory, photo.FileName);
                    // The captured photo is copied into the app cache directory under its own file
                    // name, and the path of that copy is returned rather than the capture's path.
                    using (var stream = await photo.OpenReadAsync())
                    using (var newStream = File.OpenWrite(newFile))
                    {
                        await stream.CopyToAsync(newStream);
                        return newFile;
                    }
                }
            }
            catch (NotSupportedException)
            {
                // NotSupportedException is caught before the general handler, so a device without
                // a camera gets a translated message instead of an error report.
                AlertService.Alert(Voca.Translate("Taking photo is not supported on this device"));
            }
            catch (Exception ex)
            {
                AlertService.ShowError(ex);
            }
            return "";
        }
    }
}
