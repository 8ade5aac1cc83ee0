using System;
using System.Collections.Generic;
using System.Xml.Linq;
using LorleTec.Core.Math;
using LorleTec.Reports.Exceptions;

namespace LorleTec.Reports
{
    /// <summary>
    /// Template reading helpers and the formula bridge. Formulas see the storage on top of the
    /// stack that PrintEngine (and each subreport) pushes while it prints: a name in a formula is
    /// a report variable or a storage field ("DocTes.Nr").
    /// </summary>
    static class Shared
    {
        private static Stack<IStorage> storages = new Stack<IStorage>();

        public static void PushStorage(IStorage storage)
        {
            storages.Push(storage);
        }

        public static void PopStorage()
        {
            storages.Pop();
        }

        /// <summary>
        /// Throws InvalidPropertyException when the attribute is missing.
        /// </summary>
        public static string AttributeValue(XElement node, string name)
        {
            XAttribute attribute = node.Attribute(name);
            if (attribute == null)
                throw new InvalidPropertyException(node.Name.LocalName + "." + name);
            return attribute.Value;
        }

        public static string AttributeValue(XElement node, string name, string defaultValue)
        {
            return node.Attribute(name)?.Value ?? defaultValue;
        }

        /// <summary>
        /// A member name of DrawableOmit (any case) gives that member; any other text is a formula.
        /// </summary>
        public static DrawableOmit DeSerializeDrawableOmit(string value)
        {
            foreach (string name in Enum.GetNames(typeof(DrawableOmit)))
            {
                if (string.Compare(name, value, StringComparison.OrdinalIgnoreCase) == 0)
                    return (DrawableOmit)Enum.Parse(typeof(DrawableOmit), name);
            }
            return DrawableOmit.Formula;
        }

        public static bool CalculateObjectVisibility(DrawableOmit omit, string formula, bool isFirstPage, bool isLastPage)
        {
            switch (omit)
            {
                case DrawableOmit.FirstPage:
                    return !isFirstPage;
                case DrawableOmit.LastPage:
                    return !isLastPage;
                case DrawableOmit.OtherPage:
                    return isFirstPage || isLastPage;
                case DrawableOmit.Formula:
                    return !IsTrue(EvaluateFormula(formula));
                default:
                    return true;
            }
        }

        /// <summary>
        /// A formula that is only a name gives the value as the storage holds it (a date stays a
        /// date); otherwise the result is a double or, for text, a string. An empty formula gives
        /// null.
        /// </summary>
        public static object EvaluateFormula(string formula)
        {
            if (string.IsNullOrWhiteSpace(formula))
                return null;

            IStorage storage = storages.Peek();
            Function function = new Function();
            function.Parse(formula);
            function.Infix2Postfix();

            List<Symbol> variables = function.Variables;
            object value = null;
            for (int i = 0; i < variables.Count; i++)
            {
                Symbol symbol = variables[i];
                value = storage.Variabiles.TryGetValue(symbol.m_name, out object variable)
                    ? ((ReportVariabile)variable).Value
                    : storage.RetrieveField(symbol.m_name, true);
                if (variables.Count == 1 && formula.Trim() == symbol.m_name)
                    return value;
                if (value is string || value is DateTime)
                {
                    symbol.isStringValue = true;
                    symbol.m_name = value.ToString();
                }
                else if (value is bool b)
                {
                    symbol.m_value = b ? 1 : 0;
                }
                else
                {
                    symbol.m_value = Convert.ToDouble(value ?? 0);
                }
                variables[i] = symbol;
            }
            function.Variables = variables;
            function.EvaluatePostfix();
            return function.Result.isStringValue ? function.Result.m_name : (object)function.ResultAsDouble;
        }

        private static bool IsTrue(object value)
        {
            if (value is null)
                return false;
            if (value is bool b)
                return b;
            if (value is string s)
                return string.Compare(s, "true", StringComparison.OrdinalIgnoreCase) == 0 || s == "1";
            return Convert.ToDouble(value) != 0;
        }
    }
}
