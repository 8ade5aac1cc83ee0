namespace LorleTec.Reports
{
    class GroupHeader : Section
    {
        protected Group group;

        /// <summary>
        /// Printed when its group's key changes, before the details of the new group.
        /// </summary>
        public GroupHeader(Report report, Group group)
            : base(report)
        {
            this.group = group;
        }
    }
}
