/*
 * Exposes the single item a view model wraps, read-only.
 */
namespace LorleTec.Foundations.Data
{
    public interface IItemViewModel<TItem>
    {
        TItem Item { get; }
    }
}
