/*
 * Accordion node carrying Text and Detail, displayed through ToString and sorted by Text.
 */
using System;

namespace BriraRa.Controls
{
    public class AccordionTextItem : AccordionItem, IComparable
    {
        public string Text { get; set; }
        public string Detail { get; set; }

        public override string ToString()
        {
            return Text;
        }

        /// <summary>
        /// Null Text compares as empty and case is ignored. Any object that is not an
        /// AccordionTextItem gets -1.
        /// </summary>
        public int CompareTo(object obj)
        {
            var other = obj as AccordionTextItem;
            if (other == null)
                return -1;
            return string.Compare(Text ?? "", other.Text ?? "", true);
        }
    }
}
