/*
 * Reads one named preference from the remote service with an HTTP GET on ServiceUrl +
 * "/Preference/GetValue", passing the server-side key name escaped in the query string. An empty
 * reply raises InvalidDataException, an "ERR" reply raises an Exception carrying the server's
 * message, and otherwise the string Data of the reply is returned.
 */
using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using LorleTec.Core.Net;

namespace One.Forms.Services
{
    public class PreferenceService : RemoteService
    {
        /// <summary>
        /// Only LicenseServerUrl has a server name. Any other key throws NotSupportedException
        /// before a request is made.
        /// </summary>
        private static string GetName(PreferenceKey key) {

            if (key == PreferenceKey.LicenseServerUrl) {
                return "license.server.url";
            }

            throw new NotSupportedException($"{key}");
        }

        public static async Task<string> GetValue(PreferenceKey key) {
            string keyName = Uri.EscapeDataString(GetName(key));
            HttpWebRequest http = (HttpWebRequest)HttpWebRequest.Create(ServiceUrl + $"/Preference/GetValue?key={keyName}");
            using (var response = await http.GetResponseAsync()) {
                using (var sr = new StreamReader(response.GetResponseStream())) {
                    string text = sr.ReadToEnd();
                    if (string.IsNullOrEmpty(text)) {
                        throw new InvalidDataException("nessuna risposta");
                    }
                    else {
                        var result = DeserializeObject<ApiResponse>(text);
                        if (result.Result == "ERR") {
                            throw new Exception(result.ResultError.Message);
                        }
                        // The cast requires the reply to have been bound to ApiResponse<string>
                        // through its type name; any other type throws InvalidCastException.
                        return ((ApiResponse<string>)result).Data;
                    }
                }
            }
        }
    }
}
