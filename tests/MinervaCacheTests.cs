/*
 * Checks ClassificationsNOPECache through its public calls: lookups by signature content, trimming
 * at the size limit, saving and loading with a backup copy, and the file that End leaves behind.
 * Each test instance gets its own temp folder, deleted in Dispose, and every cache a test builds
 * is ended in a finally block, even when an assertion fails.
 */
using System;
using System.IO;
using System.Linq;
using KDelivery;
using MinervaCache;
using Xunit;

namespace Security.Tests
{
    public class ClassificationsNOPECacheTests : IDisposable
    {
        string dir = Path.Combine(Path.GetTempPath(), "nope-" + Guid.NewGuid().ToString("N"));

        public ClassificationsNOPECacheTests() { Directory.CreateDirectory(dir); }
        public void Dispose() { Directory.Delete(dir, true); }

        /// <summary>
        /// Each call returns a new array, so finding Sign(1) after adding Item(1) shows that
        /// lookups compare content. The second byte, i, is what Items prints and what the trim test
        /// checks.
        /// </summary>
        static byte[] Sign(int i) { return new byte[] { 0xAB, (byte)i, (byte)(i >> 8) }; }

        static MinervaNOPEItemRWL Item(int i)
        {
            return new MinervaNOPEItemRWL(new MinervaNOPEItem { Sign = Sign(i), Type = (Classification)(i % 5), bFromOutside = i % 2 == 0 });
        }

        static string Items(ClassificationsNOPECache cache)
        {
            // Lists items in GetValueEnumerator order as second signature byte, classification and
            // bFromOutside; for example, Item(2) gives "2:MW:True".
            return string.Join(",", cache.GetValueEnumerator().Select(it => it.Sign[1] + ":" + it.Type + ":" + it.bFromOutside));
        }

        [Fact]
        public void ItemsFoundByContentContainedAndRemoved()
        {
            ClassificationsNOPECache cache = new ClassificationsNOPECache(100);
            try
            {
                cache.Add(Item(1));
                cache.Add(Item(2));
                Assert.True(cache.ContainsKey(Sign(1)));
                Assert.True(cache.Contains(Item(2)));
                Assert.False(cache.ContainsKey(Sign(3)));

                cache.Add(Item(1));
                Assert.Equal(2, cache.Count);
                cache.Remove(Item(1));
                Assert.False(cache.ContainsKey(Sign(1)));
                Assert.Equal("2:MW:True", Items(cache));
            }
            finally
            {
                cache.End();
            }
        }

        [Fact]
        public void ReachingTheLimitTrimsToAboutEightyPercentKeepingTheNewest()
        {
            ClassificationsNOPECache cache = new ClassificationsNOPECache(10);
            try
            {
                for (int i = 1; i <= 9; i++)
                    cache.Add(Item(i));
                Assert.Equal(9, cache.Count);
                // The tenth Add reaches the limit of 10. Afterwards 7 items remain, items 4 to 10
                // in the order they were added, so the three added first are the ones dropped.
                cache.Add(Item(10));

                Assert.Equal(7, cache.Count);
                Assert.Equal(Enumerable.Range(4, 7).Select(i => (byte)i), cache.GetValueEnumerator().Select(it => it.Sign[1]));
            }
            finally
            {
                cache.End();
            }
        }

        [Fact]
        public void SavedAndLoadedFallingBackToTheBackupCopy()
        {
            string file = Path.Combine(dir, "nope.cache");
            ClassificationsNOPECache cache = new ClassificationsNOPECache(100);
            ClassificationsNOPECache loaded = new ClassificationsNOPECache(100);
            ClassificationsNOPECache none = new ClassificationsNOPECache(100);
            try
            {
                for (int i = 1; i <= 5; i++)
                    cache.Add(Item(i));
                cache.SaveToDisk(file);
                // The first save leaves no .bak. The second save is what provides a backup, so
                // after the main file is overwritten with junk, LoadFromDisk still succeeds and
                // returns the same items.
                Assert.False(File.Exists(file + ".bak"));
                cache.SaveToDisk(file);
                File.WriteAllText(file, "damaged");

                Assert.True(loaded.LoadFromDisk(file));
                Assert.Equal(Items(cache), Items(loaded));

                Assert.False(none.LoadFromDisk(Path.Combine(dir, "missing.cache")));
                Assert.Equal(0, none.Count);
            }
            finally
            {
                cache.End();
                loaded.End();
                none.End();
            }
        }

        [Fact]
        public void EndWaitsForTheBackupThreadsLastSave()
        {
            string file = Path.Combine(dir, "nope.cache");
            ClassificationsNOPECache cache = new ClassificationsNOPECache(100);
            // LoadFromDisk returns false for a file that doesn't exist yet, but the cache still
            // writes there later with no SaveToDisk call. Once End returns, the file must already
            // hold both items.
            Assert.False(cache.LoadFromDisk(file));
            cache.Add(Item(7));
            cache.Add(Item(8));
            cache.End();

            ClassificationsNOPECache loaded = new ClassificationsNOPECache(100);
            try
            {
                Assert.True(loaded.LoadFromDisk(file));
                Assert.Equal("7:MW:False,8:SUSPECT:True", Items(loaded));
            }
            finally
            {
                loaded.End();
            }
        }
    }
}
