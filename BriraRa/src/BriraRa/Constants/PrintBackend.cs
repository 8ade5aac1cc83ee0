namespace BriraRa.Constants
{
    /// <summary>
    /// Where reports are printed: the device's print system (PDF), or a Zebra printer paired over
    /// Bluetooth (page images sent as CPCL). Stored in the options as its number.
    /// </summary>
    public enum PrintBackend
    {
        OS = 0,
        ZebraBluetooth = 1
    }
}
