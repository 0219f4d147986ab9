using WeltaRel;
using Modbus.Device;
using System;

namespace VelneZo.Abstraction
{
    /// <summary>
    /// Класс, реализующий функцию соединения с прибором с протоколом modbus через порт USB.
    /// </summary>
    class ModbusImplement : interfaces.IModbusConnector
    {
        /// <summary>
        /// Осуществляет соединение с прибором, создавая объект ModbusSerialMaster через USB.
        /// </summary>
        public ModbusMaster Connect()
        {
            try
            {
                // Opening the USB adapter can throw UsbOpenException; the read timeout is set
                // here, before the RTU master is built around the adapter.
                return ModbusSerialMaster.CreateRtu(new USBAdapter()
                {
                    ReadTimeout = 100,
                });
            }
            catch (UsbOpenException)
            {
                // Callers get a plain Exception with the localized message, so they need no
                // reference to the USB library's exception type.
                throw new Exception(Properties.Resources.W_UsbPortNotOpen);
            }
        }
    }
}
