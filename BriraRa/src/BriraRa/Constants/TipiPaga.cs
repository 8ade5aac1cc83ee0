namespace BriraRa.Constants
{
    /// <summary>
    /// Type of a payment term (TbPaga.Tipo), coded as the payment types of dues.
    /// </summary>
    public enum TipiPaga : byte
    {
        Contanti = TipoScaden.Contanti
    }
}
