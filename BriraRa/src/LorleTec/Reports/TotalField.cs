namespace LorleTec.Reports
{
    /// <summary>
    /// Prints Text followed by the value of the total whose name is the field's name.
    /// </summary>
    class TotalField : TextField
    {
        public TotalField(Section parentsection) : base(parentsection) { }

        protected override object GetValue(IStorage storage, bool convertNullToDefault)
        {
            return parentSection.Report.GetTotal(name)?.Value;
        }

        protected override string FormatValue(object value)
        {
            return Text + base.FormatValue(value);
        }
    }
}
