/*
 * Reads and writes a list of threshold records stored as packed fixed-size structures. Each record
 * is an MDThreshold whose Flags field holds a 2-bit state and thirteen one-bit flags. BitStream
 * unpacks those bits into the boolean properties and packs them back, in one fixed order that Read
 * and Write share. The collection writes records back to back with no count, reads until the
 * stream runs out, and keeps only enabled records. ConvertValue turns raw Modbus registers into a
 * scaled number according to the type flags.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Runtime.InteropServices;
using netExtensionLib;
using netExtensionLib.BitStreams;

namespace netExtensionLib.Dataset
{
    public class MultipurposeDatasetThrehold
    {
        /// <summary>
        /// Состояние (2 бита)
        /// </summary>
        public byte State { get; set; }


        /// <summary>
        /// Предупреждение о превышении (иначе тревога)
        /// </summary>
        public bool Warning { get; set; }

        /// <summary>
        /// Тревога о превышении (иначе предупреждение)
        /// </summary>
        public bool Alarm { get; set; } = true;

        /// <summary>
        /// Тревога о превышении (иначе выходит ниже нормы)
        /// </summary>
        public bool More { get; set; } = true;

        /// <summary>
        /// Тревога о выходе ниже нормы (иначе выходит выше нормы)
        /// </summary>
        public bool Less { get; set; }

        /// <summary>
        /// Задавать порог на основе других параметров группы
        /// </summary>
        public bool IsGroup { get; set; }

        /// <summary>
        /// Задавать порог на основе группы опорного параметра
        /// </summary>
        public bool IsReferenceGroup { get; set; }


        /// <summary>
        /// Опорное значение в формате float32
        /// </summary>
        public bool IsReferenceValue { get; set; } = true;


        /// <summary>
        /// Задавать порог на основе других параметров базы Modbus ТМС (int 32 бита)
        /// </summary>
        public bool IsReferenceAddress { get; set; }

        /// <summary>
        /// Задать дополнительный порог, на постоянно вычисляемое значение (модбас регистр первый)
        /// </summary>
        public bool Delta { get; set; }



        /// <summary>
        /// Параметр типа float32
        /// </summary>
        public bool IsFloat { get; set; }

        /// <summary>
        /// Параметр типа int32 или uint32
        /// </summary>
        public bool Is32Bit { get; set; }

        /// <summary>
        /// Параметр знаковый
        /// </summary>
        public bool IsSigned { get; set; }

        public bool IsEnabled { get; set; } = true;

        /// <summary>
        /// Группа параметра
        /// </summary>
        public ushort Group { get; set; }

        /// <summary>
        /// Адрес параметра
        /// </summary>
        public ushort Address { get; set; }

        /// <summary>
        /// опорное значение
        /// </summary>
        public float Reference { get; set; }


        /// <summary>
        /// A is the scale factor in raw * A + B; the defaults A = 1 and B = 0 leave the raw value
        /// as it is.
        /// </summary>
        public float A { get; set; } = 1;

        public float B { get; set; }


        public static MultipurposeDatasetThrehold Read(Stream stream)
        {

            // The record size comes from the marshalled layout of MDThreshold, so changing that
            // struct changes the stream format.
            var size = Marshal.SizeOf(typeof(MDThreshold));

            // A tail shorter than one record gives null, which ends Collection.Read.
            if (stream.Length - stream.Position < size)
                return null;

            var buffer = new byte[size];

            stream.Read(buffer, 0, buffer.Length);

            var tmp = buffer.Deserialize<MDThreshold>();


            var result = new MultipurposeDatasetThrehold()
            {
                A = tmp.A,
                B = tmp.B,
                Address = tmp.Address,
                Group = tmp.Group,
                Reference = tmp.Reference,
            };


            // Bits are taken in the same order Write emits them; moving one on either side shifts
            // every flag after it.
            var stm = BitStream.Create(tmp.Flags, false);
            result.State = stm.ReadByte(2);
            result.Warning = stm.ReadByte(1) > 0;
            result.Alarm = stm.ReadByte(1) > 0;
            result.More = stm.ReadByte(1) > 0;
            result.Less = stm.ReadByte(1) > 0;
            result.IsGroup = stm.ReadByte(1) > 0;
            result.IsReferenceGroup = stm.ReadByte(1) > 0;
            result.IsReferenceValue = stm.ReadByte(1) > 0;
            result.IsReferenceAddress = stm.ReadByte(1) > 0;
            result.Delta = stm.ReadByte(1) > 0;
            result.IsFloat = stm.ReadByte(1) > 0;
            result.Is32Bit = stm.ReadByte(1) > 0;
            result.IsSigned = stm.ReadByte(1) > 0;
            result.IsEnabled = stm.ReadByte(1) > 0;

            return result;
        }

        public void Write(Stream stream)
        {
            // Two bytes hold the 15 flag bits: two zero bits fill the State slot that Read decodes
            // first, then come the thirteen flags.
            var stm = BitStream.Create(new byte[2], false);

            stm.WriteByte(0, 2);

            stm.WriteBoolAsOneBit(Warning);
            stm.WriteBoolAsOneBit(Alarm);
            stm.WriteBoolAsOneBit(More);
            stm.WriteBoolAsOneBit(Less);
            stm.WriteBoolAsOneBit(IsGroup);
            stm.WriteBoolAsOneBit(IsReferenceGroup);
            stm.WriteBoolAsOneBit(IsReferenceValue);
            stm.WriteBoolAsOneBit(IsReferenceAddress);
            stm.WriteBoolAsOneBit(Delta);
            stm.WriteBoolAsOneBit(IsFloat);
            stm.WriteBoolAsOneBit(Is32Bit);
            stm.WriteBoolAsOneBit(IsSigned);
            stm.WriteBoolAsOneBit(IsEnabled);


            var buffer = new MDThreshold()
            {
                A = this.A,
                B = this.B,
                Address = this.Address,
                Group = this.Group,
                Reference = this.Reference,
                Flags = stm.GetStreamData(),
            }.Serialize();


            stream.Write(buffer, 0, buffer.Length);
        }

        /// <summary>
        /// Type flags are tested in priority order: IsFloat, then Is32Bit with IsSigned, then
        /// Is32Bit, then IsSigned, and otherwise the first register is read as unsigned 16-bit. The
        /// float and 32-bit cases need at least two registers, copied in array order and read in
        /// host byte order, so on a little-endian host the first register is the low word. Example:
        /// a single register 0xFFFF with IsSigned gives -1 * A + B, and with no flag it gives 65535
        /// * A + B; with A = 2 and B = 1, a register of 10 gives 21.
        /// </summary>
        public double ConvertValue(ushort[] modbusData)
        {
            if (IsFloat)
            {
                byte[] numbers = new byte[modbusData.Length * sizeof(ushort)];

                System.Buffer.BlockCopy(modbusData, 0, numbers, 0, numbers.Length);
                return BitConverter.ToSingle(numbers, 0) * A + B;
            }

            if (Is32Bit && IsSigned)
            {
                byte[] numbers = new byte[modbusData.Length * sizeof(ushort)];

                System.Buffer.BlockCopy(modbusData, 0, numbers, 0, numbers.Length);
                return BitConverter.ToInt32(numbers, 0) * A + B;
            }


            if (Is32Bit)
            {
                byte[] numbers = new byte[modbusData.Length * sizeof(ushort)];

                System.Buffer.BlockCopy(modbusData, 0, numbers, 0, numbers.Length);
                return BitConverter.ToUInt32(numbers, 0) * A + B;
            }

            if (IsSigned)
            {
                byte[] numbers = new byte[modbusData.Length * sizeof(ushort)];

                System.Buffer.BlockCopy(modbusData, 0, numbers, 0, numbers.Length);
                return BitConverter.ToInt16(numbers, 0) * A + B;
            }

            return modbusData[0] * A + B;
        }
    }

    public class MultipurposeDatasetThreholdCollection
    {
        public List<MultipurposeDatasetThrehold> Thresholds { get; set; } = new List<MultipurposeDatasetThrehold>();



        /// <summary>
        /// A free slot for caller data; nothing here reads it, and the byte format does not include
        /// it.
        /// </summary>
        public object Tag { get; set; }



        /// <summary>
        /// Joins the records with no header or count, so the byte length is the number of records
        /// times the MDThreshold size.
        /// </summary>
        public byte[] ToByteArray()
        {
            using (var ms = new MemoryStream())
            {
                foreach (var item in Thresholds)
                {
                    item.Write(ms);
                }

                return ms.ToArray();
            }
        }


        /// <summary>
        /// Writes the same bytes as ToByteArray straight into the caller's stream, starting at its
        /// current position.
        /// </summary>
        public void Write(Stream stream)
        {
            foreach (var item in Thresholds)
            {
                item.Write(stream);
            }
        }


        public static MultipurposeDatasetThreholdCollection Read(byte[] data)
        {
            using (var stream = new MemoryStream(data))
            {
                return Read(stream);
            }
        }

        public static MultipurposeDatasetThreholdCollection Read(Stream stream)
        {
            var result = new MultipurposeDatasetThreholdCollection();
            // Stops at the end of the stream or at a partial record. Disabled records are still
            // read so the position stays right, but they are dropped, so a write and read round
            // trip loses them.
            while (stream.Position < stream.Length)
            {
                var item = MultipurposeDatasetThrehold.Read(stream);
                if (item == null)
                    break;

                if(item.IsEnabled)
                    result.Thresholds.Add(item);
            }

            return result;
        }
    }

}
