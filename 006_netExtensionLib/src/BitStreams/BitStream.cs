// A bit reader/writer over a byte array (msb=false: bit 0 of each byte first; values first bit lowest).
namespace netExtensionLib.BitStreams
{
    public class BitStream
    {
        private byte[] data;
        private bool msb;
        private int position;

        public static BitStream Create(byte[] data, bool msb) => new BitStream { data = data, msb = msb };

        /// <summary>
        /// With msb, stream bit 0 is bit 7 of a byte; otherwise it is bit 0.
        /// </summary>
        private int BitAt(int pos) => msb ? 7 - pos % 8 : pos % 8;

        public byte ReadByte(int bits)
        {
            int value = 0;
            for (int i = 0; i < bits; i++, position++)
            {
                int bit = (data[position / 8] >> BitAt(position)) & 1;
                // Reading the bits 1, 1, 0 in that order gives 6 with msb and 3 without.
                value = msb ? (value << 1) | bit : value | (bit << i);
            }
            return (byte)value;
        }

        public void WriteByte(byte value, int bits)
        {
            for (int i = 0; i < bits; i++, position++)
            {
                int bit = (value >> (msb ? bits - 1 - i : i)) & 1;
                // Clearing the bit and then OR-ing in the new one keeps the byte's other bits.
                data[position / 8] = (byte)(data[position / 8] & ~(1 << BitAt(position)) | (bit << BitAt(position)));
            }
        }

        public void WriteBoolAsOneBit(bool value) => WriteByte(value ? (byte)1 : (byte)0, 1);

        public byte[] GetStreamData() => data;
    }
}
