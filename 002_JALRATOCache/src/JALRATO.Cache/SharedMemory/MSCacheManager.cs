/*
 * Wraps a MemoryCache in which every entry has a one-minute sliding expiration, so an entry unread
 * for a minute lapses. Synchronous fills run under one instance lock, and async fills under a
 * per-key semaphore. Removal with a "*" matches keys by substring, read through the
 * reflection-based GetKeys extension. Reset and GetUsageData serve the clear-data command and
 * usage reports.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Caching.Memory;
using JALRATO.Cache.Extensions;
using JALRATO.Helper.Extension;
using JALRATO.Services.Cache;

namespace JALRATO.Cache.SharedMemory
{
    internal class MSCacheManager : ICacheService
    {
        private MemoryCache _cache;
        private ConcurrentDictionary<object, SemaphoreSlim> _locks = new ConcurrentDictionary<object, SemaphoreSlim>();

        private MemoryCache GetCache()
        {
            if (_cache == null)
            {
                // Sets how often the MemoryCache scans for and removes expired entries.
                _cache = new MemoryCache(new MemoryCacheOptions() { ExpirationScanFrequency = TimeSpan.FromMinutes(1) });
            }
            return _cache;
        }

        /// <summary>
        /// A hit is cast to T and also renews the sliding window. A null GetItem returns default.
        /// Otherwise the value is built under the lock, and if non-null, Set stores it, replacing
        /// any existing entry.
        /// </summary>
        T ICacheService.GetOrCreate<T>(string pKey, Func<T> GetItem)
        {
            if (GetCache().TryGetValue(pKey, out object result))
            {
                return (T)result;
            }
            if (GetItem != null)
            {
                lock (_lock)
                {
                    T entry = GetItem.Invoke();
                    if (entry != null)
                    {
                        var cacheEntryOptions = new MemoryCacheEntryOptions()
                            .SetSlidingExpiration(TimeSpan.FromMinutes(1));
                        GetCache().Set(pKey, entry, cacheEntryOptions);
                    }
                    return entry;
                }
            }
            return default;
        }

        async Task<T> ICacheService.GetOrCreateAsync<T>(string pKey, Func<Task<T>> GetItemAsync)
        {
            if (GetCache().TryGetValue(pKey, out object result))
            {
                return (T)result;
            }
            // A null GetItemAsync returns default without taking a semaphore.
            if (GetItemAsync != null)
            {
                SemaphoreSlim mylock = _locks.GetOrAdd(pKey, k => new SemaphoreSlim(1, 1));
                await mylock.WaitAsync();
                try
                {
                    var entry = await GetItemAsync();
                    if (entry != null)
                    {
                        var cacheEntryOptions = new MemoryCacheEntryOptions()
                            .SetSlidingExpiration(TimeSpan.FromMinutes(1));
                        GetCache().Set(pKey, entry, cacheEntryOptions);
                    }
                    return entry;
                }
                finally
                {
                    mylock.Release();
                    _locks.TryRemove(pKey, out var semkey);
                }
            }
            return default;
        }

        void ICacheService.Remove(string pKey)
        {
            TryRemoveCacheItem(pKey);
        }

        Task ICacheService.RemoveAsync(string pKey)
        {
            TryRemoveCacheItem(pKey);
            return Task.CompletedTask;
        }

        /// <summary>
        /// A "*" anywhere in pKey switches to substring matching after all "*" are removed. For
        /// example, "F:*" also removes "XF:1", and "*" alone removes every string key. Keys that
        /// are not strings are skipped.
        /// </summary>
        private void TryRemoveCacheItem(string pKey)
        {
            if (pKey.Contains("*"))
            {
                List<string> removinglist = new List<string>();
                foreach (var cacheKey in GetCache().GetKeys())
                {
                    string key = cacheKey as string;
                    if (key != null)
                    {
                        if (key.Contains(pKey.Replace("*", "")))
                        {
                            removinglist.Add(key);
                        }
                    }
                }
                if (removinglist.Count > 0)
                {
                    foreach (var key in removinglist)
                    {
                        GetCache().Remove(key);
                    }
                }
            }
            else
            {
                GetCache().Remove(pKey);
            }
        }

        /// <summary>
        /// Returns the count taken before calling Compact, and skips Compact when the cache is
        /// empty.
        /// </summary>
        internal int Reset()
        {
            int count = GetCache().Count;
            if (count > 0)
            {
                GetCache().Compact(75);
            }
            return count;
        }

        /// <summary>
        /// Keys come from the reflection-based GetKeys extension, and each value is read back with
        /// Get. Sizes and totals use the same format as the dictionary cache's report.
        /// </summary>
        internal IEnumerable<string> GetUsageData()
        {
            List<string> result = new List<string>();
            int index = 0;
            result.Add("---------------------------------------------");
            result.Add("ShortTerm Caches:");
            result.Add("---------------------------------------------");
            ulong sum = 0;
            foreach (var key in GetCache().GetKeys())
            {
                index++;
                int ccssize = GetCache().Get(key).Base64Serializer().Length;
                result.Add(string.Format(" {0:000}. {1}. size = {2:#,###} ", index, key, ccssize));
                sum += (ulong)ccssize;
            }
            result.Add(string.Format("----------------------Total Memory : {0:#,###}", sum));
            return result;
        }

        private object _lock = new object();
    }
}
