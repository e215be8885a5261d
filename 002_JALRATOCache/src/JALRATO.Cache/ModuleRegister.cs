/*
 * Registers a CacheServiceFactory as the ICacheServiceFactory service. It also offers two static
 * helpers: one wipes every cache file, and one empties the shared memory cache.
 */
using JALRATO.Cache;
using JALRATO.Cache.SharedMemory;
using JALRATO.Helper.Extension;
using JALRATO.Helper.Interfaces;
using JALRATO.Services.Cache;
using JALRATO.Services.Info;
using System;
using System.IO;

namespace JALRATO.Cache
{
    public class ModuleRegister : IModuleServices
    {
        /// <summary>
        /// Builds a register and runs its AddModuleServices, so callers need no instance.
        /// </summary>
        public static void CheckIn()
        {
            IModuleServices moduleServices = new ModuleRegister();
            moduleServices?.AddModuleServices();
        }

        void IModuleServices.AddModuleServices()
        {
            ServicesContainer.Register<ICacheServiceFactory>(new CacheServiceFactory());
        }

        public static void CleanAllCacheFiles()
        {
            try
            {
                // Deletes every ".lanleteccache" file with no keep-list rules, unlike the
                // LocalFile.ResetCache command. Errors are ignored.
                string[] files = Directory.GetFiles(LocalFile.ResetCache.GetTempPath(), "*.lanleteccache");
                if (files != null && files.Count() > 0)
                {
                    foreach (string file in files)
                    {
                        File.Delete(file);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        public static void RemoveMemoryCache()
        {
            try
            {
                // "Memory" has no "F:" prefix, and the memory cache field is static, so this new
                // factory still returns the same SharedMemory.CacheManager the application uses.
                CacheManager iCacheServiceFactory = ((ICacheServiceFactory)new CacheServiceFactory()).GetCacheService("Memory") as CacheManager;
                if (iCacheServiceFactory != null)
                {
                    iCacheServiceFactory.CleanAllCache();
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
