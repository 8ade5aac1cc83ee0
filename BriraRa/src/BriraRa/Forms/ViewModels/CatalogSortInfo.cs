/*
 * Holds a catalog sort field name and direction, with constants for the field names that can be
 * sorted on.
 */
using One.Common.Constants;

namespace BriraRa.Forms.ViewModels
{
    public class CatalogSortInfo
    {
        public const string CodiceFieldName = "Codice";
        public const string DescrizioneFieldName = "Descrizione";
        public const string DisponibilitaFieldName = "Disponibilita";
        public const string UltDocDataFieldName = "UltDocData";

        public string FieldName { get; set; }
        public SortDirection SortDirection { get; set; }
        /// <summary>
        /// Returns only an arrow with three leading spaces: down for Descending, up for any other
        /// direction. The field name is not part of it.
        /// </summary>
        public string Description
        {
            get
            {
                string ret = "";
                if (SortDirection == SortDirection.Descending)
                    ret += "   ▼";
                else
                    ret += "   ▲";

                return ret;
            }
        }

        public CatalogSortInfo(string fieldName, SortDirection sortDirection)
        {
            this.FieldName = fieldName;
            this.SortDirection = sortDirection;
        }
    }
}
