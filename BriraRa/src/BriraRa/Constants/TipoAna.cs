/*
 * Two one-letter string codes, C and M, exposed as static readonly fields.
 */
namespace BriraRa.Constants
{
    public class TipoAna
    { 
        public TipoAna() { }

        public readonly static string Cliente = "C";                // Sincronizza.TipoAna		
        public readonly static string Mobile = "M";					// Sincronizza.TipoAna
    }
}
