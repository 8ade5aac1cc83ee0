/*
 * Collects diagnostic values for a settings-style page. These are the app assembly version, the
 * device and OS details from Xamarin.Essentials, memory and display details from an optional
 * IDiagnosticService found through DependencyService, and the device id, data path and profile
 * from OneApp.Current. Every value is computed once in the constructor. CustomInfo starts empty
 * and holds extra rows, each with an optional command and section title.
 */
using System;
using System.Collections.Generic;
using LorleTec.Foundations;
using Xamarin.Essentials;
using One.Core.Services;
using Xamarin.Forms;
using System.Windows.Input;
using One.ViewModels;

namespace One.Forms.ViewModels
{
    public class DiagnosticPageViewModel : ViewModel
    {
        public string VersionString { get; protected set; }
        public string OSVersionString { get; protected set; }
        public string DeviceInfo { get; protected set; }
        public string MemoryInfo { get; protected set; }
        public string DisplayInfo { get; protected set; }
        public string CurrentProfileInfo { get; protected set; }
        public string DataPath { get; protected set; }
        public string PartId { get; protected set; }
        public int LocalSchemaVer { get; protected set; }

        public IList<CustomInfoItem> CustomInfo { get; protected set; } = new List<CustomInfoItem>();

        public DiagnosticPageViewModel() {

            System.Reflection.Assembly assembly = System.Reflection.Assembly.GetExecutingAssembly();
            VersionString = assembly.GetName().Version.ToString();
            OSVersionString = $"{Xamarin.Essentials.DeviceInfo.Name}: {Xamarin.Essentials.DeviceInfo.Platform} {Xamarin.Essentials.DeviceInfo.VersionString}";
            DeviceInfo = $"{Xamarin.Essentials.DeviceInfo.Idiom}, {Xamarin.Essentials.DeviceInfo.Manufacturer} {Xamarin.Essentials.DeviceInfo.Model} ({Xamarin.Essentials.DeviceInfo.DeviceType})";

            var systemService = DependencyService.Get<IDiagnosticService>();
            // The "NOSVC" text is shown when no IDiagnosticService is registered or when the
            // service returns null for that value.
            MemoryInfo = systemService?.MemoryLimits ?? "informazioni non disponibili (NOSVC)";
            DisplayInfo = systemService?.DisplayInfo ?? "informazioni non disponibili (NOSVC)";
            // OneApp.Current with its Config and CurrentProfile must be set before this view model
            // is built. The next line dereferences CurrentProfile without a null check.
            PartId = OneApp.Current.Config.DeviceId.ToString().ToUpper();
            DataPath = OneApp.Current.CurrentProfile.OnePath;
            // A null profile Description is shown as "n/a".
            CurrentProfileInfo = $"{OneApp.Current.CurrentProfile.Area} - {OneApp.Current.CurrentProfile?.Description ?? "n/a"}";
        }
    }

    /// <summary>
    /// One extra diagnostic row. Command is optional, and CommandIcon defaults to "Forward.png".
    /// </summary>
    public class CustomInfoItem {
        public string Label { get; set; }
        public string Text { get; set; }
        public ICommand Command { get; set; }
        public string CommandIcon { get; set; } = "Forward.png";
        public string SectionTitle { get; set; }

        /// <summary>
        /// Builds a row with no section title by passing null to the full constructor.
        /// </summary>
        public CustomInfoItem(string label, string text, ICommand command = null) : this(null, label, text, command) {
        }

        public CustomInfoItem(string sectionTitle, string label, string text, ICommand command = null) {
            SectionTitle = sectionTitle;
            Label = label;
            Text = text;
            Command = command;
        }
    }
}
