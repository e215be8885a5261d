using System.Collections.Generic;
using System.Threading.Tasks;

namespace JALRATO.Services.Device
{
    /// <summary>The device's camera and photo library: each call gives the path of a photo file (the app registers it).</summary>
    public interface IMediaService
    {
        Task<string> TakePhotoAsync();
        Task<string> PickPhotoAsync();
        Task<List<string>> PickPhotosAsync();
    }

    /// <summary>Facade over the registered <see cref="IMediaService"/>: with none registered, no photo is given.</summary>
    public static class MediaService
    {
        private static IMediaService Service => ServicesContainer.Get<IMediaService>();

        /// <summary>The path of a photo just taken; null when none.</summary>
        public static Task<string> TakePhotoAsync() => Service?.TakePhotoAsync() ?? Task.FromResult<string>(null);

        /// <summary>The path of a photo picked from the library; null when none.</summary>
        public static Task<string> PickPhotoAsync() => Service?.PickPhotoAsync() ?? Task.FromResult<string>(null);

        /// <summary>The paths of the photos picked from the library; empty when none.</summary>
        public static Task<List<string>> PickPhotosAsync() => Service?.PickPhotosAsync() ?? Task.FromResult(new List<string>());
    }
}
