/*
 * A static registry, keyed by interface type, holds one implementation per type. Register
 * replaces, UnRegister removes, and Get gives null for a type not registered, which callers read
 * as no service. CacheShortCut asks the registry for its factory at each call, so a factory
 * registered later still takes effect.
 */
using System;
using System.Collections.Concurrent;
using JALRATO.Services.Cache;
using JALRATO.Services.Info;

namespace JALRATO
{
    /// <summary>The program's service registry: each service interface maps to the implementation a module registered.</summary>
    public static class ServicesContainer
    {
        /// <summary>
        /// Concurrent, so registrations and lookups from different threads need no lock.
        /// </summary>
        private static readonly ConcurrentDictionary<Type, object> _services = new ConcurrentDictionary<Type, object>();

        public static void Register<T>(T service) where T : class
        {
            // Keyed by T as given or inferred, not by the object's runtime type, so Get must use
            // the same T.
            _services[typeof(T)] = service;
        }

        public static void UnRegister<T>() where T : class
        {
            _services.TryRemove(typeof(T), out _);
        }

        public static T Get<T>() where T : class
        {
            return _services.TryGetValue(typeof(T), out var service) ? (T)service : null;
        }

        /// <summary>Short cuts to the services the business objects use most.</summary>
        public static class ShortCut
        {
            public static CacheShortCut Cache { get; } = new CacheShortCut("Memory");

            public static AppInfo AppInfo { get; } = new AppInfo();
        }

        /// <summary>The cache of the registered <see cref="ICacheServiceFactory"/>; with none registered, values are made at each ask.</summary>
        public class CacheShortCut
        {
            private readonly string _name;

            public CacheShortCut(string pName)
            {
                _name = pName;
            }

            /// <summary>
            /// The name given in ShortCut ("Memory") picks the cache the factory returns.
            /// </summary>
            private ICacheService Service => ServicesContainer.Get<ICacheServiceFactory>()?.GetCacheService(_name);

            public T Get<T>(string pKey, Func<T> GetItem)
            {
                var service = Service;
                // Without a factory the item is built on every call and nothing is cached.
                return service == null ? GetItem() : service.GetOrCreate(pKey, GetItem);
            }

            public System.Threading.Tasks.Task<T> GetAsync<T>(string pKey, Func<System.Threading.Tasks.Task<T>> GetItemAsync)
            {
                var service = Service;
                return service == null ? GetItemAsync() : service.GetOrCreateAsync(pKey, GetItemAsync);
            }

            public void Remove(string pKey)
            {
                Service?.Remove(pKey);
            }
        }
    }
}
