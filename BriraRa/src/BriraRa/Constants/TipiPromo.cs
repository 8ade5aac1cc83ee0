/*
 * Names the promotion types as byte codes, numbered from 0 in the order they are declared.
 */
namespace BriraRa.Constants
{
    /// <summary>
    /// Type of a promotion (PromoTes.Tipo).
    /// </summary>
    public enum TipiPromo : byte
    {
        Sconto,
        Listino,
        Kit,
        Sco3x2,
        Sco4x3,
        Note,
        Tecnica,
        Articoli,
        PrezzoNetto,
        ExtraSconto,
        /// <summary>
        /// These are second names for existing values: PREZZO equals PrezzoNetto (8) and ESPANSIONE
        /// equals ExtraSconto (9).
        /// </summary>
        PREZZO = PrezzoNetto,
        ESPANSIONE = ExtraSconto
    }
}
