/*
 * Report footer band, drawn above the page footers once records run out and it fits.
 */
namespace LorleTec.Reports
{
    class ReportFooter : Section
    {
        public ReportFooter(Report report)
            : base(report)

        {

        }
    }
}
