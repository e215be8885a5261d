/*
 * Declares storage of string values by key on the device: check a key, then load or save it,
 * optionally decrypted or encrypted.
 */
using System.Threading.Tasks;

namespace JALRATO.Interfaces
{
    /// <summary>Values kept by key on the device.</summary>
    public interface IKeyValueRepository
    {
        Task<bool> IsKeyExistsAsync(string key);
        Task<string> LoadFromRepositoryAsync(string key, bool Decrypt = false);
        Task SaveToRepositoryAsync(string Key, string value, bool Encypt = false);
    }
}
