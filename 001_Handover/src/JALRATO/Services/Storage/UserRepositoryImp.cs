/*
 * Key-value store backed by Xamarin.Essentials Preferences. Its calls are synchronous, so results
 * are wrapped in completed tasks and errors are swallowed.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using JALRATO.Interfaces;

namespace JALRATO.Services.Storage
{
    public class UserRepositoryImp : IKeyValueRepository
    {
        public Task<bool> IsKeyExistsAsync(string key)
        {
            try
            {
                return Task.FromResult(Preferences.ContainsKey(key));
            }
            catch (Exception ex)
            {
                return Task.FromResult(false);
            }
        }

        public Task<string> LoadFromRepositoryAsync(string key, bool Decrypt = false)
        {
            try
            {
                // A missing key yields an empty string, whereas null is returned only when
                // Preferences throws.
                return Task.FromResult(Preferences.Get(key, ""));
            }
            catch (Exception ex)
            {
                return Task.FromResult<string>(null);
            }
        }

        public Task SaveToRepositoryAsync(string Key, string value, bool Encypt = false)
        {
            try
            {
                Preferences.Set(Key, value);
            }
            catch (Exception ex)
            {
                // Write failures are logged, and the returned task still completes normally.
                TextLogger.Log(ex);
            }
            return Task.CompletedTask;
        }
    }
}
