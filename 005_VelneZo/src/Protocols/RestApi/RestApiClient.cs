/*
 * Sends JSON GET and PUT requests through one RestSharp client bound to a single HTTP base address
 * and returns the response body as text. Both calls share one failure path: ErrorHandler either
 * shows a message box, does nothing, or throws. In the first two cases the call returns null, so
 * callers must treat null as a failed request.
 */
using Newtonsoft.Json;
using RestSharp;
using System;
using System.Net;
using System.Text;
using System.Windows;

namespace VelneZo.Protocols.RestApi
{
    public class RestApiClient : VelneZo.interfaces.IRestApiClient
    {
        /// <summary>
        /// Every address given to the constructor gets this scheme in front, so callers pass only
        /// host, port and path.
        /// </summary>
        private const string prefix = "http://";
        readonly RestClient _client;

        public RestApiClient(string addr)
        {
            // With Expect100Continue off, a PUT sends its body without first waiting for an
            // interim 100 response. The User-Agent is "VelneZo " followed by the executing
            // assembly's version.
            RestClientOptions options = new RestClientOptions($"{prefix}{addr}")
            {
                Expect100Continue = false,
                UserAgent = string.Format("VelneZo {0}", System.Reflection.Assembly.GetExecutingAssembly().GetName().Version)
            };
            this._client = new RestClient(options: options);
        }

        public string GetData(string path)
        {
            var request = new RestRequest(path, Method.Get);
            request.AddHeader(name: "Accept", value: "application/json");
            // Execute does not throw on HTTP errors, so success is judged by IsSuccessful and
            // everything else goes to ErrorHandler.
            var response = this._client.Execute(request);
            if (response.IsSuccessful)
            {
                return response.Content;
            }
            else
            {
                ErrorHandler(response);
            }
            return null;
        }

        public string PutData(string path, object data)
        {
            var request = new RestRequest(path, Method.Put);
            request.AddHeader(name: "Accept", value: "application/json");
            request.AddHeader(name: "Content-Type", value: "application/json");
            // Every PUT carries Basic authentication: the fixed user:password text is UTF-8
            // encoded, then Base64 encoded.
            var basicCredentials = Convert.ToBase64String(Encoding.UTF8.GetBytes("<USERNAME>" + ":" + "<PASSWORD>"));
            request.AddHeader(name: "Authorization", value: "Basic " + basicCredentials);
            if (data != null)
            {
                // The object is turned into indented JSON text before it is added as the body; a
                // null data sends no body.
                string jsonBody = JsonConvert.SerializeObject(data, Formatting.Indented);
                request.AddJsonBody(jsonBody);
            }
            var response = this._client.Execute(request);
            if (response.IsSuccessful)
            {
                return response.Content;
            }
            else
            {
                ErrorHandler(response);
            }
            return null;
        }

        private void ErrorHandler(RestResponse response)
        {
            // Status 401, 405 and 406 show a dialog and 404 is ignored, so the caller returns null
            // for these four codes. Any other status, including a response with no status code,
            // throws and reaches the caller as an exception.
            switch (response.StatusCode)
            {
                case HttpStatusCode.Unauthorized:
                case HttpStatusCode.MethodNotAllowed:
                case HttpStatusCode.NotAcceptable:
                    MessageBox.Show(string.Format("Error: {0}, Status: {1}", response.ErrorMessage, response.StatusCode), Properties.Resources.Attention, MessageBoxButton.OK);
                    break;
                case HttpStatusCode.NotFound:
                    break;
                default:
                    throw new Exception(string.Format("Error: {0}, Status: {1}", response.ErrorMessage, response.StatusCode));
            }
        }
    }
}
