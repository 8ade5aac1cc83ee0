/*
 * Accumulates one running aggregate (sum, count, maximum or minimum) over calls to Evaluate, each
 * of which folds in one record. Load sets the name, the operation and the formula; the operation
 * is parsed case-insensitively and defaults to Sum. Reset clears both the value and the record
 * counter, and must come before a new run.
 */
using System;
using System.Xml.Linq;

namespace LorleTec.Reports
{
    /// <summary>
    /// A running aggregate over the printed records:
    /// &lt;running-total name="X" operation="Sum|Count|Max|Min" formula="DocRig.Importo"/&gt;.
    /// Report evaluates it once for each detail record; a TotalField prints it by name.
    /// </summary>
    public class Total : IPersistable
    {
        private string formula = "";
        /// <summary>
        /// Records folded in since the last Reset; zero tells Max and Min to take the next value as
        /// it is.
        /// </summary>
        private int count;

        public Total(Report report)
        {
        }

        public string Name { get; private set; }

        public TotalOperations Operation { get; private set; }

        public double Value { get; private set; }

        public void Load(XElement node)
        {
            Name = Shared.AttributeValue(node, "name");
            Operation = (TotalOperations)Enum.Parse(typeof(TotalOperations), Shared.AttributeValue(node, "operation", TotalOperations.Sum.ToString()), true);
            // Count never reads a formula, so none is required for it.
            formula = Operation == TotalOperations.Count ? "" : Shared.AttributeValue(node, "formula");
        }

        public void Reset()
        {
            Value = 0;
            count = 0;
        }

        public void Evaluate(IStorage storage)
        {
            // A null formula result counts as 0: summing 5, null and 3 gives 8.
            double v = Operation == TotalOperations.Count ? 0 : Convert.ToDouble(Shared.EvaluateFormula(formula) ?? 0);
            switch (Operation)
            {
                case TotalOperations.Sum:
                    Value += v;
                    break;
                case TotalOperations.Count:
                    // Counts records rather than adding values, so three evaluations give 3.
                    Value = count + 1;
                    break;
                case TotalOperations.Max:
                    // Taking the first value directly matters: Max over -4 and -2 gives -2, not
                    // the 0 left by Reset.
                    Value = count == 0 ? v : Math.Max(Value, v);
                    break;
                case TotalOperations.Min:
                    Value = count == 0 ? v : Math.Min(Value, v);
                    break;
            }
            count++;
        }
    }
}
