/*
 * Declares two asynchronous picks, one giving a single string and the other an array, both from
 * the same three arguments.
 */
using System.Threading.Tasks;

namespace JALRATO.Services.Device
{
    /// <summary>Picks files on the device.</summary>
    public interface IFileActions
    {
        Task<string> SelectFileAsync(string pGroupName, string pExtention, string pQuestion);
        Task<string[]> SelectFilesAsync(string pGroupName, string pExtention, string pQuestion);
    }
}
