/*
 * Shows the field's Text followed by a date and time taken once, when the field object is created,
 * so every page and copy shows the same moment.
 */
using System;

namespace LorleTec.Reports
{
    class PrintingDateTimeField : TextField
    {
        private DateTime printDate = DateTime.Now;

        public PrintingDateTimeField(Section parentsection) : base(parentsection){}

        protected override object GetValue(IStorage storage, bool convertNullToDefault)
        {
          
            return Text;
        }

        /// <summary>
        /// GetValue passes the Text through, and the date is formatted and appended here.
        /// </summary>
        protected override string FormatValue(object value)
        {
            return (string)value + base.FormatValue(printDate);
        }
    }
}
