namespace LorleTec.Core.Data
{
    /// <summary>
    /// The settings of a data source.
    /// </summary>
    public interface IDataSourceProperties
    {
    }
}
