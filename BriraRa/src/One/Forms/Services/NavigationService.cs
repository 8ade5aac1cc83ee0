/*
 * Static location helpers. They turn a latitude and longitude into a space-separated string and
 * parse it back, open the device map at such a string, read the GPS position after requesting
 * permission, and geocode an address. Strings produced by GetPosition are what GetLocation and
 * DisplayMapLocation parse. Failures of the caught kinds come back as a null Location or an error
 * message instead of an exception.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;

using Map = Xamarin.Essentials.Map;

namespace One.Forms.Services
{
    public static class NavigationService
    {
        /// <summary>
        /// The separator must not appear inside the text of a number; otherwise Split yields more
        /// than two parts and GetLocation returns null.
        /// </summary>
        private const string locationJoinChar = " ";

        /// <summary>
        /// Carries either a location or an error text. ErrorMsg stays an empty string when no error
        /// case was hit. The setters are protected internal, so only this assembly or derived
        /// classes can fill them.
        /// </summary>
        public class NavigationServiceResult
        {
            public Location Location { get; protected internal set; }
            public string ErrorMsg { get; protected internal set; }
        }

        public static string GetPosition(double? lat, double? lon) {
            string position = "";
            // A lifted comparison involving null is false, so only strictly positive values
            // produce a string. For example, (45.1, 9.2) gives "45.1 9.2", while null, 0 or a
            // negative coordinate gives "".
            if (lat > 0 && lon > 0) {
                // Both the interpolation here and double.TryParse in GetLocation use the current
                // culture, so a string round-trips as long as the culture has not changed.
                position = $"{lat}{locationJoinChar}{lon}";
            }
            return position;
        }

        public static Location GetLocation(string position) {
            Location location = null;
            if (!string.IsNullOrEmpty(position)) {
                var values = position.Split(locationJoinChar, StringSplitOptions.None);
                // Exactly two parsable parts are required. "45.1 9.2" becomes Location(45.1, 9.2);
                // a double space gives three parts and null.
                if (values.Length == 2 &&
                    double.TryParse(values[0], out double lat) &&
                    double.TryParse(values[1], out double lon)) {
                    location = new Location(lat, lon);
                }
            }
            return location;
        }

        /// <summary>
        /// An empty or unparsable position does nothing, and any exception thrown while opening the
        /// map is swallowed.
        /// </summary>
        public static async Task DisplayMapLocation(string position, string description) {
            Location location = GetLocation(position);
            if (location != null) {
                var options = new MapLaunchOptions()
                {
                    Name = description
                };
                try {
                    await Map.OpenAsync(location, options);
                }
                catch {
                }
            }
        }

        public static async Task<NavigationServiceResult> GetGpsLocation() {

            Location location = null;
            string errMsg = "";

            // Permission is requested on every call, so the platform decides whether a prompt is
            // shown.
            PermissionStatus status = await Permissions.RequestAsync<Permissions.LocationWhenInUse>();
            // The message text is mostly the same across cases, and the code GPS001 to GPS006
            // tells apart which check failed.
            switch (status) {
                case PermissionStatus.Denied:
                    errMsg = "Le impostazioni di posizione sono disattivate per BriraRa. Modifica questa configurazione nelle impostazioni del dispositivo. - Codice errore GPS001";
                    break;
                case PermissionStatus.Disabled:
                case PermissionStatus.Restricted:
                case PermissionStatus.Unknown:
                    errMsg = "Le impostazioni di posizione sono disattivate per BriraRa. Modifica questa configurazione nelle impostazioni del dispositivo. - Codice errore GPS002";
                    break;
                case PermissionStatus.Granted:
                    try {
                        // This asks for best accuracy with a 10-second timeout. A null result is
                        // reported as GPS003.
                        location = await Geolocation.GetLocationAsync(new GeolocationRequest(GeolocationAccuracy.Best, TimeSpan.FromSeconds(10)));
                        if (location == null) {
                            errMsg = "Errore durante la lettura della posizione GPS. - Codice errore GPS003";
                        }
                    }
                    catch (FeatureNotSupportedException) {
                        errMsg = "Le impostazioni di posizione sono disattivate per BriraRa. Modifica questa configurazione nelle impostazioni del dispositivo. - Codice errore GPS004";
                    }
                    catch (FeatureNotEnabledException) {
                        errMsg = "Le impostazioni di posizione sono disattivate per BriraRa. Modifica questa configurazione nelle impostazioni del dispositivo. - Codice errore GPS005";
                    }
                    catch (PermissionException) {
                        errMsg = "Le impostazioni di posizione sono disattivate per BriraRa. Modifica questa configurazione nelle impostazioni del dispositivo. - Codice errore GPS006";
                    }
                    break;
            }
            return new NavigationServiceResult() {
                Location = location,
                ErrorMsg = errMsg
            };
        }

        /// <summary>
        /// Returns the first geocoded match, or null when there are no matches or one of the three
        /// listed exceptions occurs. Any other exception propagates to the caller.
        /// </summary>
        public static async Task<Location> GetLatLon(string address) {
            Location result = null;
            try {
                var locations = await Geocoding.GetLocationsAsync(address);

                result = locations?.FirstOrDefault();
            }
            catch (FeatureNotSupportedException) {
                // Handle not supported on device exception
            }
            catch (FeatureNotEnabledException) {
                // Handle not enabled on device exception
            }
            catch (PermissionException) {
                // Handle permission exception
            }
            return result;
        }
    }
}
