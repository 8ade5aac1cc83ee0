using Xamarin.Forms;

namespace BriraRa.Forms.ViewCells
{
    /// <summary>
    /// Row of the search lists: the item's text and its detail, each in its own colour.
    /// </summary>
    public class SearchEntityViewCell : TextCell
    {
    }
}
