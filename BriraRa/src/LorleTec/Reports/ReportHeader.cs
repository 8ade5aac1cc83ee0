/*
 * Report header band, drawn at the top of the first page only.
 */
namespace LorleTec.Reports
{
   class ReportHeader : Section
    {
        public ReportHeader ( Report  report):base (report)
            
        {

        }
    }
}
