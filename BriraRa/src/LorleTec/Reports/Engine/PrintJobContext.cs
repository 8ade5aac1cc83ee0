namespace LorleTec.Reports.Engine
{
    /// <summary>
    /// What a PrintEngine subclass sees of the job while it prints one copy.
    /// </summary>
    public class PrintJobContext
    {
        public PrintJob PrintJob { get; set; }

        public int CurrentCopy { get; set; }

        public void AddOutputFiles(params string[] files)
        {
            PrintJob.AddOutputFiles(CurrentCopy, files);
        }
    }
}
