/*
 * Section kinds numbered in declared order: Undefined is zero, Report_Header is one, through
 * Page_Footer at seven.
 */
namespace LorleTec.Reports
{
    public enum SectionType
    {
        Undefined = 0,
        Report_Header,
        Page_Header,
        Group_Header,
        Detail,
        Group_Footer,
        Report_Footer,
        Page_Footer
    }
}
