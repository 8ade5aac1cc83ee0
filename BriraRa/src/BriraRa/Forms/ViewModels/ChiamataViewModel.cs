/*
 * Wraps a call for list display, turning its numeric state into the StatiChiamata name and showing
 * open calls in bold.
 */
using BriraRa.Entities;
using Xamarin.Forms;

namespace BriraRa.Forms.ViewModels
{
    public class ChiamataViewModel 
    {
        public ChiamataViewModel(Chiamata chiamata, bool isAnagVisible)
        {
            this.Chiamata = chiamata;
            this.IsAnagVisible = isAnagVisible;
        }

        public Chiamata Chiamata { get; private set; }

        public bool IsAnagVisible { get; private set; }

        public string Stato
        {
            get
            {
                // A state outside the enum's values prints as its number.
                return ((BriraRa.Constants.StatiChiamata)Chiamata.Stato).ToString();
            }
        }

        public FontAttributes FontAttribute
        {
            get
            {
                return Chiamata.Stato == (int)BriraRa.Constants.StatiChiamata.Aperta ? FontAttributes.Bold : FontAttributes.None;
            }
        }
    }
}
