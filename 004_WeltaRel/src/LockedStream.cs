/*
 * Buffers received bytes in one MemoryStream with separate write and read cursors, so a producer
 * can append while a consumer drains from the front under the same lock. Length and Position are
 * snapshots kept under that lock, and callers compare them to learn how many unread bytes are
 * waiting. Flush resets both cursors and swaps in a fresh stream, and Dispose marks the object
 * disposed even if closing the stream throws.
 */
using System;
using System.IO;

namespace WeltaRel
{
    internal class LockedStream : IDisposable
    {
        private object Lock { get; } = new object();
        private MemoryStream Stream { get; set; } = new MemoryStream();
        public long WritePosition = 0;

        public void Write(byte[] buffer, int offset, int count)
        {
            lock (Lock)
            {
                // Seeks to the append cursor first, because Read leaves the stream's own Position
                // at the read cursor.
                Stream.Position = WritePosition;
                Stream.Write(buffer, offset, count);
                WritePosition = Stream.Position;
                Length = Stream.Length;
            }
        }

        public int Read(byte[] buffer, int offset, int count)
        {
            lock (Lock)
            {
                Stream.Position = Position;
                // Returns at most the unread bytes; e.g. Length 10, Position 4, count 8 returns 6.
                var res = Stream.Read(buffer, offset, count);
                Position += res;
                return res;
            }
        }

        public void Flush()
        {
            lock (Lock)
            {
                Length = 0;
                Position = 0;
                WritePosition = 0;
                Stream?.Dispose();
                Stream = new MemoryStream();
            }
        }

        public bool IsDisposed { get; private set; } = false;

        public void Dispose()
        {
            try
            {
                lock (Lock)
                {
                    Stream.Dispose();
                }
            }
            catch { }
            finally
            {
                IsDisposed = true;
            }
        }

        public long Length { get; private set; }
        public long Position { get; private set; }
    }
}
