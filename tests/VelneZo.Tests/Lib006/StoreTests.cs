/*
 * Tests two keyed record stores and their range rebuilds: QDBCore, opened with false to append and
 * true to read, and TextDb, which stores one "key;base64" line per record. Tests cover reopening
 * to append, footers written by FinalizeFile, range polling and copying a key range into a new
 * file. Each test uses fresh GUID-named paths in the temp folder and deletes them at the end.
 */
using System;
using System.IO;
using System.Linq;
using netExtensionLib.QDB;
using Xunit;

namespace VelneZo.Tests.Lib006
{
    public class StoreTests
    {
        private static string Temp() => Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");

        [Fact]
        public void QdbAppendsFinalizesAndReadsBack()
        {
            var path = Temp();
            var temp = Temp();
            using (var db = new QDBCore(path, false))
            {
                db.Append(5, new byte[] { 1, 2 });
                db.Append(3, new byte[] { 3 });
                // A second record for key 5 does not replace the first: Read(5) below still
                // returns {1, 2}.
                db.Append(5, new byte[] { 9 });
                // An empty payload is rejected; Throws<Exception> matches only the exact
                // System.Exception type.
                Assert.Throws<Exception>(() => db.Append(7, new byte[0]));
            }
            using (var db = new QDBCore(path, true))
            {
                Assert.Equal(new byte[] { 1, 2 }, db.Read(5));
                // A key that was never appended reads back as null.
                Assert.Null(db.Read(4));
                Assert.True(db.GetMinIndexKey(out var min) && min == 3);
                // Of keys 3 and 5, Poll(0, 5) returns only 3, so the upper bound is exclusive.
                Assert.Equal(new long[] { 3 }, db.Poll(0, 5).Select(p => p.Key));
                // Rebuild reports success even though no key lies between 10 and 20.
                Assert.True(db.Rebuild(temp, 10, 20));
            }
            // A rebuild whose range matches nothing gives an empty store.
            using (var db = new QDBCore(temp, true))
                Assert.Empty(db.Index);
            File.Delete(path);
            File.Delete(temp);
        }

        [Fact]
        public void QdbReopenedForWritingKeepsRecordsAndFooter()
        {
            var path = Temp();
            using (var db = new QDBCore(path, false))
                db.Append(1, new byte[] { 1 });
            using (var db = new QDBCore(path, false))
            {
                db.Append(2, new byte[] { 2 });
                db.FinalizeFile(new byte[] { 7, 7 });
            }
            // Opening for writing and closing without appending must leave the footer intact for
            // the read below.
            using (new QDBCore(path, false)) { }
            using (var db = new QDBCore(path, true))
            {
                Assert.Equal(new byte[] { 1 }, db.Read(1));
                Assert.Equal(new byte[] { 2 }, db.Read(2));
                Assert.Equal(new byte[] { 7, 7 }, db.ReadFooter());
            }
            // Finalized again with a longer footer, then appended to and closed without one: no stale index entries.
            using (var db = new QDBCore(path, false))
                db.FinalizeFile(new byte[40]);
            using (var db = new QDBCore(path, false))
                db.Append(3, new byte[] { 3 });
            using (var db = new QDBCore(path, true))
                Assert.Equal(new long[] { 1, 2, 3 }, db.Index.Keys.OrderBy(k => k));
            File.Delete(path);
        }

        [Fact]
        public void TextDbAppendsAfterReopenAndRebuildsRange()
        {
            var path = Temp();
            var temp = Temp();
            using (var db = new TextDb(path))
                db.Append(1, new byte[] { 1 });
            using (var db = new TextDb(path))
            {
                db.Append(2, new byte[] { 2 });
                db.Append(3, new byte[] { 3 });
                // Poll(2, 3) returns only key 2: as in QDBCore, the upper bound is exclusive.
                Assert.Equal(new long[] { 2 }, db.Poll(2, 3).Select(p => p.Key));
                // The minimum is 1, so the index includes the record written in the first session.
                Assert.True(db.GetMinIndexKey(out var min) && min == 1);
            }
            // Each record is its key, a semicolon and Base64 of the bytes (byte 1 is "AQ=="),
            // ending with CRLF; reopening appends after existing lines.
            Assert.Equal("1;AQ==\r\n2;Ag==\r\n3;Aw==\r\n", File.ReadAllText(path));
            using (var pool = new TextDbPool())
                pool.Rebuild(path, 2, 4, temp);
            Assert.Equal("2;Ag==\r\n3;Aw==\r\n", File.ReadAllText(path));
            File.Delete(path);
        }
    }
}
