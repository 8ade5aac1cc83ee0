using System;
using System.Collections.Generic;

namespace LorleTec.Reports.Engine
{
    /// <summary>
    /// The result of PrintEngine.Print: the files written for each copy (a PDF, or one PNG for
    /// each page).
    /// </summary>
    public class PrintJob
    {
        private Dictionary<int, List<string>> outputFiles = new Dictionary<int, List<string>>();

        public PrintOptions PrintOptions { get; set; }

        /// <summary>
        /// Raised when the preview of the job has been closed, so its files can be removed.
        /// </summary>
        public event EventHandler PreviewClosed;

        public string[] GetOutputFiles(int copy)
        {
            return outputFiles.TryGetValue(copy, out List<string> files) ? files.ToArray() : new string[0];
        }

        internal void AddOutputFiles(int copy, string[] files)
        {
            if (!outputFiles.ContainsKey(copy))
                outputFiles[copy] = new List<string>();
            outputFiles[copy].AddRange(files);
        }

        public void NotifyPreviewClosed()
        {
            PreviewClosed?.Invoke(this, EventArgs.Empty);
        }
    }
}
