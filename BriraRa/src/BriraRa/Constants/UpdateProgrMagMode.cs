namespace BriraRa.Constants
{
    /// <summary>
    /// Whether a document row adds to the stock totals or takes its old quantities back out.
    /// </summary>
    public enum UpdateProgrMagMode
    {
        InsertOrUpdate,
        Delete
    }

    /// <summary>
    /// The same for the stock totals of a lot.
    /// </summary>
    public enum UpdateProgrLottiMode
    {
        InsertOrUpdate,
        Delete
    }
}
