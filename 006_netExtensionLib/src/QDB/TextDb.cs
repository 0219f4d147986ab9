/*
 * Stores byte records as UTF-8 text lines of the form "key;base64" in one file opened for reading
 * and writing. Append writes at the stream's current position, which the constructor sets to the
 * end of the file. Poll, Rebuild and GetMinIndexKey rewind to the start, read lines through
 * Reader, and then restore the position so later appends still land at the end. All of them share
 * one FileStream and synchronize on Lock; malformed lines are skipped, and most errors are
 * swallowed instead of thrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace netExtensionLib.QDB
{
    public class TextDb:IDisposable
    {
        /// <summary>
        /// Encodes appended lines and is also the encoding of Writer and Reader.
        /// </summary>
        public Encoding SelectedEncoding { get; } = Encoding.UTF8;

        /// <summary>
        /// Written after every record; ReadLine also accepts a bare "\r" or "\n" as a line end.
        /// </summary>
        public string NEWLINE = "\r\n";
        public object Lock { get; } = new object();

        public TextDb(string path)
        {
            Path = path;
            Stream = new FileStream(path, FileMode.OpenOrCreate, FileAccess.ReadWrite);
            if(Stream.Length > 0)
            {
                // Starting at the end makes the first Append add to the file instead of
                // overwriting its start.
                Stream.Position = Stream.Length;
            }
            Writer = new StreamWriter(Stream, SelectedEncoding);
            Reader = new StreamReader(Stream, SelectedEncoding);
        }

        /// <summary>
        /// Append writes bytes straight to Stream rather than through Writer.
        /// </summary>
        public StreamWriter Writer { get; }
        public StreamReader Reader { get; }


        /// <summary>
        /// Example: key 5 with bytes {1,2,3} is written as "5;AQID\r\n". Keys are not checked, so a
        /// key can appear on several lines. Any exception is swallowed; with null data,
        /// ToBase64String throws before anything is written.
        /// </summary>
        public void Append(long index,byte[] data)
        {
            try
            {
                lock (Lock)
                {
                    var b = SelectedEncoding.GetBytes($"{index};{Convert.ToBase64String(data)}");
                    this.Stream.Write(b, 0, b.Length);

                    b = SelectedEncoding.GetBytes(NEWLINE);
                    this.Stream.Write(b, 0, b.Length);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Copies every line whose key parses and falls in [from, to) to a new TextDb at tempPath,
        /// replacing any existing file; this file is left unchanged. A repeated key is copied once
        /// per line, and in-range lines with a missing or invalid Base64 part are skipped.
        /// </summary>
        public bool Rebuild(string tempPath, long from, long to)
        {
            lock (Lock)
            {
                try
                {
                    if (File.Exists(tempPath))
                    {
                        File.Delete(tempPath);
                    }

                    using (var temp = new TextDb(tempPath))
                    {
                        var p = this.Stream.Position;
                        try
                        {
                            Stream.Position = 0;
                            string l = null;
                            while ((l = this.Reader.ReadLine()) != null)
                            {
                                try
                                {
                                    var sp = l.Split(';');
                                    var key = Convert.ToInt64(sp[0]);
                                    if (key >= from && key < to)
                                    {
                                        var data = Convert.FromBase64String(sp[1]);
                                        temp.Append(key, data);
                                    }
                                }
                                catch
                                {
                                }
                            }
                            return true;
                        }
                        catch
                        {
                            return false;
                        }
                        finally
                        {
                            // Restoring the position keeps later appends at the end of the file.
                            Stream.Position = p;
                        }
                    }
                }
                catch
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Returns the key of the first line whose key parses; that key is the smallest only when
        /// keys were appended in ascending order. Reader's buffer is discarded after each seek, so
        /// reads start at the new position.
        /// </summary>
        public bool GetMinIndexKey(out long key)
        {
            key = 0;
            try
            {
                lock (Lock)
                {
                    var p = this.Stream.Position;
                    try
                    {
                        this.Stream.Position = 0;
                        this.Reader.DiscardBufferedData();
                        string l = null;
                        while ((l = this.Reader.ReadLine()) != null)
                        {
                            try
                            {
                                var sp = l.Split(';');
                                key = Convert.ToInt64(sp[0]);
                                return true;
                            }
                            catch
                            {
                            }                  
                        }
                    }
                    finally
                    {
                        Stream.Position = p;
                        this.Reader.DiscardBufferedData();
                    }
                }
                return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Half-open range [from, to); results keep file order and include every line of a repeated
        /// key.
        /// </summary>
        public List<KeyValuePair<long, byte[]>> Poll(long from, long to)
        {
            lock (Lock)
            {
                List<KeyValuePair<long, byte[]>> rsp = new List<KeyValuePair<long, byte[]>>();

                var p = this.Stream.Position;
                try
                {
                    this.Stream.Position = 0;
                    string l = null;
                    while ((l = this.Reader.ReadLine()) != null)
                    {
                        try
                        {
                            var sp = l.Split(';');
                            var key = Convert.ToInt64(sp[0]);
                            if (key >= from && key < to)
                            {
                                var data = Convert.FromBase64String(sp[1]);
                                rsp.Add(new KeyValuePair<long, byte[]>(key, data));
                            }
                        }
                        catch
                        {
                        }
                    }
                    return rsp;
                }
                catch
                {
                    return rsp;
                }
                finally
                {
                    Stream.Position = p;
                }
            }
        }

        public FileStream Stream { get; }

        public string Path { get; }

        /// <summary>
        /// Closes only the stream; any error while closing is swallowed.
        /// </summary>
        public void Dispose()
        {
            lock(Lock)
            {
                try
                {
                    Stream?.Dispose();
                }
                catch
                {

                }
            }
        }
    }
}
