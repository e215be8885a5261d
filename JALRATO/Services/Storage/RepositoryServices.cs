/*
 * Two static holders each keep one key-value repository, set by Register, and pass existence
 * checks, loads and saves on to it. Until one is registered, calls answer false, null or an
 * already finished task, and nothing is stored. The two classes work alike but keep separate
 * repositories.
 */
using System.Threading.Tasks;
using JALRATO.Interfaces;

namespace JALRATO.Services.Storage
{
    /// <summary>The user's settings (language ...), kept by the repository the app registers.</summary>
    public static class UserRepositoryService
    {
        /// <summary>
        /// Shared by every caller; a later Register replaces it, so the last registration wins.
        /// </summary>
        private static IKeyValueRepository _repository;

        public static void Register(IKeyValueRepository pRepository) => _repository = pRepository;

        /// <summary>
        /// With no repository a key never exists, so callers get false rather than an exception.
        /// </summary>
        public static Task<bool> IsKeyExistsAsync(string pKey) => _repository?.IsKeyExistsAsync(pKey) ?? Task.FromResult(false);

        /// <summary>
        /// Null when nothing is registered; pDecrypt reaches the repository unchanged.
        /// </summary>
        public static Task<string> LoadFromRepositoryAsync(string pKey, bool pDecrypt = false) => _repository?.LoadFromRepositoryAsync(pKey, pDecrypt) ?? Task.FromResult<string>(null);

        /// <summary>
        /// Without a repository the value is dropped, so a later load gives null.
        /// </summary>
        public static Task SaveToRepositoryAsync(string pKey, string pValue, bool pEncrypt = false) => _repository?.SaveToRepositoryAsync(pKey, pValue, pEncrypt) ?? Task.CompletedTask;
    }

    /// <summary>The device's secrets (credentials, connection ...), kept by the repository the app registers.</summary>
    public static class DeviceRepositoryService
    {
        /// <summary>
        /// Kept apart from the user holder's field, so the two can point at different stores.
        /// </summary>
        private static IKeyValueRepository _repository;

        public static void Register(IKeyValueRepository pRepository) => _repository = pRepository;

        public static Task<bool> IsKeyExistsAsync(string pKey) => _repository?.IsKeyExistsAsync(pKey) ?? Task.FromResult(false);

        public static Task<string> LoadFromRepositoryAsync(string pKey, bool pDecrypt = false) => _repository?.LoadFromRepositoryAsync(pKey, pDecrypt) ?? Task.FromResult<string>(null);

        public static Task SaveToRepositoryAsync(string pKey, string pValue, bool pEncrypt = false) => _repository?.SaveToRepositoryAsync(pKey, pValue, pEncrypt) ?? Task.CompletedTask;
    }
}
