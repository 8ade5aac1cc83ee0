/*
 * Customer-destination search options, the same as the customer search options.
 */
namespace BriraRa.Searches
{
    public class SearchAnagDestOptions : SearchAnagOptions
    {
    }
}
