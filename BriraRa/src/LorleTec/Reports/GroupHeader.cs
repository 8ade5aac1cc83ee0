namespace LorleTec.Reports
{
    class GroupHeader : Section
    {
        /// <summary>
        /// Printed when its group's key changes, before the details of the new group.
        /// </summary>
        public GroupHeader(Report report, Group group)
            : base(report)
        {
        }
    }
}
