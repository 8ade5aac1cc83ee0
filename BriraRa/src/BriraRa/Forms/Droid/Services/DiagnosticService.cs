/*
 * Formats managed memory use and the screen's pixel size, scale and orientation as short Italian
 * text lines.
 */
using System;
using One.Core.Services;
using Xamarin.Forms;

namespace BriraRa.Forms.Droid.Services
{
    /// <summary>
    /// The memory and display lines of the diagnostic page and e-mail.
    /// </summary>
    public class DiagnosticService : IDiagnosticService
    {
        public string MemoryLimits
        {
            get
            {
                var info = GC.GetGCMemoryInfo();
                // 1048576 bytes make one MB and integer division drops the rest: 52,428,800 bytes
                // give 50 MB.
                return $"in uso {GC.GetTotalMemory(false) / 1048576} MB, disponibile {info.TotalAvailableMemoryBytes / 1048576} MB";
            }
        }

        public string DisplayInfo
        {
            get
            {
                var info = Device.Info;
                // Without device info the line is empty.
                if (info == null)
                    return "";
                return $"{info.PixelScreenSize.Width:0}x{info.PixelScreenSize.Height:0} px, scala {info.ScalingFactor:0.##}, {info.CurrentOrientation}";
            }
        }
    }
}
