/*
 * Describes one statistic together with its views, for listing and sorting. The constructor checks
 * every view's dimensions that have a visible filter. It records whether any of them is linked to
 * the "tbagenti.cod" or "tbraggr.cod" field. ToString builds the display label and CompareTo
 * orders items by that label.
 */
using System;

using BriraRa.Entities;

namespace BriraRa.Forms.ViewModels
{
    public class StatItemViewModel : IComparable
    {
        public Stat Stat { get; private set; }
        public StatVista[] StatViste { get; private set; }
        public bool IsTablular { get; private set; }
        public bool HasFilterTbAgenteCod { get; private set; }
        public bool HasFilterTbRaggrCod { get; private set; }

        public StatItemViewModel(Stat stat, StatVista[] statViste, bool isTabular = false)
        {
            this.Stat = stat;
            this.StatViste = statViste;
            this.IsTablular = isTabular;

            foreach (var statVista in statViste)
            {
                foreach (var defDim in statVista.DefDims)
                {
                    // taget nome campo collegato se è visibile
                    if (defDim.Value.IsFilterVisible)
                    {
                        // Substring test ignoring case, so a Meta of "TbAgenti.Cod" matches. A
                        // null Meta yields false through ?? false. One matching visible dimension
                        // is enough, and the flags are never reset to false.
                        if (defDim.Value.Meta?.Contains("tbagenti.cod", StringComparison.InvariantCultureIgnoreCase) ?? false)
                        {
                            this.HasFilterTbAgenteCod = true;
                        }
                    }

                    // taget nome campo collegato se è visibile
                    if (defDim.Value.IsFilterVisible)
                    {
                        if (defDim.Value.Meta?.Contains("tbraggr.cod", StringComparison.InvariantCultureIgnoreCase) ?? false)
                        {
                            this.HasFilterTbRaggrCod = true;
                        }
                    }
                }
            }
        }

        public int CompareTo(object obj)
        {
            // A null obj, or one of another type, returns -1, placing this item first. Otherwise
            // the items are ordered by culture-sensitive comparison of their labels.
            var stat = obj as StatItemViewModel;
            if (stat == null)
            {
                return -1;
            }

            return String.Compare(this.ToString(), stat.ToString());
        }

        public override string ToString()
        {
            var description = this.Stat.Des;
            string statAggroup = null;
            // Only the first view's Des is appended, and only for non-tabular items. Example:
            // Stat.Des "Vendite" with first view "Mese" gives "Vendite - Mese". A tabular item, or
            // one with no views, gives just "Vendite".
            if (!this.IsTablular && this.StatViste.Length > 0)
            {
                statAggroup = this.StatViste[0].Des;
            }

            if (!String.IsNullOrEmpty(statAggroup))
            {
                description = description + " - " + statAggroup;
            }

            return description;
        }
    }
}
