using VelneZo.Protocols.RestApi;
using System;

namespace VelneZo.Abstraction
{
    /// <summary>
    /// Класс, реализующий функции общения с прибором VelneZo через протокол HTTP, представляет из себя декоратор для выполнения запросов из VelnezoApiCmnd.
    /// </summary>
    class StrategyHTTP : interfaces.IVelnezoCommunication
    {
        private readonly VelnezoApiCmnd _velnezoAPI;
        /// <summary>
        /// This class always reports Http, whichever device type it serves.
        /// </summary>
        private readonly interfaces.ProtocolType _protocolType = interfaces.ProtocolType.Http;
        private readonly JSONParser _JSONParser;
        private readonly VelnezoDevices _deviceType;

        /// <summary>
        /// Конструктор.
        /// </summary>
        /// <param name="velnezoApi">Подключение, для выполнения запросов.</param>
        /// <param name="parser">Парсер для интерпретации ответа.</param>
        public StrategyHTTP(VelnezoApiCmnd velnezoApi, JSONParser parser, VelnezoDevices deviceType)
        {
            // A null connection is rejected at construction, so the request methods below call it
            // without checking.
            if (velnezoApi == null)
            {
                throw new ArgumentNullException();
            }
            _velnezoAPI = velnezoApi;
            _JSONParser = parser;
            _deviceType = deviceType;
        }

        /// <summary>
        /// Протокол подключения.
        /// </summary>
        public interfaces.ProtocolType Protocol { get { return _protocolType; } }

        /// <summary>
        /// Очистить все данные.
        /// </summary>
        public void ClearLastData()
        {
            _velnezoAPI.MeasureClear();
        }

        /// <summary>
        /// Прочесть информацию о батарее.
        /// </summary>
        public ushort[] GetBattaryInfo()
        {
            return _velnezoAPI.ReadBattaryInfo();
        }

        /// <summary>
        /// Получить ошибки измерений.
        /// </summary>
        public ushort[] GetMeasureError()
        {
            return _velnezoAPI.GetMeasureError();
        }

        /// <summary>
        /// Измерение закончено или нет.
        /// </summary>
        public bool IsMeasureFinished(bool isStarted = false)
        {
            ushort state = _velnezoAPI.GetMeasureState();
            // Only states 2 and 4 count as still running. Any other value, including one not known
            // here, reports the sweep as finished.
            return state != (int)VelnezoHardState.INIT && state != (int)VelnezoHardState.STARTED;
        }

        /// <summary>
        /// Экстренно прервать измерения.
        /// </summary>
        public void MeasureStop()
        {
            _velnezoAPI.MeasureStop();
        }

        /// <summary>
        /// Прочесть результат измерений.
        /// </summary>
        public object ReadMeasure()
        {
            Newtonsoft.Json.Linq.JObject recivedData = _velnezoAPI.MeasureResults();
            // The device type goes to the parser with the JSON, so one parser can shape results
            // per device. Callers must cast the returned object.
            return _JSONParser(recivedData, _deviceType);
        }

        /// <summary>
        /// Прочесть текущее состояние измерения.
        /// </summary>
        public string ReadState()
        {
            return _velnezoAPI.GetMeasureInfo();
        }

        /// <summary>
        /// Начать измерения с заданными параметрами.
        /// </summary>
        /// <param name="startFr">Начальная частота для измерения.</param>
        /// <param name="stopFr">Конечная частота для измерения.</param>
        /// <param name="volt">Напряжение лектродов.</param>
        /// <param name="options">Записать опции для колибровки.</param>
        public void StartMeasureWithSettings(double startFr, double stopFr, ushort pd, double volt, ushort options)
        {
            // Settings pass through unchanged; any range checks are left to the API layer or the
            // device.
            _velnezoAPI.MeasureStart(startFr, stopFr, pd, volt, options);
        }
    }
}
