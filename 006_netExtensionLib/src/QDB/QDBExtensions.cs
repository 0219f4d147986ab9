/*
 * Converts between marshalable structures and their raw unmanaged byte layout; QDBCore uses it to
 * read and write its header. Deserialize pins the array and marshals from its address, Serialize
 * marshals into a temporary unmanaged buffer and copies the bytes out, and CopyObject chains the
 * two.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace netExtensionLib
{
    internal static class QDBExtensions
    {
        /// <summary>
        /// Deserializes the specified data.
        /// </summary>
        /// <param name="data">The data.</param>
        public static T Deserialize<T>(this IEnumerable<byte> data)
        {
            // Materializes the sequence into an array and defers to the array overload.
            return Deserialize<T>(data.ToArray());
        }

        /// <summary>
        /// Deserializes the specified data.
        /// </summary>
        /// <param name="data">The data.</param>
        public static T Deserialize<T>(this byte[] data)
        {
            GCHandle pinned = GCHandle.Alloc(data, GCHandleType.Pinned);
            try
            {
                // Input shorter than T's marshaled size yields default(T) instead of reading past
                // the array; longer input is accepted, and only the leading bytes are used.
                if (data.Length < Marshal.SizeOf(typeof(T)))
                    return default(T);
                return (T)Marshal.PtrToStructure(pinned.AddrOfPinnedObject(), typeof(T));
            }
            catch
            {
                return default(T);
            }
            finally
            {
                pinned.Free();
            }
        }

        /// <summary>
        /// Serializes the specified value.
        /// </summary>
        /// <param name="str">The STR.</param>
        public static byte[] Serialize<T>(this T str)
        {
            // The size comes from the runtime value, so it must be a type Marshal can lay out; the
            // buffer is freed even if marshaling throws.
            int size = Marshal.SizeOf(str);
            byte[] arr = new byte[size];

            IntPtr ptr = Marshal.AllocHGlobal(size);
            try
            {
                Marshal.StructureToPtr(str, ptr, false);
                Marshal.Copy(ptr, arr, 0, size);
            }
            finally
            {
                Marshal.FreeHGlobal(ptr);
            }

            return arr;
        }
        /// <summary>
        /// The result is a new instance built from the marshaled bytes of source.
        /// </summary>
        public static T CopyObject<T>(this T source)
        {
            return source.Serialize<T>().Deserialize<T>();
        }

    }
}
