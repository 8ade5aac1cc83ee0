/*
 * Shows Text followed by the formatted page number. GetValue builds the finished string, so
 * FormatValue only casts it back.
 */
namespace LorleTec.Reports
{
    class PageNumberField : TextField
    {
        public PageNumberField(Section parentsection) : base(parentsection) { }

        protected override object GetValue(IStorage storage, bool convertNullToDefault)
        {
            return Text + base.FormatValue(storage.PageNumber);
        }

        protected override string FormatValue(object value)
        {
            return (string)value;
        }
    }
}
