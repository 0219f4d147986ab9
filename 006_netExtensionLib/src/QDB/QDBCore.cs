/*
 * Stores byte records under long keys in one file with this layout: a fixed-size QDBHeader at
 * offset 0, then each record as a 4-byte length followed by the payload, then, once finalized, an
 * index of 16-byte key/offset pairs and an optional footer. The constructor reloads that index
 * from an existing file into an in-memory dictionary. Every read, append and finalize goes through
 * that dictionary and one shared FileStream under _iolock. Appends resume at the old index offset
 * and so overwrite the on-disk index and footer; FinalizeFile, which Dispose calls, writes them
 * back after the last record and rewrites the header last. Read-only instances open the file with
 * shared read access and never write.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace netExtensionLib.QDB
{
    public class QDBCore : IDisposable
    {
        /// <summary>
        /// One stream shared by every operation; each method seeks it to its own offset, which is
        /// why every access takes _iolock.
        /// </summary>
        private readonly FileStream _stream;

        /// <summary>
        /// Written into the header by FinalizeFile; the constructor does not check it.
        /// </summary>
        private const byte VERSION = 2;

        /// <summary>
        /// Offset where the next record is written; zero means this instance has not written a
        /// header yet. On reopen it starts at the header's IndexOffset.
        /// </summary>
        private long _position = 0;

        /// <summary>
        /// Marshaled size of QDBHeader; header reads and writes and the offset of the first record
        /// all depend on it.
        /// </summary>
        private readonly int _headerSize;

        private readonly bool _isReadOnly;

        private readonly QDBHeader _header;

        /// <summary>
        /// Footer bytes read at open; null when the header declares no footer or the file was new.
        /// </summary>
        private readonly byte[] _footer;

        /// <summary>
        /// Maps each key to the file offset of its record's 4-byte length prefix.
        /// </summary>
        private readonly Dictionary<long, long> _index = new Dictionary<long, long>();

        /// <summary>
        /// Once set, Append ignores calls and FinalizeFile does nothing. It starts false even for a
        /// file finalized on disk, so a reopened writable file accepts appends again.
        /// </summary>
        private bool _isFinalized;

        private readonly Object _iolock = new object();

        public QDBCore(string connection,bool isReadOnly)
        {
            _isReadOnly = isReadOnly;
            Connection = connection;
            _headerSize = Marshal.SizeOf(typeof(QDBHeader));
            // A writable instance opens the file with FileShare.None, so no other handle can open
            // it; a read-only one lets other readers in, but cannot open a file another handle is
            // writing.
            FileShare fileShare = FileShare.None;
            FileAccess fileAccess = FileAccess.ReadWrite;
            if(isReadOnly)
            {
                fileAccess = FileAccess.Read;
                fileShare = FileShare.Read;
            }

            _stream = new FileStream(Connection, FileMode.OpenOrCreate, fileAccess, fileShare);

            // A file shorter than the header counts as new: the index stays empty and _header
            // keeps its default value.
            if (_stream.Length >= _headerSize)
            {
                byte[] b = new byte[_headerSize];
                _stream.Read(b, 0, _headerSize);
                _header = b.Deserialize<QDBHeader>();

                _stream.Position = _header.IndexOffset;
                // Pointing _position at the old index means the first later Append overwrites the
                // on-disk index; the dictionary keeps those entries for FinalizeFile to write
                // again.
                _position = _header.IndexOffset;

                var buf = new byte[16];

                // Reads pairs until the declared footer offset is reached or the stream ends; the
                // footer check comes first, so footer bytes are never parsed as pairs. Example:
                // IndexOffset 100 and FooterOffset 132 give two pairs, read at 100 and 116.
                while (!((_header.HasFooter == 1 && _header.FooterOffset == _stream.Position) || _stream.Read(buf, 0, buf.Length) == 0))
                {
                    var key = BitConverter.ToInt64(buf, 0);
                    var value = BitConverter.ToInt64(buf, 8);

                    // A repeated key ends loading, so every pair after the first duplicate is
                    // ignored.
                    if(_index.ContainsKey(key))
                    {
                        break;
                    }

                    _index.Add(key, value);
                }

                // Appends may overwrite the footer, so it is kept for Dispose to write back.
                _footer = ReadFooter();
            }
        }

        public QDBHeader Header
        {
            get
            {
                return _header;
            }
        }

        /// <summary>
        /// Scans every key, so the cost grows with the index size.
        /// </summary>
        public bool GetMinIndexKey(out long key)
        {
            key = 0;
            try
            {
                lock(_iolock)
                {
                    if(Index.Count > 0)
                    {
                        key = Index.Keys.Min();
                        return true;
                    }                   
                }
                return false;
            }catch
            {
                return false;
            }
        }

        /// <summary>
        /// Half-open range [from, to). Results follow dictionary enumeration order, not key order,
        /// and records that Read returns as null are left out.
        /// </summary>
        public List<KeyValuePair<long,byte[]>> Poll(long from,long to)
        {
            lock (_iolock)
            {
                List<KeyValuePair<long, byte[]>> rsp = new List<KeyValuePair<long, byte[]>>();

                try
                {
                    foreach (var i in Index)
                    {
                        if (i.Key >= from && i.Key < to)
                        {
                            var b = Read(i.Key);
                            if (b != null)
                            {
                                rsp.Add(new KeyValuePair<long, byte[]>(i.Key, b));
                            }
                        }
                    }
                    return rsp;
                }
                catch
                {
                    return rsp;
                }
            }
        }

        /// <summary>
        /// Copies records with keys in [from, to) into a new writable file at tempPath, deleting
        /// any existing file first; this instance's file is left unchanged. Disposing the copy
        /// finalizes it, and because the copy starts as a new file it gets no footer. Any exception
        /// returns false.
        /// </summary>
        public bool Rebuild(string tempPath,long from,long to)
        {
            lock(_iolock)
            {
                try
                {
                    if (File.Exists(tempPath))
                    {
                        File.Delete(tempPath);
                    }

                    using (var temp = new QDBCore(tempPath, false))
                    {
                        foreach (var i in Index)
                        {
                            if (i.Key >= from && i.Key < to)
                            {
                                temp.Append(i.Key, Read(i.Key));
                            }
                        }
                    }

                    return true;
                }catch
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Exposes the live dictionary, not a copy; changes made through it change what Read, Poll
        /// and FinalizeFile see.
        /// </summary>
        public Dictionary<long, long> Index
        {
            get
            {
                return _index;
            }
        }

        public bool IsFinalized
        {
            get
            {
                return _isFinalized;
            }
            set
            {
                _isFinalized = value;
            }
        }

        /// <summary>
        /// Works like Read but leaves the shared stream at the start of the payload and returns it,
        /// with the payload length in len; the caller must read those len bytes before any other
        /// call on this instance moves the position. Returns null for a missing key or a short
        /// prefix; a non-positive length also returns null, but len keeps that value.
        /// </summary>
        public Stream GetStreamAt(long key,out int len)
        {
            lock(_iolock)
            {
                len = 0;
                if (_index.TryGetValue(key, out var position))
                {
                    if (_stream.Position != position)
                    {
                        _stream.Position = position;
                    }

                    var bLen = new byte[4];
                    if (_stream.Read(bLen, 0, bLen.Length) != bLen.Length)
                    {
                        return null;
                    }
                    len = BitConverter.ToInt32(bLen, 0);
                    if (len <= 0)
                    {
                        return null;
                    }
                    return _stream;
                }
                return null;
            }
            
        }
        /// <summary>
        /// Seeks to the record offset, reads the 4-byte length prefix, then exactly that many
        /// payload bytes; returns null for an unknown key, a non-positive length or a short read.
        /// </summary>
        public byte[] Read(long key)
        {
            lock (_iolock)
            {
                if (_index.TryGetValue(key, out var position))
                {
                    if (_stream.Position != position)
                    {
                        _stream.Position = position;
                    }

                    var bLen = new byte[4];
                    if (_stream.Read(bLen, 0, bLen.Length) != bLen.Length)
                    {
                        return null;
                    }
                    var len = BitConverter.ToInt32(bLen, 0);
                    if (len <= 0)
                    {
                        return null;
                    }

                    byte[] load = new byte[len];

                    if (_stream.Read(load, 0, load.Length) != load.Length)
                    {
                        return null;
                    }
                    return load;
                }
                return null;
            }
        }

        /// <summary>
        /// Silently ignored on a read-only or finalized instance, and for a key already present, so
        /// the first write for a key wins; null or empty data throws before anything is written.
        /// </summary>
        public void Append(long key, byte[] data)
        {
            if (_isReadOnly)
            {
                return;
            }

            if (data == null || data.Length == 0)
            {
                throw new Exception("Data can not be NULL or empty!");
            }

            lock (_iolock)
            {
                if (_isFinalized || _index.ContainsKey(key))
                {
                    return;
                }

                // The first append to a new file writes a default header at offset 0, so records
                // start at _headerSize. Example: with an H-byte header, a 10-byte record puts its
                // length at H and its payload at H+4, and _position becomes H+14.
                if (_position == 0)
                {
                    _stream.Write(new QDBHeader().Serialize(), 0, _headerSize);
                }
                else
                {
                    // Other methods move the shared stream, so it is sought back to the end of the
                    // last record before writing.
                    if (_stream.Position != _position)
                    {
                        _stream.Position = _position;
                    }
                }

                // The stored offset points at the length prefix, which Read and GetStreamAt
                // expect.
                long position = _stream.Position;

                _stream.Write(BitConverter.GetBytes(data.Length), 0, 4);
                _stream.Write(data, 0, data.Length);

                _index.Add(key,position);

                _position = _stream.Position;
            }
        }

        /// <summary>
        /// Reads FooterSize bytes at FooterOffset and restores the previous stream position;
        /// returns null when the header declares no footer.
        /// </summary>
        public byte[] ReadFooter()
        {
            if (_header.HasFooter == 0 || _header.FooterSize == 0 || _header.FooterOffset == 0)
            {
                return null;
            }

            lock (_iolock)
            {
                var positionStore = _stream.Position;

                if (_stream.Position != _header.FooterOffset)
                {
                    _stream.Position = _header.FooterOffset;
                }

                var footer = new byte[_header.FooterSize];

                _stream.Read(footer, 0, _header.FooterSize);

                _stream.Position = positionStore;

                return footer;
            }
        }

        /// <summary>
        /// Writes the whole index after the last record, then the footer, truncates the file at
        /// that point and rewrites the header at offset 0 last. The flag is set first, so this runs
        /// at most once per instance.
        /// </summary>
        public void FinalizeFile(byte[] footer = null)
        {
            lock (_iolock)
            {
                if (_isFinalized || _isReadOnly)
                {
                    return;
                }

                _isFinalized = true;

                QDBHeader header = new QDBHeader
                {
                    Version = VERSION
                };

                // With no appends, the index starts right after the header slot, which the header
                // write at the end fills.
                if (_position == 0)
                {
                    _position = _headerSize;
                }

                header.IndexOffset = _position;

                if (_stream.Position != _position)
                {
                    _stream.Position = _position;
                }

                // Entries are written in dictionary enumeration order, and the constructor reloads
                // them in that same order.
                foreach (var i in _index)
                {
                    _stream.Write(BitConverter.GetBytes(i.Key), 0, 8);
                    _stream.Write(BitConverter.GetBytes(i.Value), 0, 8);
                }

                if (footer != null)
                {
                    header.HasFooter = 1;
                    header.FooterSize = footer.Length;
                    header.FooterOffset = _stream.Position;
                    _stream.Write(footer, 0, footer.Length);
                }

                // Truncation drops stale bytes when the new index and footer end before the old
                // ones did.
                _stream.SetLength(_stream.Position);

                // The header goes last, so its offsets describe an index and footer already on
                // disk.
                _stream.Position = 0;
                byte[] b = header.Serialize();
                _stream.Write(b, 0, _headerSize);
            }
        }

        /// <summary>
        /// Path passed to the constructor; changing it later does not reopen the stream.
        /// </summary>
        public string Connection { get;set; }

        /// <summary>
        /// Dispose finalizes a writable file unless it is already finalized, so every writable file
        /// closed this way ends with an index and the footer it was opened with.
        /// </summary>
        public void Dispose()
        {
            FinalizeFile(_footer);
            // Closing under the lock keeps the stream from being disposed in the middle of another
            // thread's read or write.
            lock (_iolock)
            {
                _stream.Dispose();
            }
        }
    }
}
