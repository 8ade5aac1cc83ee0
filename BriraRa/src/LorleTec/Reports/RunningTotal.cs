namespace LorleTec.Reports
{
    /// <summary>
    /// A total declared inside a group: Report resets it whenever the group changes.
    /// </summary>
    public class RunningTotal : Total
    {
        public RunningTotal(Report report, Group group)
            : base(report)
        {
            Group = group;
        }

        public Group Group { get; private set; }
    }
}
