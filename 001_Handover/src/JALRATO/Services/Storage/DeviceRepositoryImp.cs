/*
 * Key-value store backed by Xamarin.Essentials SecureStorage. Every failure is swallowed: reads
 * return false or null, and writes are logged.
 */
using JALRATO.Interfaces;
using System;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace JALRATO.Services.Storage
{
    public class DeviceRepositoryImp : IKeyValueRepository
    {
        public async Task<bool> IsKeyExistsAsync(string key)
        {
            try
            {
                var _res = await SecureStorage.GetAsync(key);
                // SecureStorage.GetAsync returns null for a missing key, so any non-null value,
                // even an empty one, counts as present.
                return (_res != null);
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// Returns null both for a missing key and on any storage error, so callers cannot tell the
        /// two apart.
        /// </summary>
        public async Task<string> LoadFromRepositoryAsync(string key, bool Decrypt)
        {
            try
            {
                var _res = await SecureStorage.GetAsync(key);
                return _res;
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        public async Task SaveToRepositoryAsync(string Key, string value, bool Encypt = false)
        {
            try
            {
                await SecureStorage.SetAsync(Key, value);
            }
            catch (Exception ex)
            {
                TextLogger.Log(ex);
            }
        }
    }
}
