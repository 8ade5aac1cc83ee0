/*
 * Gives a short printable label for each TipoScaden value.
 */
namespace BriraRa.Constants
{
    /// <summary>
    /// Tipo Pagamento di una scadenza, preso da SysTipo.SysType dove Tabella=TipoScaden
    /// </summary>
    public static class TipoScadenExtensions
    {
        public static string ShortDescription(this TipoScaden tipo)
        {
            switch (tipo)
            {
                case TipoScaden.Tratta: return "tratta";
                case TipoScaden.RB: return "R.B.";
                case TipoScaden.RD: return "R.D.";
                case TipoScaden.Contanti: return "cont.";
                case TipoScaden.AccrBanc: return "ass.";
            }
            // Any value without its own case, even one not named in the enum, falls back to the
            // enum's ToString, so no value throws.
            return tipo.ToString();
        }
    }
}
