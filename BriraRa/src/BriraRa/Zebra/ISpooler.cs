namespace BriraRa.Zebra
{
    /// <summary>
    /// A connection to a printer that takes raw printer commands.
    /// </summary>
    public interface ISpooler
    {
    }
}
