// Stands in for the instrument's REST API (/api/device, /api/v1/status|clear|start|stop|results) on a loopback HTTP port.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Threading;

namespace VelneZoDevice
{
    internal sealed class RestServer : IDisposable
    {
        private readonly Instrument _device;
        private readonly HttpListener _listener = new HttpListener();

        public RestServer(Instrument device, int port)
        {
            _device = device;
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            Port = port;
            _listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public int Port { get; }

        public void Dispose() => _listener.Close();

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception ex) when (ex is HttpListenerException || ex is ObjectDisposedException || ex is InvalidOperationException)
                {
                    return;
                }
                var response = context.Response;
                try
                {
                    var body = Handle(context.Request.HttpMethod, context.Request.Url.AbsolutePath, new StreamReader(context.Request.InputStream).ReadToEnd());
                    if (body == null)
                        response.StatusCode = 404;
                    else
                    {
                        var bytes = Encoding.UTF8.GetBytes(JsonSerializer.Serialize(body));
                        response.ContentType = "application/json";
                        response.OutputStream.Write(bytes, 0, bytes.Length);
                    }
                }
                catch (DeviceException ex)
                {
                    response.StatusCode = ex.Code == 6 ? 409 : 400;
                }
                catch (Exception ex) when (ex is JsonException || ex is KeyNotFoundException || ex is InvalidOperationException || ex is FormatException)
                {
                    response.StatusCode = 400;
                }
                response.Close();
            }
        }

        private object Handle(string method, string path, string body)
        {
            switch (method + " " + path.TrimEnd('/'))
            {
                case "GET /api/device": return new { DEVICE = new { DEVICETYPE = Instrument.DeviceType, VER = Instrument.Version } };
                case "GET /api/v1/status": return _device.Status();
                case "GET /api/v1/results": return _device.Results();
                case "PUT /api/v1/clear": _device.WriteRegister(1607, 1); return new { };
                case "PUT /api/v1/stop": _device.WriteRegister(1602, 1); return new { };
                case "PUT /api/v1/start":
                    var m = JsonDocument.Parse(body).RootElement.GetProperty("Measure");
                    _device.StartWith(m.GetProperty("StartFr").GetDouble(), m.GetProperty("StopFr").GetDouble(), m.GetProperty("PD").GetUInt16(), m.GetProperty("Volt").GetDouble(), m.GetProperty("Options").GetUInt16());
                    return new { };
                default: return null;
            }
        }
    }
}
