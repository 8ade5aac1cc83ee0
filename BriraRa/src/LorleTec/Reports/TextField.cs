/*
 * A field that shows fixed text from a "text" element and starts with Near alignment.
 */
using System;
using System.Xml.Linq;

namespace LorleTec.Reports
{
    class TextField : ValueField
    {
        private string text;

        public TextField(Section parentsection) : base(parentsection)
        {
            Alignment = StringAlignment.Near;
        }

        #region "Properties"

        public string Text
        {
            get
            {
                return text;
            }

            internal set
            {
                text = value;
            }
        }

        #endregion

        #region "private methods"
        /// <summary>
        /// Matches "text" ignoring case and reports it as handled; any other element goes to the
        /// base loader, whose answer is returned.
        /// </summary>
        protected override bool LoadProperty(XElement property)
        {
            bool ret = true;
            if (property.Name.LocalName.ToLower() == "text")
            {
                text = Shared.AttributeValue(property, "value");
            }
            else
            {
                ret = base.LoadProperty(property);
            }

            return ret;
        }

        /// <summary>
        /// The stored text is returned as is, so it is null when no text element was loaded.
        /// </summary>
        protected override object GetValue(IStorage storage, bool convertNullToDefault)
        {
            return text;
        }
        #endregion

    }
}
