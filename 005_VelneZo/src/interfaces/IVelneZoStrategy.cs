/*
 * Abstractions the communication strategies depend on: a REST client, a Modbus connector, size
 * views of a measure's header and records, and the device communication contract with its protocol
 * tag.
 */
using Modbus.Device;

namespace VelneZo.interfaces
{
    public interface IRestApiClient
    {
        string GetData(string path);
        string PutData(string path, object data);
    }

    public interface IModbusConnector
    {
        /// <summary>
        /// StrategyModbus disposes every master obtained here after a single operation.
        /// </summary>
        ModbusMaster Connect();
    }

    /// <summary>
    /// Lenght is the size requested for the header. GetCountPoint times IVelnezoValue.Lenght is the
    /// size requested for the table.
    /// </summary>
    public interface IVelnezoHeader
    {
        uint GetDT();
        uint GetCountPoint();
        int Lenght();
    }

    public interface IVelnezoValue
    {
        int Lenght();
    }

    public interface IVelnezoCommunication
    {
        ProtocolType Protocol { get; }
        ushort[] GetBattaryInfo();
        ushort[] GetMeasureError();
        void MeasureStop();
        /// <summary>
        /// In the Modbus implementation, isStarted true makes a device already in the STARTED stage
        /// throw.
        /// </summary>
        bool IsMeasureFinished(bool isStarted = false);
        void ClearLastData();
        void StartMeasureWithSettings(double startFr, double stopFr, ushort pd, double volt, ushort options);
        object ReadMeasure();
        string ReadState();
    }

    public enum ProtocolType
    {
        None = 0,
        Modbus = 1,
        Http = 2
    }
}
