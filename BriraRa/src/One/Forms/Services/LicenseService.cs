/*
 * Posts a license activation to a remote API as JSON at apiUrl + "/RequestActivation" and turns an
 * error reply into a thrown exception. A successful reply simply lets the task complete with no
 * value. Serialization and deserialization use the shared RemoteService settings: the request body
 * goes out without type names, and the reply is read as an ApiResponse with type names.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using One.Core;
using LorleTec.Core.License;
using LorleTec.Core.Net;

namespace One.Forms.Services
{
    public class LicenseService : RemoteService
    {
        public static Task RequestActivation(string apiUrl, LicenseActivation activation) {
            return RequestActivation(apiUrl, activation, CancellationToken.None);
        }

        /// <summary>
        /// The token is passed only to the write of the request body. Obtaining the request stream
        /// and waiting for the response do not observe it.
        /// </summary>
        public static async Task RequestActivation(string apiUrl, LicenseActivation activation, CancellationToken token) {

            if (activation == null) {
                throw new ArgumentNullException(nameof(activation));
            }

            // SerializeObject turns off type-name output, so the body holds only the camelCase
            // properties of the activation.
            string requestData = SerializeObject(activation);
            byte[] data = System.Text.Encoding.UTF8.GetBytes(requestData);

            // Send request
            HttpWebRequest http = (HttpWebRequest)HttpWebRequest.Create(apiUrl + "/RequestActivation");
            http.Method = "POST";
            http.ContentType = "application/json";
            http.ContentLength = data.Length;
            using (var request = await http.GetRequestStreamAsync()) {
                await request.WriteAsync(data, 0, data.Length, token);
            }

            // Receive response
            using (var response = await http.GetResponseAsync()) {
                using (var sr = new StreamReader(response.GetResponseStream())) {
                    string text = sr.ReadToEnd();
                    if (string.IsNullOrEmpty(text)) {
                        throw new InvalidDataException("nessuna risposta");
                    }
                    else {
                        var result = DeserializeObject<ApiResponse>(text);
                        // On "ERR", the error Detail becomes the inner exception. The cast to
                        // ApiResponse<string> throws InvalidCastException if the reply was bound
                        // to any other response type.
                        if (result.Result == "ERR") {
                            var innerException = new Exception(result.ResultError.Detail);
                            Exception ex = null;
                            var resultErr = (ApiResponse<string>)result;
                            // When the reply names a type derived from Exception, the code tries
                            // to build it through a constructor taking (message, innerException),
                            // using the string Data as the message.
                            if (result.ResultError.Type != null &&
                                typeof(Exception).IsAssignableFrom(result.ResultError.Type)) {
                                Try.Execute(() =>
                                {
                                    ex = (Exception)Activator.CreateInstance(
                                        result.ResultError.Type,
                                        resultErr.Data, innerException);
                                });
                            }
                            // If that attempt left ex null, a plain Exception carrying the same
                            // Data message and inner exception is thrown in its place.
                            if (ex != null) {
                                throw ex;
                            }
                            else {
                                throw new Exception(resultErr.Data, innerException);
                            }
                        }
                    }
                }
            }

        }
    }
}
