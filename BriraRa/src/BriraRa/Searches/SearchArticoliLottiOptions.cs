/*
 * Options for searching article lots: stock availability, date validity and allowed warehouses.
 * All are off at construction, and each setter notifies only on change.
 */
using System.Collections.Generic;

namespace BriraRa.Searches
{
    public class SearchArticoliLottiOptions : LorleTec.Foundations.ObservableObject
    {
        private bool onlyAvailable;
        public bool OnlyAvailable
        {
            get => onlyAvailable;
            set
            {
                if (onlyAvailable != value)
                {
                    onlyAvailable = value;
                    NotifyPropertyChanged(nameof(OnlyAvailable));
                }
            }
		}

        private bool onlyValid;
        public bool OnlyValid
        {
            get => onlyValid;
            set
            {
                if (onlyValid != value)
                {
                    onlyValid = value;
                    NotifyPropertyChanged(nameof(OnlyValid));
                }
            }
        }


        /// <summary>
        /// Null or empty means any warehouse. The setter compares references, so changing the list
        /// in place raises no notification.
        /// </summary>
        private List<int> codMagsDisp;
        public List<int> CodMagsDisp
        {
            get => codMagsDisp;
            set
            {
                if (codMagsDisp != value)
                {
                    codMagsDisp = value;
                    NotifyPropertyChanged(nameof(CodMagsDisp));
                }
            }
        }


        /// <summary>
        /// Also run by the constructor; clears every filter.
        /// </summary>
        internal void ResetToDefaults()
        {
            this.OnlyAvailable = false;
            this.OnlyValid = false;
            this.CodMagsDisp = null;
        }


        public SearchArticoliLottiOptions()
        {
            this.ResetToDefaults();
        }
    }
}
