/*
 * A menu command that empties the in-memory caches. It asks the registered factory for the
 * "D:Memory" and "Memory" services and resets each one whose type matches the expected manager. It
 * alerts with the count of entries removed when that count is above zero, and any error ends it
 * silently.
 */
using System;
using JALRATO.Helper;
using JALRATO.Helper.Extension;
using JALRATO.Interfaces;
using JALRATO.Services;
using JALRATO.Services.Cache;
using JALRATO.Services.UI;
using System.Threading.Tasks;

namespace JALRATO.Cache.SharedMemory
{
    [LanletecCommand(Desc = "Clear Cached Data", ImageCode = "RemoveDataItems")]
    public class ResetCache : IRunable
    {
        Task IRunable.RunAsync(CmdArg args)
        {
            try
            {
                ICacheServiceFactory iCacheServiceFactory = ServicesContainer.Get<ICacheServiceFactory>();
                if (iCacheServiceFactory != null)
                {
                    // With the CacheServiceFactory in this document, a key without "F:" yields the
                    // shared static dictionary cache, so this resets it and reports its prior
                    // size.
                    CacheManager dacache = iCacheServiceFactory.GetCacheService("D:Memory") as CacheManager;
                    if (dacache != null)
                    {
                        int c = dacache.Reset();
                        if (c > 0)
                        {
                            AlertService.Alert(Loca.lize($"{c} cached data has been removed"));
                        }
                    }
                    // The as-cast yields null for any other service type, which skips this block.
                    MSCacheManager cache = iCacheServiceFactory.GetCacheService("Memory") as MSCacheManager;
                    if (cache != null)
                    {
                        int c = cache.Reset();
                        if (c > 0)
                        {
                            AlertService.Alert(Loca.lize($"{c} cache data has been deleted"));
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            return Task.CompletedTask;
        }
    }
}
