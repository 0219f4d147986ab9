/*
 * Represents one typed value inside a dataset channel: a DeviceDataType tag plus the raw bytes,
 * with the owning channel kept in Parent. The static Create methods encode a typed value into
 * bytes, the Get methods decode those bytes according to Type, and SetDouble re-encodes a number
 * in the current Type. Scalars are encoded with BitConverter, so their byte order follows the
 * host, and arrays are kept as raw bytes. IsSame compares two parameters by type and content, and
 * ToString gives a short summary.
 */
using System;
using System.Text;

namespace netExtensionLib.Dataset
{
    public class MultipurposeDatasetParameter
    {
        public MultipurposeDatasetParameter(MultipurposeDatasetChannel parent)
        {
            Parent = parent;
        }

        /// <summary>
        /// Родительский Раздел
        /// </summary>
        public MultipurposeDatasetChannel Parent { get; }


        /// <summary>
        /// Тип данных параметра
        /// </summary>
        public DeviceDataType Type { get; set; }

        /// <summary>
        /// Данные параметра
        /// </summary>
        public byte[] Data { get; set; }


        public bool IsOneByteDataSize => IsOneByteSize(Type);

        /// <summary>
        /// Returns false only for ByteArray and FloatArray; every other type, AsciiString included,
        /// returns true.
        /// </summary>
        public static bool IsOneByteSize(DeviceDataType type)
        {
            switch (type)
            {
                case DeviceDataType.ByteArray:
                case DeviceDataType.FloatArray:
                    return false;

                default: return true;
            }
        }


        /// <summary>
        /// Returns the decoded value boxed as its own CLR type (byte, sbyte, short, ushort, float
        /// or int), and null for a Type with no case here. Data must hold at least as many bytes as
        /// the type needs.
        /// </summary>
        public IConvertible GetConvertable()
        {
            switch (Type)
            {
                case DeviceDataType.Byte:
                    return Data[0];
                case DeviceDataType.SByte:
                    return (sbyte)Data[0];
                case DeviceDataType.Short:
                    return BitConverter.ToInt16(Data, 0);
                case DeviceDataType.UShort:
                    return BitConverter.ToUInt16(Data, 0);
                case DeviceDataType.Float:
                    return BitConverter.ToSingle(Data, 0);
                case DeviceDataType.Int:
                    return BitConverter.ToInt32(Data, 0);

            }

            return null;
        }

        /// <summary>
        /// The casts truncate toward zero: 3.7 as Byte stores 3, and -1.0 as SByte stores the byte
        /// 255, which GetLong reads back as -1. A Type with no case leaves Data unchanged, and each
        /// case assigns a new array rather than editing the old one.
        /// </summary>
        public void SetDouble(double value)
        {
            switch (Type)
            {
                case DeviceDataType.Byte:
                    Data =  new byte[] { (byte)value } ;
                    break;
                case DeviceDataType.SByte:
                    Data = new byte[] { (byte)(sbyte)value };
                    break;
                case DeviceDataType.Short:
                    Data = BitConverter.GetBytes((short)value);
                    break;
                case DeviceDataType.UShort:
                    Data = BitConverter.GetBytes((ushort)value);
                    break;
                case DeviceDataType.Float:
                    Data = BitConverter.GetBytes((float)value);
                    break;
                case DeviceDataType.Int:
                    Data = BitConverter.GetBytes((int)value);
                    break;
                case DeviceDataType.Uint:
                    Data = BitConverter.GetBytes((uint)value);
                    break;
            }

        }



        /// <summary>
        /// Возвращает значение параметра как bool
        /// </summary>
        public bool GetBool() => (GetLong() ?? 0) > 0;

        /// <summary>
        /// Возвращает значение параметра как double
        /// </summary>
        public double? GetDouble()
        {
            // Integer and float types widen to double without loss; array and string types give
            // null.
            switch (Type)
            {
                case DeviceDataType.Byte:
                    return Data[0];
                case DeviceDataType.SByte:
                    return (sbyte)Data[0];
                case DeviceDataType.Short:
                    return BitConverter.ToInt16(Data, 0);
                case DeviceDataType.UShort:
                    return BitConverter.ToUInt16(Data, 0);
                case DeviceDataType.Float:
                    return BitConverter.ToSingle(Data, 0);
                case DeviceDataType.Int:
                    return BitConverter.ToInt32(Data, 0);
                case DeviceDataType.Uint:
                    return BitConverter.ToUInt32(Data, 0);
                default:
                    return null;
            }
        }


        /// <summary>
        /// Возвращает значение параметра как float
        /// </summary>
        public float? GetFloat()
        {
            // Decodes the same way as GetDouble but to float, so large Int or Uint values round:
            // 16777217 comes back as 16777216.
            switch (Type)
            {
                case DeviceDataType.Byte:
                    return Data[0];
                case DeviceDataType.SByte:
                    return (sbyte)Data[0];
                case DeviceDataType.Short:
                    return BitConverter.ToInt16(Data, 0);
                case DeviceDataType.UShort:
                    return BitConverter.ToUInt16(Data, 0);
                case DeviceDataType.Float:
                    return BitConverter.ToSingle(Data, 0);
                case DeviceDataType.Int:
                    return BitConverter.ToInt32(Data, 0);
                case DeviceDataType.Uint:
                    return BitConverter.ToUInt32(Data, 0);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Возвращает значение параметра как long
        /// </summary>
        public long? GetLong()
        {
            // A Float value is truncated toward zero, so 2.9 gives 2 and -2.9 gives -2; GetBool
            // builds on this, so 0.5 counts as false.
            switch (Type)
            {
                case DeviceDataType.Byte:
                    return Data[0];
                case DeviceDataType.SByte:
                    return (sbyte)Data[0];
                case DeviceDataType.Short:
                    return BitConverter.ToInt16(Data, 0);
                case DeviceDataType.UShort:
                    return BitConverter.ToUInt16(Data, 0);
                case DeviceDataType.Float:
                    return (long)BitConverter.ToSingle(Data, 0);
                case DeviceDataType.Int:
                    return BitConverter.ToInt32(Data, 0);
                case DeviceDataType.Uint:
                    return BitConverter.ToUInt32(Data, 0);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Создать параметр Float
        /// </summary>
        public static MultipurposeDatasetParameter CreateFloat(MultipurposeDatasetChannel channel, float value)
        {
            // Four bytes in host byte order, the layout that GetDouble and GetFloat decode.
            return new MultipurposeDatasetParameter(channel)
            {
                Data = BitConverter.GetBytes(value),
                Type = DeviceDataType.Float,
            };
        }

        /// <summary>
        /// Создать параметр Int
        /// </summary>
        public static MultipurposeDatasetParameter CreateInt(MultipurposeDatasetChannel channel, int value)
        {
            return new MultipurposeDatasetParameter(channel)
            {
                Data = BitConverter.GetBytes(value),
                Type = DeviceDataType.Int,
            };
        }

        /// <summary>
        /// Создать параметр Uint
        /// </summary>
        public static MultipurposeDatasetParameter CreateUInt(MultipurposeDatasetChannel channel, uint value)
        {
            return new MultipurposeDatasetParameter(channel)
            {
                Data = BitConverter.GetBytes(value),
                Type = DeviceDataType.Uint,
            };
        }

        /// <summary>
        /// Создать параметр Short
        /// </summary>
        public static MultipurposeDatasetParameter CreateShort(MultipurposeDatasetChannel channel, short value)
        {
            return new MultipurposeDatasetParameter(channel)
            {
                Data = BitConverter.GetBytes(value),
                Type = DeviceDataType.Short,
            };
        }

        /// <summary>
        /// Создать параметр UShort
        /// </summary>
        public static MultipurposeDatasetParameter CreateUShort(MultipurposeDatasetChannel channel, ushort value)
        {
            return new MultipurposeDatasetParameter(channel)
            {
                Data = BitConverter.GetBytes(value),
                Type = DeviceDataType.UShort,
            };
        }


        /// <summary>
        /// Создать параметр SByte
        /// </summary>
        public static MultipurposeDatasetParameter CreateSByte(MultipurposeDatasetChannel channel, sbyte value)
        {
            return new MultipurposeDatasetParameter(channel)
            {
                Data = new byte[] { (byte)value },
                Type = DeviceDataType.SByte,
            };
        }


        /// <summary>
        /// Создать параметр Byte
        /// </summary>
        public static MultipurposeDatasetParameter CreateByte(MultipurposeDatasetChannel channel, byte value)
        {
            return new MultipurposeDatasetParameter(channel)
            {
                Data = new byte[] { value },
                Type = DeviceDataType.Byte,
            };
        }



        /// <summary>
        /// Создать параметр ByteArray
        /// </summary>
        public static MultipurposeDatasetParameter CreateByteArray(MultipurposeDatasetChannel channel, byte[] value)
        {
            // Keeps the caller's array itself, so later changes to that array show through this
            // parameter.
            return new MultipurposeDatasetParameter(channel)
            {
                Data = value,
                Type = DeviceDataType.ByteArray,
            };
        }


        /// <summary>
        /// Создать параметр AsciiString
        /// </summary>
        public static MultipurposeDatasetParameter CreateAsciiString(MultipurposeDatasetChannel channel, string text)
        {
            // Encoding.ASCII turns every character outside 7-bit ASCII into '?', so such text does
            // not come back unchanged.
            return new MultipurposeDatasetParameter(channel)
            {
                Data = Encoding.ASCII.GetBytes(text),
                Type = DeviceDataType.AsciiString,
            };
        }


        /// <summary>
        /// Создает параметр FloatArray
        /// </summary>
        public static MultipurposeDatasetParameter CreateFloatArray(MultipurposeDatasetChannel channel, float[] value)
        {
            // Four bytes per float: three floats give a 12-byte Data, which ToString reports as
            // count = 3.
            MultipurposeDatasetParameter param = new MultipurposeDatasetParameter(channel)
            {
                Data = new byte[value.Length * 4],
                Type = DeviceDataType.FloatArray,
            };

            // BlockCopy copies the floats' in-memory bytes, so the layout follows the host's byte
            // order.
            System.Buffer.BlockCopy(value, 0, param.Data, 0, param.Data.Length);

            return param;
        }


        public static MultipurposeDatasetParameter CreateFromParameter(MultipurposeDatasetChannel channel, MultipurposeDatasetParameter source)
        {
            // Data is shared with the source rather than copied; SetDouble on either one replaces
            // only its own array, but editing bytes in place shows in both.
            return new MultipurposeDatasetParameter(channel)
            {
                Data =  source.Data,
                Type = source.Type,
            };
        }



        /// <summary>
        /// Проверяет данные
        /// </summary>
        public bool IsSame(MultipurposeDatasetParameter other)
        {
            if (other == null) return false;

            if (Type != other.Type) return false;

            // Two parameters whose Data are both null count as different.
            if (Data == null || other.Data == null) return false;

            if (Data.Length != other.Data.Length) return false;

            // The compare is byte by byte, so two Float values that are equal as numbers but
            // differ in bits, such as 0.0 and -0.0, count as different.
            for (int i = 0; i < Data.Length; i++) if (Data[i] != other.Data[i])
                    return false;

            return true;
        }

        public override string ToString()
        {
            if (Data == null) return "N/A";
            switch (Type)
            {
                case DeviceDataType.FloatArray:
                    return $"{Type}, count = {Data.Length / 4}";
                case DeviceDataType.ByteArray:
                    return $"{Type}, count = {Data.Length}";
                default:
                    // Types that GetDouble cannot decode give null, which the interpolation prints
                    // as an empty value.
                    return $"{Type}, value = {GetDouble():0.0000}"; 
            }
        }


    }

}
