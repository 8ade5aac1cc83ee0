namespace BriraRa.Forms.Commands
{
    /// <summary>
    /// Filled by ExportReportCommand with the PDF it wrote.
    /// </summary>
    internal class ExportReportArgs
    {
        public string ExportedFilename { get; set; }
    }
}
