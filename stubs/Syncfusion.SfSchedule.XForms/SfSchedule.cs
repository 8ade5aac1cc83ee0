// Stand-in for Syncfusion's SfSchedule: nothing of it is used; two of the app's files name its namespace.

namespace Syncfusion.SfSchedule.XForms
{
    /// <summary>Present so that the files' using directives resolve.</summary>
    public class SfSchedule
    {
    }
}
