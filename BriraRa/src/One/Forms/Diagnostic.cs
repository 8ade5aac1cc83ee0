/*
 * Builds a support email body from device and app details and sends it to the app's diagnostic
 * address. Both members are replaceable delegates, so reassigning GetEmailBody changes what
 * SendMessageToSupport sends, and send errors are passed to the app's error messages instead of
 * being thrown.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace One.Forms
{
    /// <summary>
    /// Servizi di diagnostica per la gestione di errori, avvisi e tracce dell’esecuzione dell’applicazione.
    /// </summary>
    public class Diagnostic
    {
        /// <summary>
        /// Invia un messaggio all'assistenza
        /// </summary>
        public static Func<Xamarin.Forms.INavigation, string, string, Task> SendMessageToSupport = async (navigation, message, subject) =>
        {
            try
            {
                // The body starts empty, so the diagnostic details come first and the caller's
                // message is appended after them with no separator.
                var body = GetEmailBody(subject, "");
                if (!String.IsNullOrEmpty(message))
                {
                    body = body + message;
                }
                await Net.Email.SendMessage(OneApp.Current.Info.DiagnosticEmailAddress, null, null, $"{OneApp.Current.Info.Name}: {subject}", body);
            }
            catch (Exception ex)
            {
                // Exceptions raised inside the try are handled here, so callers awaiting this task
                // do not see them.
                OneApp.Current.Messages.Error(ex);
            }
            return;
        };

        /// <summary>
        /// By default this forwards to GetDefaultEmailBody; assign another function to customise
        /// the body.
        /// </summary>
        public static Func<string, string, string> GetEmailBody = (subject, originalBody) => Diagnostic.GetDefaultEmailBody(subject, originalBody);

        public static string GetDefaultEmailBody(string subject, string originalBody)
        {
            // This reports the version of the assembly that contains this code.
            var assembly = System.Reflection.Assembly.GetExecutingAssembly();
            originalBody += $"\r\nVersione Applicazione: {assembly.GetName().Version}";
            originalBody += $"\r\n\r\nVersione dispositivo {DeviceInfo.Name}: {DeviceInfo.Platform} {DeviceInfo.VersionString}";
            originalBody += $"\r\nModello: {DeviceInfo.Idiom}, {DeviceInfo.Manufacturer} {DeviceInfo.Model} ({DeviceInfo.DeviceType})";
            // If no diagnostic service is registered, the null-conditional reads leave the memory
            // and display lines empty.
            var diagnosticService = DependencyService.Get<One.Core.Services.IDiagnosticService>();
            originalBody += $"\r\nLimiti memoria: {diagnosticService?.MemoryLimits}";
            originalBody += $"\r\nDisplay: {diagnosticService?.DisplayInfo}";
            originalBody += $"\r\nData/ora segnalazione: {DateTime.Now}";
            originalBody += $"\r\nId Dispositivo: {OneApp.Current.Config.DeviceId.ToString("N").ToUpper()}";
            return originalBody;
        }
    }
}
