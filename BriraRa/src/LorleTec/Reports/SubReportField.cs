/*
 * Loads a subreport field's properties from XML and prints a named subreport definition over a
 * storage obtained for this field. LoadField reads the definition name, which is required, and an
 * optional vertical offset. RenderField looks up the definition and renders it starting that
 * offset below the section's top, with the sub-storage pushed on the shared stack. It then grows
 * the section's printed height to cover everything the subreport printed.
 */
using System;
using System.Xml.Linq;
using LorleTec.Reports.Exceptions;

namespace LorleTec.Reports
{
    /// <summary>
    /// Prints the rows of the DataTable held in the field named by the name attribute with the
    /// detail of a subreport definition: &lt;subreport value="definition name"/&gt;, starting
    /// &lt;location y="..."/&gt; below the section's top. The section grows to hold the rows.
    /// </summary>
    class SubReportField : Field
    {
        private string subReportName;
        private int y;

        public SubReportField(Section parentsection) : base(parentsection) { }

        protected override void LoadField(XElement node)
        {
            try
            {
                foreach (var xe in node.Elements())
                {
                    switch (xe.Name.LocalName)
                    {
                        case "subreport":
                            subReportName = Shared.AttributeValue(xe, "value");
                            break;
                        case "location":
                            y = int.Parse(Shared.AttributeValue(xe, "y"));
                            break;
                        default:
                            // Any child element other than subreport or location fails the load,
                            // so a misspelt property is not silently ignored.
                            throw new InvalidPropertyException(xe.Name.LocalName.ToLower());
                    }
                }
                // Location may be omitted, and then y stays 0; the definition name may not.
                if (subReportName == null)
                    throw new InvalidPropertyException("subreport");
            }
            catch (Exception ex)
            {
                // Every load failure is wrapped together with this field, including int.Parse
                // errors on the y attribute.
                throw new FieldLoadException("errore nel caricamento delle proprietà del campo", this, ex);
            }
        }

        protected override void RenderField(IRender engine, IStorage storage)
        {
            Report subReport = parentSection.Report.GetSubReportDefinition(subReportName);
            if (subReport is null)
                throw new Exception(string.Format("Sottoreport {0} non definito", subReportName));

            // A null storage means there are no rows to print, so the section's height is left
            // untouched.
            IStorage subStorage = storage.GetSubReportStorage(name);
            if (subStorage is null)
                return;

            // The push and the pop in finally stay paired, so the shared stack is restored even
            // when rendering throws.
            Shared.PushStorage(subStorage);
            try
            {
                // Start Y is absolute: a section at 50 with y 10 starts the subreport at 60.
                subReport.RenderInitialize(subStorage, parentSection.Location.Y + y);
                subReport.Render(engine, subStorage);
            }
            finally
            {
                Shared.PopStorage();
            }

            // A subreport ending at 140 in a section at 50 gives 90; the section only grows, never
            // shrinks.
            int height = subReport.PrintedY - parentSection.Location.Y;
            if (height > parentSection.PrintedHeight)
                parentSection.PrintedHeight = height;
        }
    }
}
