namespace BriraRa.Constants
{
    /// <summary>
    /// Payment type of a due (Scaden.Tipo). Types up to 2 are collected through the bank and can
    /// turn unpaid; from 3 (RD) on they are paid directly and fall overdue.
    /// </summary>
    public enum TipoScaden : byte
    {
        Tratta = 1,
        RB = 2,
        RD = 3,
        Contanti = 4,
        AccrBanc = 5
    }
}
