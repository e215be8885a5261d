/*
 * Keeps values in a concurrent string-keyed dictionary with no expiry, so entries live until
 * removed or cleared. Synchronous fills run under one instance lock. Async fills use a per-key
 * semaphore and check the dictionary again after waiting. Removal takes an exact key or a prefix
 * ending in "*". Reset and CleanAllCache empty the store, and GetUsageData reports entry sizes.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using JALRATO.Services.Cache;
using JALRATO.Helper.Extension;
using JALRATO.Helper;

namespace JALRATO.Cache.SharedMemory
{
    internal class CacheManager : ICacheService
    {
        private ConcurrentDictionary<string, object> _cache;
        private ConcurrentDictionary<object, SemaphoreSlim> _locks = new ConcurrentDictionary<object, SemaphoreSlim>();

        /// <summary>
        /// The dictionary is created on first use. GetUsageData reads _cache directly rather than
        /// through this method.
        /// </summary>
        private ConcurrentDictionary<string, object> GetCache()
        {
            if (_cache == null)
            {
                _cache = new ConcurrentDictionary<string, object>();
            }
            return _cache;
        }

        /// <summary>
        /// A hit is cast to T. On a miss, GetItem runs under the instance lock and only non-null
        /// results are stored. If another call added the key first, TryAdd keeps the stored value
        /// while this call still returns its own entry. A null key throws from the dictionary.
        /// </summary>
        T ICacheService.GetOrCreate<T>(string pKey, Func<T> GetItem)
        {
            object result;
            var hasValue = GetCache().TryGetValue(pKey, out result);
            if (hasValue)
            {
                return (T)result;
            }
            else
            {
                lock (_lock)
                {
                    var entry = GetItem();
                    if (entry != null)
                    {
                        GetCache().TryAdd(pKey, entry);
                    }
                    return entry;
                }
            }
        }

        async Task<T> ICacheService.GetOrCreateAsync<T>(string pKey, Func<Task<T>> GetItemAsync)
        {
            object result;
            var hasValue = GetCache().TryGetValue(pKey, out result);
            if (hasValue)
            {
                return (T)result;
            }
            SemaphoreSlim mylock = _locks.GetOrAdd(pKey, k => new SemaphoreSlim(1, 1));
            await mylock.WaitAsync();
            try
            {
                // This second check lets a caller that waited behind another fill return that
                // result instead of calling GetItemAsync again.
                if (GetCache().TryGetValue(pKey, out result)) return (T)result;
                var entry = await GetItemAsync();
                if (entry != null)
                {
                    GetCache().TryAdd(pKey, entry);
                }
                return entry;
            }
            finally
            {
                mylock.Release();
                // The semaphore is dropped after release, so the next miss for this key creates a
                // new one.
                _locks.TryRemove(pKey, out var semkey);
            }
        }

        /// <summary>
        /// A key ending in "*" removes every key starting with the key minus all its "*"
        /// characters. For example, "F:*" removes "F:Abc" but not "D:Memory". Matches are collected
        /// first and removed in a second pass.
        /// </summary>
        void ICacheService.Remove(string pKey)
        {
            if (pKey.EndsWith("*"))
            {
                List<string> removinglist = new List<string>();
                foreach (var cache in GetCache().Keys)
                {
                    if (cache.StartsWith(pKey.Replace("*", "")))
                    {
                        removinglist.Add(cache);
                    }
                }
                foreach (var cache in removinglist)
                {
                    GetCache().TryRemove(cache, out var res);
                }
            }
            else
            {
                GetCache().TryRemove(pKey, out var res);
            }
        }

        /// <summary>
        /// Uses the same matching as Remove and finishes synchronously.
        /// </summary>
        Task ICacheService.RemoveAsync(string pKey)
        {
            if (pKey.EndsWith("*"))
            {
                List<string> removinglist = new List<string>();
                foreach (var cache in GetCache().Keys)
                {
                    if (cache.StartsWith(pKey.Replace("*", "")))
                    {
                        removinglist.Add(cache);
                    }
                }
                foreach (var cache in removinglist)
                {
                    GetCache().TryRemove(cache, out var res);
                }
            }
            else
            {
                GetCache().TryRemove(pKey, out var res);
            }
            return Task.CompletedTask;
        }

        internal void CleanAllCache()
        {
            GetCache().Clear();
        }

        /// <summary>
        /// Returns the entry count taken before clearing, so callers can report how many entries
        /// went. Zero skips the Clear call.
        /// </summary>
        internal int Reset()
        {
            int count = GetCache().Count;
            if (count > 0)
            {
                GetCache().Clear();
            }
            return count;
        }

        /// <summary>
        /// Each size is the length of the Base64Serializer output for the value. The "#,###" format
        /// prints 12345 as "12,345" and prints nothing for zero.
        /// </summary>
        internal IEnumerable<string> GetUsageData()
        {
            List<string> result = new List<string>();
            int index = 0;
            result.Add("---------------------------------------------");
            result.Add("Longterm Caches:");
            result.Add("---------------------------------------------");
            ulong sum = 0;
            foreach (string key in _cache.Keys)
            {
                index++;
                int ccssize = _cache[key].Base64Serializer().Length;
                result.Add(string.Format(" {0:000}. {1}. size = {2:#,###} ", index, key, ccssize));
                sum += (ulong)ccssize;
            }
            result.Add(string.Format("----------------------Total Memory : {0:#,###}", sum));
            return result;
        }

        private object _lock = new object();
    }
}
