/*
 * Lists the starting register values a CRC-16 CCITT computation can be seeded with.
 */
namespace netExtensionLib.Crc
{
    public enum InitialCrc16CCITTValue
    {
        Zeros = 0,
        NonZero1 = 0xffff,
        NonZero2 = 0x1D0F
    }
}
