/*
 * Static front for USBAdapter's connection checks that turns any exception into false.
 * ChechConnection may open and dispose a temporary device, while HasConnected only reads the
 * shared flag.
 */
using WeltaRel;
using Modbus.IO;
using Modbus.Data;
using LibUsbDotNet;

namespace WeltaRel.Standard
{
    public static class UsbAdapterManager
    {
        public static bool ChechConnection()
        {
            try
            {
                return USBAdapter.ChechConnection();
            }
            catch
            {
                return false;
            }
        }

        public static bool HasConnected
        {
            get
            {
                try
                {
                    return USBAdapter.HasConnected;
                }
                catch
                {
                    return false;
                }
            }
        }
    }
}
