/*
 * Keeps cached values as binary-serialized files in the directory from ResetCache.GetTempPath, one
 * file per key, named from the normalized key plus a fixed extension. Get-or-create calls first
 * read the file; on a miss they run the caller's factory and write any non-null result back. Keys
 * beginning with "F:" are first offered to an inner cache service, which the service factory picks
 * by the rest of the key. That service uses the file lookup as its loader, so a value can sit in
 * both layers, and removal clears both. Reads can be counted per file name while the shared
 * IsMonitored flag is on.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using System.Threading.Tasks;
using JALRATO.Helper.Extension;
using JALRATO.Helper.Interfaces;
using JALRATO.Services;
using JALRATO.Services.Cache;

namespace JALRATO.Cache.LocalFile
{
    internal class CacheManager : ICacheService
    {
        /// <summary>
        /// Static, so switching monitoring on or off affects every instance; UsageLog reads it on
        /// each access.
        /// </summary>
        internal static bool IsMonitored = false;
        /// <summary>
        /// One semaphore per key for the async path, created on the first miss and dropped again
        /// once that creation finishes.
        /// </summary>
        private ConcurrentDictionary<object, SemaphoreSlim> _locks = new ConcurrentDictionary<object, SemaphoreSlim>();

        private static object lo = new object();
        /// <summary>
        /// Access counts per normalized file name, shared by all instances and created lazily on
        /// the first monitored read or report.
        /// </summary>
        private static Dictionary<string, int> _cacheAnalyser = null;

        static private void UsageLog(String pKey)
        {
            // Count updates go through the lo lock because a Dictionary cannot take concurrent
            // writers.
            lock (lo)
            {
                if (IsMonitored)
                {
                    if (_cacheAnalyser == null)
                    {
                        _cacheAnalyser = new Dictionary<string, int>();
                    }
                    if (_cacheAnalyser.ContainsKey(pKey))
                    {
                        _cacheAnalyser[pKey] += 1;
                    }
                    else
                    {
                        _cacheAnalyser.Add(pKey, 1);
                    }
                }
            }
        }

        /// <summary>
        /// Builds a text report: a header line, a separator, then one line per counted name, e.g.
        /// "orders: Accessed '3' times" after three monitored reads of that name. With no counts it
        /// returns only the two header lines.
        /// </summary>
        internal static List<string> GetUsageData()
        {
            if (_cacheAnalyser == null)
            {
                _cacheAnalyser = new Dictionary<string, int>();
            }
            List<string> result = new List<string>();
            result.Add("Cache Files Usage:");
            result.Add("---------------------------------------------");
            foreach (var entry in _cacheAnalyser)
            {
                result.Add(string.Format("{0}: Accessed '{1}' times", entry.Key, entry.Value));
            }
            return result;
        }

        /// <summary>
        /// Returns true only when the key is non-blank, its file exists and it deserializes to a
        /// non-null value. Every other outcome, including any thrown exception, leaves Value null
        /// and returns false, which callers treat as a miss.
        /// </summary>
        private bool GetCache(String pKey, out object Value)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(pKey))
                {
                    String fileName = pKey.NormalizeFileName();
                    // The read is counted before checking that the file exists, so misses are
                    // counted too.
                    UsageLog(fileName);
                    string path1 = Path.Combine(ResetCache.GetTempPath(), fileName + ".lanleteccache");
                    if (File.Exists(path1))
                    {
                        using (FileStream reader = new FileStream(path1, FileMode.Open))
                        {
                            // The binder limits which types the file may bring back; a rejected
                            // type throws into the catch below, so the entry is made again.
                            BinaryFormatter bf = new BinaryFormatter { Binder = new CachedTypes() };
                            Value = bf.Deserialize(reader);
                            return Value != null;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            Value = null;
            return false;
        }

        /// <summary>
        /// Writes nothing for a null value or blank key, and FileMode.Create replaces any earlier
        /// file for the key. Failures, such as a value BinaryFormatter cannot serialize, are
        /// swallowed, so the caller still gets the value but it is not stored.
        /// </summary>
        private void SaveCache(String pKey, Object Value)
        {
            try
            {
                if (Value != null && !string.IsNullOrWhiteSpace(pKey))
                {
                    using (FileStream writer = new FileStream(Path.Combine(ResetCache.GetTempPath(), pKey.NormalizeFileName() + ".lanleteccache"), FileMode.Create, FileAccess.Write))
                    {
                        BinaryFormatter bf = new BinaryFormatter();
                        bf.Serialize(writer, Value);
                        writer.Flush();
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The key "F:*" deletes every cache file in the directory; any other key deletes only its
        /// own file. Either way, the inner service chosen by the key without its "F:" prefix is
        /// then told to remove the same key. Any exception ends the method quietly, so a failed
        /// delete also skips the later steps.
        /// </summary>
        private void TryRemoveCache(string pKey)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(pKey))
                {
                    if (pKey == "F:*")
                    {
                        foreach (var file in Directory.GetFiles(ResetCache.GetTempPath(), "*.lanleteccache"))
                        {
                            File.Delete(file);
                        }
                    }
                    else
                    {
                        var key = pKey.NormalizeFileName();
                        string path1 = Path.Combine(ResetCache.GetTempPath(), key + ".lanleteccache");
                        if (File.Exists(path1))
                        {
                            File.Delete(path1);
                        }
                    }
                    //If inner service may also have the same cache entry so need to tell it to remove it too
                    var iCacheServiceFactory = ServicesContainer.Get<ICacheServiceFactory>();
                    if (iCacheServiceFactory != null)
                    {
                        var iCacheService = iCacheServiceFactory.GetCacheService(pKey.RegExpReplace("^F:", "", true));
                        if (iCacheService != null)
                        {
                            iCacheService.Remove(pKey);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// For an "F:" key, e.g. "F:Users", the factory is asked for the service for "Users". That
        /// service gets the full key, with a loader that goes to the file cache. Only when no
        /// factory or service is found does the file cache answer directly. Other keys go straight
        /// to the file cache.
        /// </summary>
        T ICacheService.GetOrCreate<T>(string pKey, Func<T> GetItem)
        {
            if (pKey.StartsWith("F:"))
            {
                var iCacheServiceFactory = ServicesContainer.Get<ICacheServiceFactory>();
                if (iCacheServiceFactory != null)
                {
                    var iCacheService = iCacheServiceFactory.GetCacheService(pKey.RegExpReplace("^F:", "", true));
                    if (iCacheService != null)
                    {
                        return iCacheService.GetOrCreate(pKey, new Func<T>(() =>
                        {
                            return CacheFileGetOrCreate(pKey, GetItem);
                        }));
                    }
                }
                return CacheFileGetOrCreate<T>(pKey, GetItem);
            }
            else
            {
                return CacheFileGetOrCreate<T>(pKey, GetItem);
            }
        }

        /// <summary>
        /// A stored value is cast to T, so a file holding another type throws to the caller. On a
        /// miss the factory runs under the instance-wide _lock, which makes synchronous creations
        /// on one instance run one at a time across all keys. A null result is returned but not
        /// saved, so it is made again on the next call; a null GetItem yields default(T).
        /// </summary>
        private T CacheFileGetOrCreate<T>(string pKey, Func<T> GetItem)
        {
            if (GetCache(pKey, out object result))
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
                        SaveCache(pKey, entry);
                    }
                    return entry;
                }
            }
            return default;
        }

        /// <summary>
        /// Same routing as GetOrCreate, awaiting the inner service or the file cache.
        /// </summary>
        async Task<T> ICacheService.GetOrCreateAsync<T>(string pKey, Func<Task<T>> GetItemAsync)
        {
            if (pKey.StartsWith("F:"))
            {
                var iCacheServiceFactory = ServicesContainer.Get<ICacheServiceFactory>();
                if (iCacheServiceFactory != null)
                {
                    var iCacheService = iCacheServiceFactory.GetCacheService(pKey.RegExpReplace("^F:", "", true));
                    if (iCacheService != null)
                    {
                        return await iCacheService.GetOrCreateAsync(pKey, new Func<Task<T>>(() =>
                        {
                            return CacheFileGetOrCreateAsync(pKey, GetItemAsync);
                        }));
                    }
                }
                return await CacheFileGetOrCreateAsync<T>(pKey, GetItemAsync);
            }
            else
            {
                return await CacheFileGetOrCreateAsync<T>(pKey, GetItemAsync);
            }
        }

        /// <summary>
        /// Unlike the synchronous path, misses wait on a per-key semaphore, so creations for
        /// different keys can overlap.
        /// </summary>
        private async Task<T> CacheFileGetOrCreateAsync<T>(string pKey, Func<Task<T>> GetItemAsync)
        {
            if (GetCache(pKey, out object result))
            {
                return (T)result;
            }
            SemaphoreSlim mylock = _locks.GetOrAdd(pKey, k => new SemaphoreSlim(1, 1));
            await mylock.WaitAsync();
            try
            {
                var entry = await GetItemAsync();
                if (entry != null)
                {
                    SaveCache(pKey, entry);
                }
                return entry;
            }
            finally
            {
                // Released before the entry is removed from _locks; a later miss for the key makes
                // a new semaphore.
                mylock.Release();
                _locks.TryRemove(pKey, out var semkey);
            }
        }

        void ICacheService.Remove(string pKey)
        {
            TryRemoveCache(pKey);
        }

        /// <summary>
        /// The removal runs synchronously, and the returned task is already completed.
        /// </summary>
        Task ICacheService.RemoveAsync(string pKey)
        {
            TryRemoveCache(pKey);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Guards the GetItem calls in CacheFileGetOrCreate.
        /// </summary>
        private object _lock = new object();

        /// <summary>The types a cache file is read back as: the program's own, and .NET's values and generic collections of them.
        /// Any other type in a file stops the read (the entry is then made again).</summary>
        private sealed class CachedTypes : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                // throwOnError is true, so a type name that cannot be resolved throws, and
                // GetCache treats that as a miss as well.
                var type = Type.GetType(typeName + ", " + assemblyName, true);
                return IsCached(type) ? type : throw new SerializationException("A cache file holds a type the cache does not keep: " + type);
            }

            /// <summary>
            /// Checks recursively: an array by its element type only, and a generic type by every
            /// type argument and then by itself. Allowed are string; value types and types in
            /// System.Collections.Generic or System.Collections.ObjectModel from the core library
            /// or the assembly of ObservableCollection&lt;&gt;; and any type from an assembly whose
            /// name starts with JALRATO or is Handover or Csla. For example, int[] passes through
            /// int, a value type of the core library.
            /// </summary>
            private static bool IsCached(Type t)
            {
                if (t.IsArray) return IsCached(t.GetElementType());
                if (t.IsGenericType && !t.GetGenericArguments().All(IsCached)) return false;
                var assembly = t.Assembly.GetName().Name;
                var dotNet = t.Assembly == typeof(object).Assembly || t.Assembly == typeof(ObservableCollection<>).Assembly;
                return t == typeof(string) || (dotNet && (t.IsValueType || t.Namespace == "System.Collections.Generic" || t.Namespace == "System.Collections.ObjectModel"))
                    || assembly.StartsWith("JALRATO") || assembly == "Handover" || assembly == "Csla";
            }
        }
    }
}
