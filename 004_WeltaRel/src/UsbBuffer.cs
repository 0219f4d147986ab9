/*
 * Wraps one byte array in a read-only property that is set once at construction.
 */
namespace WeltaRel
{
    internal class UsbBuffer
    {
        public UsbBuffer(byte[] data)
        {
            Data = data;
        }

        public byte[] Data { get; }
    }
}
