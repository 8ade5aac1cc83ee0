/*
 * Group of ScadenViewModel items that keeps the running totals totScad and totPag in step with
 * additions and removals. It also keeps per-type subtotals for Scaden items that are not
 * authorisations. Items carrying a document instead add its total and paid amount.
 */
using One.Core;
using System.Collections.Generic;
using BriraRa.Constants;
using BriraRa.Forms.ViewModels;

namespace BriraRa.Forms.Entities
{
    public class ScadenGroup : BriraRa.Entities.ScadenGroupBase<BriraRa.Forms.ViewModels.ScadenViewModel>
    {
		public ScadenGroup(string key) : base(key)
		{
		}

		public override void Add(ScadenViewModel item)
        {
            base.Add(item);
            if (item.Scaden != null)
            {
                // An item with Imp 100 and ImpPagSum 40 adds 100 to totScad and 40 to totPag;
                // Remove and RemoveAt subtract the same amounts.
                totScad += item.Scaden.Imp;
                totPag += item.Scaden.ImpPagSum;
				if (!item.Scaden.IsAutorizzazione)
				{
					Try.Execute(() => { AddSubtotal((TipoScaden)item.Scaden.Tipo, item.Scaden.Imp); });
				}
            }
            else if (item.Doc != null)
            {
                totScad += item.Doc.Totale;
                totPag += item.Doc.ImpPag;
            }
        }
      
		public override bool Remove(ScadenViewModel item)
		{
			if (item.Scaden != null)
			{
				totScad -= item.Scaden.Imp;
				totPag -= item.Scaden.ImpPagSum;
				if (!item.Scaden.IsAutorizzazione)
				{
					Try.Execute(() => { SubtractSubtotal((TipoScaden)item.Scaden.Tipo, item.Scaden.Imp); });
				}
            }
			else if (item.Doc != null)
			{
				totScad -= item.Doc.Totale;
				totPag -= item.Doc.ImpPag;
			}
			return base.Remove(item);
		}

		public override void RemoveAt(int index)
		{
			// Totals change only for an index inside the list; base.RemoveAt still receives the
			// index either way.
			if (index > -1 && index < Count)
			{
				var item = this[index];
				if (item.Scaden != null)
				{
					totScad -= item.Scaden.Imp;
					totPag -= item.Scaden.ImpPagSum;
					if (!item.Scaden.IsAutorizzazione)
					{
						Try.Execute(() => { SubtractSubtotal((TipoScaden)item.Scaden.Tipo, item.Scaden.Imp); });
					}
                }
				else if (item.Doc != null)
				{
					totScad -= item.Doc.Totale;
					totPag -= item.Doc.ImpPag;
				}
			}
			base.RemoveAt(index);
		}	
    }
}
