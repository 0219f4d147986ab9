/*
 * Queries the connected device over Modbus RTU through a USB adapter. Each query opens a new
 * master, sends one ASCII command, decodes the ASCII reply and disposes the master. ReadDeviceType
 * uses this to extract the type name from the reply.
 */
using System;
using System.Linq;
using System.Text;
using Modbus.Device;
using WeltaRel;
using Modbus.Data;

namespace VelneZo
{
    public static class DeviceConnection
    {
        /// <summary>
        /// Открытие соединения
        /// </summary>
        private static ModbusMaster Connect()
        {
            // A failed USB open is rethrown as a plain Exception carrying only the localized
            // message.
            try
            {
                USBAdapter usb = new USBAdapter();
                usb.ReadTimeout = 100;
                return ModbusSerialMaster.CreateRtu(usb);
            }
            catch (UsbOpenException)
            {
                throw new Exception(Properties.Resources.W_UsbPortNotOpen);
            }
        }
        /// <summary>
        /// Метод, опрашивающий устройство по ModBus
        /// </summary>
        /// <param name="query">Запрос</param>
        private static String F71WithAnswer(string query)
        {
            using (var master = Connect())
            {
                // Sends the query to unit address 1. The result is an empty string when either the
                // reply or its data array is null.
                var res = master.UserStrFunctionCode(1, System.Text.Encoding.ASCII.GetBytes(query));
                if (res != null && res.CustomDataArray != null)
                {
                    return System.Text.Encoding.ASCII.GetString(res.CustomDataArray.ToArray());
                }
                return string.Empty;
            }
        }

        public static string ReadDeviceType()
        {
            var b = F71WithAnswer("DEVICETYPE ?;");
            if (b == string.Empty)
                return b;
            // A reply such as "DEVICETYPE X;" splits on spaces into two words, and the second is
            // returned without its trailing semicolons, giving "X". Any other reply gives an empty
            // string.
            if (b.Contains("DEVICETYPE"))
            {
                var a = b.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (a.Length >= 2)
                    return a[1].TrimEnd(new char[] { ';' });
                else
                    return string.Empty;
            }
            else
                return string.Empty;
        }
    }
}
