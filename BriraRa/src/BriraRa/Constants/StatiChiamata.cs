namespace BriraRa.Constants
{
    /// <summary>
    /// States of a service call (Chiamate.Stato). While not closed, a call is open until hours
    /// are paid on it, then suspended.
    /// </summary>
    public enum StatiChiamata : byte
    {
        Aperta = 0,
        Sospesa = 1,
        Chiusa = 2
    }
}
