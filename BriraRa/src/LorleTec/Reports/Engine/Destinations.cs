/*
 * Enumerates two output targets, Preview and Printer; Preview is zero and so is the default value.
 */
namespace LorleTec.Reports.Engine
{

    public enum Destinations
    {
        Preview,
        Printer
    }
}
