/*
 * Page footer band, which Report.Render places upward from the bottom margin.
 */
namespace LorleTec.Reports
{
    class PageFooter : Section
    {
         public PageFooter(Report report)
            : base(report)

        {

        }
    }
}
