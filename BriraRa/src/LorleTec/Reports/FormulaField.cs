/*
 * A text field whose value is the result of evaluating its formula string, shown after the field's
 * own Text. While loading, the formula comes from a "formula" element and every other element goes
 * to TextField's loader.
 */
using System;
using System.Xml.Linq;

namespace LorleTec.Reports
{
    class FormulaField : TextField
    {
        #region "Proprietà private"
        private string formula = "";
        #endregion

        #region "Costruttori"
        public FormulaField(Section parentsection) : base(parentsection)
        {

        }
        #endregion

        #region "Metodi privati"
        /// <summary>
        /// The storage and the null flag are not consulted; the result depends only on the formula
        /// text.
        /// </summary>
        protected override object GetValue(IStorage storage, bool convertNullToDefault)
        {
            return Shared.EvaluateFormula(formula);
        }

        /// <summary>
        /// A null value gives an empty string, without even the Text prefix. A string is appended
        /// as is, and any other type is first formatted by the base class.
        /// </summary>
        protected override string FormatValue(object value)
        {
            string txt = "";
            if (value is not null)
            {
                if (value.GetType() != typeof(string))
                {
                    txt = Text + base.FormatValue(value);
                }
                else
                {
                    txt = Text + value.ToString();
                }
            }

            return txt;
        }

        /// <summary>
        /// Returns true when the element was handled here, and otherwise the base loader's answer.
        /// </summary>
        protected override bool LoadProperty(XElement property)
        {
            bool ret = true;
            if (property.Name.LocalName.ToLower() == "formula")
            {
                formula = Shared.AttributeValue(property, "value");
            }
            else
            {
                ret = base.LoadProperty(property);
            }

            return ret;
        }
        #endregion
    }
}
