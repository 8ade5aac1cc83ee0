/*
 * Page header band, drawn on each page below the top margin after any report header.
 */
namespace LorleTec.Reports 
{
    class PageHeader: Section
    {
        public PageHeader ( Report  report):base (report)
            
        {

        }
    }
}
