/*
 * Exercises the cache layer: the memory and file-backed ("F:") cache services taken from the
 * factory in ServicesContainer, the cache command classes run by name, and the GetKeys extension
 * on a plain MemoryCache. Each test that uses the factory first calls ModuleRegister.CheckIn,
 * either directly or through Memory. Test keys start with "t." (or "F:t."), so clearing that
 * prefix at the start keeps values from an earlier test from satisfying GetOrCreate. The file
 * tests look for files ending in .lanleteccache under the temp folder's JALRATO directory.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using JALRATO;
using JALRATO.Cache;
using JALRATO.Cache.Extensions;
using JALRATO.Interfaces;
using JALRATO.Services.Cache;
using Microsoft.Extensions.Caching.Memory;
using Xunit;

namespace Handover.Tests.Cache
{
    public class CacheTests
    {
        /// <summary>
        /// Registers the module, takes the "Memory" cache and clears every key under "t.", so each
        /// test starts without cached test values.
        /// </summary>
        private static ICacheService Memory()
        {
            ModuleRegister.CheckIn();
            var cache = ServicesContainer.Get<ICacheServiceFactory>().GetCacheService("Memory");
            cache.Remove("t.*");
            return cache;
        }

        private static string CacheFolder => Path.Combine(Path.GetTempPath(), "JALRATO");

        /// <summary>
        /// Finds the type by full name in ModuleRegister's assembly and creates it with nonPublic
        /// set to true, so a non-public parameterless constructor is accepted. It then runs it as
        /// an IRunable with a CmdArg built from the same name. An unknown name gives a null type,
        /// and CreateInstance then throws.
        /// </summary>
        private static Task RunCommand(string pClass)
        {
            var type = typeof(ModuleRegister).Assembly.GetType(pClass);
            return ((IRunable)Activator.CreateInstance(type, true)).RunAsync(new CmdArg(pClass));
        }

        [Fact]
        public async Task A_value_is_made_once_and_then_served_from_the_cache()
        {
            var cache = Memory();
            int made = 0;
            Assert.Equal("v", cache.GetOrCreate("t.sync", () => { made++; return "v"; }));
            // The cached "v" is returned, so this factory, which would give "other", is not run
            // and made stays 1.
            Assert.Equal("v", cache.GetOrCreate("t.sync", () => { made++; return "other"; }));
            Assert.Equal(1, made);

            // The gate keeps the first factory from finishing until both calls have started, so
            // the second call arrives while the value is still being made.
            var gate = new TaskCompletionSource<bool>();
            Func<Task<string>> make = async () => { Interlocked.Increment(ref made); await gate.Task; return "a"; };
            var first = cache.GetOrCreateAsync("t.async", make);
            var second = cache.GetOrCreateAsync("t.async", make);
            gate.SetResult(true);
            Assert.Equal(new[] { "a", "a" }, await Task.WhenAll(first, second));
            // made was 1 after the sync calls, so 2 means one async factory run served both
            // waiting callers.
            Assert.Equal(2, made);
        }

        [Fact]
        public void Remove_takes_one_key_or_every_key_under_a_prefix()
        {
            var cache = Memory();
            foreach (var key in new[] { "t.key1", "t.key2", "t.other" }) cache.GetOrCreate(key, () => key);
            cache.Remove("t.key1");
            Assert.Equal("new", cache.GetOrCreate("t.key1", () => "new"));
            // "t.key*" matches t.key2, whose factory now runs, but not t.other, which keeps its
            // first value.
            cache.Remove("t.key*");
            Assert.Equal("new2", cache.GetOrCreate("t.key2", () => "new2"));
            Assert.Equal("t.other", cache.GetOrCreate("t.other", () => "changed"));
        }

        [Fact]
        public void The_local_file_cache_keeps_values_in_files_until_they_are_cleaned()
        {
            ModuleRegister.CheckIn();
            var files = ServicesContainer.Get<ICacheServiceFactory>().GetCacheService("F:Memory");
            files.Remove("F:t.file");
            Assert.Equal(42, files.GetOrCreate("F:t.file", () => 42));
            // The expected file name shows that the key's colon becomes an underscore.
            Assert.True(File.Exists(Path.Combine(CacheFolder, "F_t.file.lanleteccache")));

            ModuleRegister.RemoveMemoryCache();
            // With the memory copy dropped, 42 comes back from the file and the factory returning
            // 0 is not used.
            Assert.Equal(42, files.GetOrCreate("F:t.file", () => 0));

            ModuleRegister.CleanAllCacheFiles();
            Assert.Empty(Directory.GetFiles(CacheFolder, "*.lanleteccache"));
            ModuleRegister.RemoveMemoryCache();
            // With both the files and the memory cleared, the factory runs again and gives 7.
            Assert.Equal(7, files.GetOrCreate("F:t.file", () => 7));

            ModuleRegister.RemoveMemoryCache();
            using (var file = File.Create(Path.Combine(CacheFolder, "F_t.file.lanleteccache")))
                new BinaryFormatter().Serialize(file, new Version(1, 2));  // a file holding a type the cache does not keep is not read
            Assert.Equal(5, files.GetOrCreate<object>("F:t.file", () => 5));
        }

        [Fact]
        public async Task The_cache_commands_do_what_they_say()
        {
            var recorder = Handover.Tests.Recorder.Install();
            var cache = Memory();
            cache.GetOrCreate("t.reset", () => "x");
            await RunCommand("JALRATO.Cache.SharedMemory.ResetCache");
            Assert.Contains(recorder.Messages, m => m.EndsWith("cached data has been removed"));
            Assert.Equal("y", cache.GetOrCreate("t.reset", () => "y"));

            ServicesContainer.Get<ICacheServiceFactory>().GetCacheService("F:Memory").GetOrCreate("F:t.reset", () => "f");
            await RunCommand("JALRATO.Cache.LocalFile.ResetCache");
            Assert.Contains(recorder.Messages, m => m.EndsWith("cache files has been deleted"));
            Assert.Empty(Directory.GetFiles(CacheFolder, "*.lanleteccache"));

            await RunCommand("JALRATO.Cache.LocalFile.CacheFolder");
            Assert.Equal(CacheFolder, recorder.Urls.Last());

            // Two runs in a row must report ON and then OFF, so this relies on the monitor being
            // off when the test starts.
            await RunCommand("JALRATO.Cache.LocalFile.CacheMonitor");
            await RunCommand("JALRATO.Cache.LocalFile.CacheMonitor");
            Assert.Equal(new[] { "Cache file monitor is : ON", "Cache file monitor is : OFF" }, recorder.Messages.TakeLast(2));
        }

        [Fact]
        public void GetKeys_lists_the_keys_of_a_memory_cache()
        {
            using var cache = new MemoryCache(new MemoryCacheOptions());
            cache.Set("a", 1);
            cache.Set("b", 2);
            // Sorted because the order GetKeys yields is not asserted.
            Assert.Equal(new[] { "a", "b" }, cache.GetKeys<string>().OrderBy(k => k));
        }
    }
}
