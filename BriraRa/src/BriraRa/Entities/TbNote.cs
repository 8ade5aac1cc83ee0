using One.Common.Entities;

namespace BriraRa.Entities
{    
    /// <summary>
    /// # **T B N O T E** #
    /// 
    /// Note
    /// </summary>
    public class TbNote : OneEntity
    {
        public TbNote() {}

        /// <summary>
        /// Always returns false whatever arguments are passed.
        /// </summary>
        public static bool ExistNotes(Constants.TipoNota tipoNota, string anaTipo, int anaCod, string cod)
        {
            return false;
        }
    }
}
