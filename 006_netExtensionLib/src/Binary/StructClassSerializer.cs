/*
 * Writes an object's fields as raw bytes with no headers, lengths or type data, and reads them
 * back into a new or existing object. Save and Load walk the same non-public instance fields in
 * Marshal.OffsetOf order. They recurse into class fields and class elements of collections, copy
 * primitive arrays as raw memory, and marshal value-type fields through Marshal. Since nothing
 * records the layout, Load lines up only when the target has the same fields, nested objects and
 * array lengths as when saving.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;

namespace netExtensionLib.Binary
{
    public static class StructClassSerializer
    {
        /// <summary>
        /// Группа функций для сериализации/десериализации структур
        /// пишем вручную, потому что BinaryFormatter сохраняет с заголовком
        /// [Serializable, StructLayout(LayoutKind.Sequential, Pack = 1)]
        /// </summary>
        private static Type GetElementType(IEnumerable values)
        {
            // The type of the first element stands for the whole collection. An empty collection
            // gives null, which the callers skip.
            foreach (var d in values)
                return d.GetType();
            return null;
        }
        public static byte[] Save<T>(T value) where T : class
        {
            using (var stream = new MemoryStream())
            {
                Save(stream, value);
                return stream.ToArray();
            }
        }
        #region Save
        private static void Save(Stream stream, object currentObject)
        {
            var type = currentObject.GetType();
            // Only non-public instance fields are included, which covers auto-property backing
            // fields but not public fields. Ordering by Marshal.OffsetOf needs a type whose layout
            // Marshal accepts, otherwise it throws.
            foreach (var field in type
                .GetFields(BindingFlags.NonPublic | BindingFlags.Instance)
                .OrderBy(f => Marshal.OffsetOf(type, f.Name).ToInt32()))
            {
                // A field type with an Invoke method, such as a delegate, is skipped.
                if (field.FieldType.GetMethod("Invoke") != null)
                    continue;
                if (field.FieldType.IsClass)
                {
                    // string implements IEnumerable, so a string field takes the collection path.
                    // Its elements are chars and it is not an array, so nothing is written for it.
                    if (field.FieldType.GetInterface(typeof(IEnumerable).FullName) == null)
                        Save(stream, field.GetValue(currentObject));
                    else
                    {
                        var enumerable = field.GetValue(currentObject) as IEnumerable;
                        var elementType = GetElementType(enumerable);
                        if (elementType == null)
                            continue;
                        // Class elements are written one after another with no count, so Load
                        // needs a collection that already holds the same number of elements.
                        if (elementType.IsClass)
                            foreach (var obj in enumerable)
                                Save(stream, obj);
                        else
                        {
                            if (!(enumerable is System.Array array))
                                continue;
                            // Sizes are in-memory byte sizes, e.g. an int[4] gives 16 bytes.
                            // Buffer.BlockCopy accepts only arrays of primitive types.
                            var length = Buffer.ByteLength(array);
                            var dest = new byte[length];
                            Buffer.BlockCopy(array, 0, dest, 0, length);
                            stream.Write(dest, 0, dest.Length);
                        }
                    }
                }
                else
                {
                    // Each value-type field takes Marshal.SizeOf bytes: for example 4 for an int,
                    // 8 for a double and 4 for a bool.
                    var bytes = Serialize(field.GetValue(currentObject));
                    stream.Write(bytes, 0, bytes.Length);
                }
            }
        }
        #endregion

        #region Load
        public static T Load<T>(byte[] bytes) where T : class
        {
            var offset = 0;
            return Load(typeof(T), bytes, null, ref offset, out _) as T;
        }
        private static object Load(Type objectType, byte[] bytes, object currentObject, ref int offset, out bool init)
        {
            init = false;
            // init tells the caller that a new object was made, so the caller assigns it to the
            // field. An object already set by the constructor is filled in place.
            if (currentObject == null)
            {
                // This needs a public parameterless constructor.
                currentObject = Activator.CreateInstance(objectType);
                init = true;
            }
            var type = currentObject.GetType();
            foreach (var field in type
                .GetFields(BindingFlags.NonPublic | BindingFlags.Instance)
                .OrderBy(f => Marshal.OffsetOf(type, f.Name).ToInt32()))
            {
                if (field.FieldType.GetMethod("Invoke") != null)
                    continue;
                if (field.FieldType.IsClass)
                {
                    if (field.FieldType.GetInterface(typeof(IEnumerable).FullName) == null)
                    {
                        var obj = Load(field.FieldType, bytes, field.GetValue(currentObject), ref offset, out var created);
                        if (created)
                            field.SetValue(currentObject, obj);
                    }
                    else
                    {
                        var enumerable = field.GetValue(currentObject) as IEnumerable;
                        var elementType = GetElementType(enumerable);
                        if (elementType == null)
                            continue;
                        if (elementType.IsClass)
                            foreach (var obj in enumerable)
                                Load(elementType, bytes, obj, ref offset, out _);
                        else
                        {
                            // Collections that are not arrays were not written, so nothing is
                            // read for them.
                            if (!(enumerable is System.Array array))
                                continue;
                            else
                            {
                                var length = Buffer.ByteLength(array);
                                // The current array's byte size decides how much is read, so its
                                // length must be set before Load, and an empty array reads
                                // nothing.
                                Buffer.BlockCopy(bytes, offset, array, 0, length);
                                offset += length;
                            }
                        }
                    }
                }
                else
                {
                    var length = Marshal.SizeOf(field.FieldType);
                    var dest = new byte[length];
                    Buffer.BlockCopy(bytes, offset, dest, 0, length);
                    field.SetValue(currentObject, Deserialize(dest, field.FieldType));
                    // offset moves past each field so the next one reads where Save wrote it.
                    // Reading past the end of bytes throws from Buffer.BlockCopy.
                    offset += length;
                }
            }
            return currentObject;
        }
        #endregion

        #region Functions
        /// <summary>
        /// Сериализовать структуру
        /// </summary>
        /// <param name="str">Структура</param>
        /// <returns>Сериализованные данные данные</returns>
        private static byte[] Serialize(object str)
        {
            int size;
            byte[] bytearray;
            IntPtr ptr;
            size = Marshal.SizeOf(str);
            bytearray = new byte[size];
            ptr = Marshal.AllocHGlobal(size);
            try
            {
                // fDeleteOld is false because the fresh block holds no earlier structure to free.
                // The finally releases the unmanaged memory even if marshaling throws.
                Marshal.StructureToPtr(str, ptr, false);
                Marshal.Copy(ptr, bytearray, 0, size);
            }
            finally
            {
                Marshal.FreeHGlobal(ptr);
            }
            return bytearray;
        }



        /// <summary>
        /// Десериализовать структуру
        /// </summary>
        /// <param name="data">Сериализованные данные</param>
        /// <param name="type">Тип структуры</param>
        /// <returns>Структура</returns>
        private static object Deserialize(byte[] data, Type type)
        {
            // Pinning keeps the garbage collector from moving data while PtrToStructure reads
            // through its address.
            var handle = GCHandle.Alloc(data, GCHandleType.Pinned);
            try
            {
                return Marshal.PtrToStructure(handle.AddrOfPinnedObject(), type);
            }
            finally
            {
                handle.Free();
            }
        }
        #endregion
    }

}
