/*
 * Pairs a fixed printer id with a settable description; ToString yields "Description (Id)".
 */
namespace BriraRa.Zebra
{
  public class PrinterInfo
  {
    public string Id { get; private set; }

    public string Description { get; set; }

    public PrinterInfo(string id)
    {
      this.Id = id;
    }

    public override string ToString()
    {
      return string.Format("{0} ({1})", this.Description, this.Id);
    }
  }
}
