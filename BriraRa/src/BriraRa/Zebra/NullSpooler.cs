/*
 * Stands in for a printer spooler by discarding all data. Opening and sending do nothing, but both
 * throw ObjectDisposedException once the inherited disposed flag is set.
 */
namespace BriraRa.Zebra
{
  public class NullSpooler : Spooler
  {
    string id;
    public NullSpooler(string id)
    {
      this.id = id;
    }
    #region implementation of abstract methods
    public override void OpenConnection()
    {
      if (disposed)
      {
        throw new System.ObjectDisposedException("NullSpooler");
      }
    }
    public override void SendData(byte[] buffer)
    {
      if (disposed)
      {
        throw new System.ObjectDisposedException("NullSpooler");
      }
    }
    #endregion
    #region Private Portion
    protected override void Dispose(bool disposing)
    {
      base.Dispose(disposing);
    }
    #endregion
  }
}
