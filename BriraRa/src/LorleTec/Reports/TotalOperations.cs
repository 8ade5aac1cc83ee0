/*
 * Aggregate operations, each pinned to an explicit integer from zero for Sum to three for Min.
 */
namespace LorleTec.Reports
{
    public enum TotalOperations
    {
        Sum = 0,
        Count = 1,
        Max = 2,
        Min = 3
    }
}
