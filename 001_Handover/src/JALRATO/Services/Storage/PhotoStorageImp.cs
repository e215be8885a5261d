/*
 * File storage service named DevicePhoto that stores nothing: storing and fetching both hand back
 * the given name or id unchanged as completed tasks.
 */
using System.Threading.Tasks;
using Xamarin.Forms;

namespace JALRATO.Services.Storage
{
    public class PhotoStorageImp : IFileStorageService
    {
        Task<string> IFileStorageService.GetFileAsync(string pStorageFileId, string entity)
        {
            return Task.FromResult(pStorageFileId);
        }

        string IFileStorageService.GetServiceName()
        {
            return "DevicePhoto";
        }

        Task<string> IFileStorageService.StoreFileAsync(string pFileName, string pKeyWords)
        {
            return Task.FromResult(pFileName);
        }
    }
}
