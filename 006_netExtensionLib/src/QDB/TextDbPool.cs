/*
 * Shares open TextDb instances by path and bounds how many stay open at once. Get creates or
 * returns the database for a path and, when the count exceeds MaxPoolsSize, disposes the least
 * recently accessed other entry. A timer disposes entries that have been idle longer than
 * PoolItemLifespan. Rebuild swaps a database file for a filtered copy after closing the pooled
 * instance, and every operation synchronizes on Lock.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Timers;

namespace netExtensionLib.QDB
{
    /// <summary>
    /// Keeps one open TextDb per path. Each item's LastAccess is refreshed on every Get.
    /// </summary>
    public class TextDbPool : IDisposable
    {
        /// <summary>
        /// Interval in milliseconds: expiry is checked every 30 seconds, so an idle item can stay
        /// open for up to the lifespan plus that interval.
        /// </summary>
        private readonly Timer _expiredTimer = new Timer(30000);

        public object Lock { get; } = new object();

        /// <summary>
        /// Read at every timer tick, so a change takes effect at the next check.
        /// </summary>
        public TimeSpan PoolItemLifespan { get; set; } = TimeSpan.FromMinutes(1);
        /// <summary>
        /// Keys are paths exactly as passed and are compared ordinally, so two spellings of one
        /// file get separate entries.
        /// </summary>
        internal ConcurrentDictionary<string, TextDbPoolItem> Items { get; } = new ConcurrentDictionary<string, TextDbPoolItem>();

        public TextDbPool(int maxPoolsSize = 10)
        {
            MaxPoolsSize = maxPoolsSize;
            _expiredTimer.Elapsed += _expiredTimer_Elapsed;
            _expiredTimer.Start();
        }

        /// <summary>
        /// Runs on a thread-pool thread. Keys are copied into an array before removal, so the
        /// dictionary is not changed while the query enumerates it. A database removed here is
        /// disposed even if a caller still holds it from an earlier Get.
        /// </summary>
        private void _expiredTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                lock (Lock)
                {
                    DateTime now = DateTime.Now;
                    foreach (var k in Items.Where(v => now - v.Value.LastAccess > PoolItemLifespan).Select(i => i.Key).ToArray())
                    {
                        if (Items.TryRemove(k, out var el))
                        {
                            el.Database.Dispose();
                        }
                    }
                }
            }
            catch
            {

            }
        }

        public int MaxPoolsSize { get; }

        /// <summary>
        /// Runs TextDb.Rebuild, then disposes the pooled instance, deletes the original and moves
        /// the copy into its place, so the next Get reopens the rebuilt file. When Rebuild returns
        /// false, the original stays open and unchanged. Get takes Lock again on the same thread.
        /// </summary>
        public void Rebuild(string path,long from,long to, string tempPath)
        {
            lock (Lock)
            {
                var t = Get(path);
                if (t.Rebuild(tempPath, from, to))
                {
                    if (Items.TryRemove(path, out var v))
                    {
                        v.Database.Dispose();
                        File.Delete(path);
                        File.Move(tempPath, path);
                    }
                }
            }
        }

        /// <summary>
        /// Example with MaxPoolsSize 10: an 11th distinct path is added first, then the entry with
        /// the oldest LastAccess among the other ten is disposed and removed, so the requested
        /// entry is never the one evicted.
        /// </summary>
        public TextDb Get(string path)
        {
            lock (Lock)
            {
                if (!Items.TryGetValue(path, out TextDbPoolItem poolItem))
                {
                    poolItem = new TextDbPoolItem
                    {
                        Database = new TextDb(path)
                    };
                    Items.TryAdd(path, poolItem);
                }
                poolItem.LastAccess = DateTime.Now;

                if (Items.Count > MaxPoolsSize)
                {
                    string k = Items.Where(i => i.Key != path).OrderBy(i => i.Value.LastAccess).Select(v => v.Key).FirstOrDefault();
                    if (k != null)
                    {
                        if (Items.TryRemove(k, out var el))
                        {
                            el.Database.Dispose();
                        }
                    }
                }
                return poolItem.Database;
            }
        }

        /// <summary>
        /// Unhooks and disposes the timer before closing the databases; errors are swallowed, and
        /// the pool is left empty.
        /// </summary>
        public void Dispose()
        {
            lock (Lock)
            {
                try
                {
                    _expiredTimer.Elapsed -= _expiredTimer_Elapsed;
                    _expiredTimer.Dispose();
                    foreach (var i in Items)
                    {
                        i.Value.Database.Dispose();
                    }
                    Items.Clear();
                }
                catch
                {

                }
            }
        }
    }

    /// <summary>
    /// Pool entry; LastAccess starts at creation time and is refreshed by each Get.
    /// </summary>
    internal class TextDbPoolItem
    {
        public TextDb Database { get; set; }
        public DateTime LastAccess { get; set; } = DateTime.Now;
    }
}
