using BriraRa.Constants;
using BriraRa.Entities;
using BriraRa.Repositories;
using One.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;

namespace BriraRa.Forms.ViewModels
{
    /// <summary>
    /// The promotions of an article (extra discount, net price and kits that hold it), or the rows
    /// of one promotion, with the quantity to add: AddPromoCommand adds the selected promotion to
    /// the document and asks the page to close.
    /// </summary>
    public class PromoPageViewModel : ViewModel
    {
        private readonly DocumentViewModel documentViewModel;
        private readonly Articolo articolo;
        private readonly List<string> ums = new List<string>();
        private PromoViewModel selectedPromo;
        private string codUm;
        private decimal qtaPromo = 1m;
        private decimal qtaMagPromo = 1m;

        public event EventHandler CloseRequest;

        public PromoPageViewModel(ArticoloViewModel articoloViewModel, Listino listino, DocumentViewModel documentViewModel)
            : this(documentViewModel)
        {
            articolo = articoloViewModel.Articolo;
            ListinoStandard = listino;
            Des = articolo.Des;
            Cod = articolo.Key.Cod;

            // The units of the article: its warehouse unit first, then its other units.
            CodUmMag = articolo.CodUm;
            ums.Add(articolo.CodUm);
            ums.AddRange(new ArticoliUmRepository(Application.Current.One).GetAll(articolo.Key.Az, articolo.Key.Cod)
                .Where(um => string.Compare(um, articolo.CodUm, true) != 0));
            codUm = string.IsNullOrEmpty(articolo.CodUmVen) ? articolo.CodUm : articolo.CodUmVen;

            var repository = new PromoRepository(Application.Current.One);
            foreach (var promo in repository.GetAll(TipiPromo.ExtraSconto, articolo.Key))
                foreach (var promoRig in RowsOf(promo))
                    Promos.Add(new PromoExtraScontoViewModel(promo, promoRig, listino));
            foreach (var promo in repository.GetAll(TipiPromo.PrezzoNetto, articolo.Key))
                foreach (var promoRig in RowsOf(promo))
                    Promos.Add(new PromoPrezzoNettoViewModel(promo, promoRig, listino));
            foreach (var promo in repository.GetAll(TipiPromo.Kit, articolo.Key))
                Promos.Add(new PromoKitViewModel(promo, RowsOf(promo).FirstOrDefault(), listino));

            SelectedPromo = Promos.FirstOrDefault();
        }

        public PromoPageViewModel(Promo promo, DocumentViewModel documentViewModel)
            : this(documentViewModel)
        {
            Des = promo.Des;
            Cod = promo.Key.Cod;
            codUm = CodUmMag = "";

            // Extra discount and net price promotions are chosen row by row; any other one is
            // added whole, as a kit of its rows.
            switch (promo.Tipo)
            {
                case TipiPromo.ExtraSconto:
                    foreach (var promoRig in promo.PromoRigCollection)
                        Promos.Add(new PromoExtraScontoViewModel(promo, promoRig, promoRig.Articolo?.DefaultListino));
                    break;
                case TipiPromo.PrezzoNetto:
                    foreach (var promoRig in promo.PromoRigCollection)
                        Promos.Add(new PromoPrezzoNettoViewModel(promo, promoRig, null));
                    break;
                default:
                    Promos.Add(new PromoKitViewModel(promo, null, null));
                    break;
            }

            SelectedPromo = Promos.FirstOrDefault();
        }

        private PromoPageViewModel(DocumentViewModel documentViewModel)
        {
            this.documentViewModel = documentViewModel;
            Title = "Promozioni";

            AddPromoCommand = new Command(() =>
            {
                try
                {
                    SelectedPromo.AddToDocument(documentViewModel, CodUm, CodUmMag, QtaPromo, QtaMagPromo);
                    CloseRequest?.Invoke(this, EventArgs.Empty);
                }
                catch (Exception ex)
                {
                    Application.Current.Messages.Error(ex);
                }
            }, () => documentViewModel != null && SelectedPromo != null);
        }

        /// <summary>
        /// The rows of the promotion for this article.
        /// </summary>
        private IEnumerable<PromoRig> RowsOf(Promo promo)
        {
            return promo.PromoRigCollection.Where(promoRig => string.Compare(promoRig.CodArt, articolo.Key.Cod, true) == 0);
        }

        public string Des { get; private set; }

        public string Cod { get; private set; }

        public Listino ListinoStandard { get; private set; }

        public List<PromoViewModel> Promos { get; } = new List<PromoViewModel>();

        public bool IsEmpty => Promos.Count == 0;

        public PromoViewModel SelectedPromo
        {
            get => selectedPromo;
            set
            {
                if (SetAndNotifyIfChanged(ref selectedPromo, value))
                    ((Command)AddPromoCommand)?.ChangeCanExecute();
            }
        }

        public bool IsInsideDoc => documentViewModel != null;

        public string CodUm
        {
            get => codUm;
            private set => SetAndNotifyIfChanged(ref codUm, value);
        }

        public string CodUmMag { get; private set; }

        public bool ShowUmMag => string.Compare(CodUm, CodUmMag, true) != 0;

        public bool HasUMs => ums.Count > 1;

        /// <summary>
        /// Quantity in the document unit; the warehouse quantity follows it through the unit's
        /// conversion.
        /// </summary>
        public decimal QtaPromo
        {
            get => qtaPromo;
            set
            {
                if (SetAndNotifyIfChanged(ref qtaPromo, value))
                    ConvertQtaMagPromo();
            }
        }

        private void ConvertQtaMagPromo()
        {
            qtaMagPromo = articolo == null ? qtaPromo : ArticoloUm.ConvertToUm1(articolo.Key.Az, articolo.Key.Cod, CodUmMag, CodUm, qtaPromo, qtaPromo, Application.Current.QtyNumberOfDecimals);
            NotifyPropertyChanged(nameof(QtaMagPromo));
        }

        /// <summary>
        /// Quantity in the warehouse unit; the document quantity follows it through the unit's
        /// conversion.
        /// </summary>
        public decimal QtaMagPromo
        {
            get => qtaMagPromo;
            set
            {
                if (SetAndNotifyIfChanged(ref qtaMagPromo, value))
                {
                    qtaPromo = articolo == null ? value : ArticoloUm.ConvertToUm2(articolo.Key.Az, articolo.Key.Cod, CodUm, CodUmMag, value, value, Application.Current.QtyNumberOfDecimals);
                    NotifyPropertyChanged(nameof(QtaPromo));
                }
            }
        }

        public string[] GetAvailableUMsStringList()
        {
            return ums.ToArray();
        }

        /// <summary>
        /// Makes the unit the document unit when the article has it; any other text (e.g. the
        /// cancel of the choice) is ignored.
        /// </summary>
        public void ChangeSelectedUM(string um)
        {
            var found = ums.FirstOrDefault(item => string.Compare(item, um, true) == 0);
            if (found != null)
            {
                CodUm = found;
                NotifyPropertyChanged(nameof(ShowUmMag));
                // The quantity keeps its number in the new unit; the warehouse quantity is
                // converted again.
                ConvertQtaMagPromo();
            }
        }

        public ICommand AddPromoCommand { get; private set; }
    }
}
