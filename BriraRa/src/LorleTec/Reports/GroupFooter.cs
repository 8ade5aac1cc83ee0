namespace LorleTec.Reports
{
    class GroupFooter : Section
    {
        /// <summary>
        /// Printed after the last record of its group, with that record current.
        /// </summary>
        public GroupFooter(Report report, Group group)
            : base(report)
        {
        }
    }
}
