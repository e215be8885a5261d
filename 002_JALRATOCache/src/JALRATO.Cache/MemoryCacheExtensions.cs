/*
 * Lists the keys of a MemoryCache by reading its non-public EntriesCollection property through a
 * getter delegate built once by reflection. The generic overload keeps only keys of the requested
 * type.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Extensions.Caching.Memory;

namespace JALRATO.Cache.Extensions
{
    public static class MemoryCacheExtensions
    {
        private static readonly Func<MemoryCache, object> GetEntriesCollection = (Func<MemoryCache, object>)typeof(MemoryCache).GetProperty("EntriesCollection", BindingFlags.NonPublic | BindingFlags.Instance).GetGetMethod(true).CreateDelegate(typeof(Func<MemoryCache, object>));

        public static IEnumerable GetKeys(this IMemoryCache memoryCache)
        {
            // The cast limits this to MemoryCache itself, and the result is read as a dictionary
            // whose Keys are returned.
            var entries = GetEntriesCollection((MemoryCache)memoryCache) as IDictionary;
            return entries.Keys;
        }

        public static IEnumerable<T> GetKeys<T>(this IMemoryCache memoryCache)
        {
            return memoryCache.GetKeys().OfType<T>();
        }
    }
}
