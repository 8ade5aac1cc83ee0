/*
 * Backs a product detail screen by listing the price lists the current agent may use for the
 * article, tracking which one is selected, and resolving description texts for the article's
 * codes. The constructor filters the price lists, preselects the one matching the article's
 * default price list and looks up the descriptions. Later changes to SelectedTbListinoIndex fetch
 * a fresh price for today through UpdateCurrentListino, or clear SelectedListino when the index is
 * out of range.
 */
using One;
using One.Forms.Views;
using BriraRa.Constants;
using BriraRa.Entities;
using BriraRa.Repositories;
using System;
using System.Linq;
using LorleTec.Foundations;
using Xamarin.Forms;

namespace BriraRa.Forms.ViewModels
{
    class ProductDetailViewModel : ObservableObject
    {
        public TbListino[] TbListini { get; private set; }

        private Listino selectedListino;

        private int selectedTbListinoIndex;

        public Articolo Articolo { get; private set; }

        public string DesRagr1 { get; private set; }

        public string DesIva { get; private set; }

        public string DispHeaderText
        {
            get { return string.Format("{0} ({1})", Application.Current.CurrentProfile.TbMag.Des, Application.Current.CurrentProfile.TbMag.Key.Cod); }
        }

        public int SelectedTbListinoIndex
        {
            get
            {
                return selectedTbListinoIndex;
            }
            set
            {
                if (selectedTbListinoIndex != value)
                {
                    selectedTbListinoIndex = value;

                    NotifyPropertyChanged("SelectedTbListinoIndex");

                    // Any index outside the array, including the -1 kept when nothing matched,
                    // clears the selection instead of indexing.
                    if (selectedTbListinoIndex >= 0 && selectedTbListinoIndex < this.TbListini.Length)
                    {
                        var listino = this.TbListini[selectedTbListinoIndex];
                        UpdateCurrentListino(Articolo.CodArt, listino.Key.Cod);
                    }
                    else
                        SelectedListino = null;
                }
            }
        }

        public Listino SelectedListino
        {
            get
            {
                return selectedListino;
            }

            private set
            {
                if (selectedListino != value)
                {
                    selectedListino = value;

                    NotifyPropertyChanged("SelectedListino");
                }
            }
        }

        public bool VisImp => App.Current.Options.VisImp;

        public ProductDetailViewModel(INavigation navigation, Articolo articolo)
        {
            this.Articolo = articolo;

            var privTbLists = Application.Current.CurrentProfile.TbAgente.PrivTbListini;
            // An empty privilege list means no restriction, so every price list for the article is
            // kept; otherwise only codes in the list remain.
            this.TbListini = new TbListiniRepository(Application.Current.One).GetAll(Articolo).Where(item => privTbLists.Count() == 0 || privTbLists.Contains(item.Key.Cod)).ToArray();

            // Backing fields are set directly so construction fires no notifications and fetches
            // no price; the index stays -1 unless a code matches case-insensitively.
            selectedListino = Articolo.DefaultListino;
            selectedTbListinoIndex = -1;

            for (int i = 0; i < this.TbListini.Length; i++)
            {
                if (string.Compare(TbListini[i].Key.Cod, selectedListino.Key.Cod, true) == 0)
                {
                    selectedTbListinoIndex = i;
                    break;
                }
            }

            if (Articolo != null)
            {
                if (!string.IsNullOrEmpty(Articolo.CodRagr1))
                {
                    // A missing TbRaggr record leaves DesRagr1 as an empty string.
                    DesRagr1 = (new TbRaggrRepository(App.Current.One).Read(new TbRaggrKey(Articolo.Key.Az, 1, Articolo.CodRagr1)))?.Des ?? "";
                }

                TbIva objIva = new TbIvaRepository(Application.Current.One).GetAll().Where(item => (item.Key.Az == Articolo.Key.Az) && (item.Key.Cod == Articolo.CodIva)).FirstOrDefault();

                // DesIva stays null when no TbIva record matches the article's company and CodIva.
                if (objIva?.Exists == true)
                    DesIva = objIva.Des;

            }
        }

        private void UpdateCurrentListino(string codart, string codLis)
        {
            // Prices the article's unit with Anag.Empty, today's date, quantity 1 and
            // TipiOmag.Normale.
            this.SelectedListino = new ListiniRepository(Application.Current.One).Get(codLis, this.Articolo.CodUm, Anag.Empty, this.Articolo, DateTime.Now.Date, 1, TipiOmag.Normale, true);
        }
    }
}
