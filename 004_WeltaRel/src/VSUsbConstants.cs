/*
 * Vendor and product IDs that every UsbDeviceFinder here uses to locate the device.
 */
namespace WeltaRel
{
    internal static class VSUsbConstants
    {
        public const int VC_USB_VID = 0x441;
        public const int VC_USB_PID = 0x51C9;
    }
}
