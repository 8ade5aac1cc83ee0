/*
 * Wraps one document row (DocRig) for display and turns its raw fields into bindable values:
 * formatted price, totals, promo info and a status colour. The constructor reads the purchase and
 * minimum prices once. It also prepares a lazily built record of the customer's last sale of the
 * article. It then subscribes to change events from both the row and the owning DocumentViewModel.
 * Those handlers map each changed row field to notifications for the derived properties, so
 * bindings re-read them. OnDeleted is meant to run when the row is removed: it detaches the row
 * handler and disposes the command proxies.
 */
using One.ViewModels;
using Xamarin.Forms;
using BriraRa.Constants;
using BriraRa.Entities;
using BriraRa.Forms.Commands;
using BriraRa.Repositories;
using One.Forms.Commands;
using System;
using BriraRa.ViewModels;
using System.Windows.Input;
using BriraRa.Core;

namespace BriraRa.Forms.ViewModels
{
    /// <summary>
    /// Depends on its parent DocumentViewModel for the document, the read-only flag and the
    /// price-visibility settings.
    /// </summary>
    public class DocRigViewModel : ViewModel
    {
        /// <summary>
        /// The wrapped row; its PropertyChanged events drive most of the notifications raised here.
        /// </summary>
        private DocRig docRig;
        /// <summary>
        /// While true, IsDeleteRowAllowed returns false.
        /// </summary>
        private bool reorderRowsMode;
        /// <summary>
        /// Cached result of Documento.GetIsCodMagAnag for the row's CodMag; it is recomputed
        /// whenever CodMag changes.
        /// </summary>
        private bool isMagAnag;
        /// <summary>
        /// Built on the first read of ArticoloUltVen, so the repository query runs only if
        /// something asks for that value.
        /// </summary>
        private readonly Lazy<ArticoloUltVen> articoloUltVenFactory;

        protected DocumentViewModel DocViewModel { get; private set; }

        /// <summary>
        /// Both command properties are created only when the parent is not ChiamataReadOnly; in
        /// read-only mode they stay null.
        /// </summary>
        public DocRigViewModel(INavigation navigation, DocRig docRig, DocumentViewModel docViewModel)
        {
            this.DocViewModel = docViewModel;
            this.docRig = docRig;
            this.isMagAnag = docRig.Documento.GetIsCodMagAnag(docRig.CodMag);
            // The factory always returns an instance. A missing customer, no frequency record or
            // any exception from the repository gives an empty ArticoloUltVen.
            this.articoloUltVenFactory = new Lazy<ArticoloUltVen>(() =>
            {
                ArticoloUltVen ret = null;
                if (docViewModel != null && docRig != null) {
                    try
                    {
                        // Without a customer (Anag) there is no per-customer record to look up.
                        if (docViewModel?.Doc?.Anag != null)
                        {
                            // Looks up the frequency record by customer key, article code and the
                            // document's destination code.
                            var artFreq = new ArticoliFreqRepository(Application.Current.One).Get(docViewModel?.Doc?.Anag?.Key, DocRig.CodArt, docViewModel?.Doc?.CodDest);
                            if (artFreq != null)
                            {
                                // Copies the record's last-document fields: document key, date,
                                // price, the six discounts and the warehouse quantity.
                                ret = new ArticoloUltVen
                                {
                                    DocKey = new DocTesKey
                                    {
                                        Az = artFreq.Key.Az,
                                        Tipo = artFreq.UltDocTipo,
                                        Anno = artFreq.UltDocAnno,
                                        Serie = artFreq.UltDocSerie,
                                        Nr = artFreq.UltDocNr
                                    },
                                    Data = artFreq.UltDocData,
                                    Prz = artFreq.UltDocPrz,
                                    Sco1 = artFreq.UltDocSco1,
                                    Sco2 = artFreq.UltDocSco2,
                                    Sco3 = artFreq.UltDocSco3,
                                    Sco4 = artFreq.UltDocSco4,
                                    Sco5 = artFreq.UltDocSco5,
                                    Sco6 = artFreq.UltDocSco6,
                                    Qta = artFreq.UltDocQtaMag,
                                };
                            }
                        }
                    }
                    catch (Exception) { }
                }
                return ret ?? new ArticoloUltVen();
            });
            // Both prices are read only here, so later changes to the article or customer do not
            // update them.
            PrzAcq = ReadPrzAcq(docRig.Articolo, docViewModel.Doc?.Anag);
            PrzMin = ReadPrzMin(docRig.Articolo, docViewModel.Doc?.Anag);

            // Lets IsPrzAcqVisible changes on the parent reach bindings on this row.
            docViewModel.PropertyChanged += this.DocViewModel_PropertyChanged;
            docRig.PropertyChanged += docRig_PropertyChanged;

            if (!DocViewModel.ChiamataReadOnly)
            {
                this.ModifyDocRigInCartCommand = new ViewModelCommandProxy(this, new ModifyDocRigInCartCommand(navigation, docViewModel, this.docRig), null);
                this.CopyDocRigInCartCommand = new ViewModelCommandProxy(this, new CopyDocRigInCartCommand(navigation, docViewModel, this.docRig), null);
            }
        }

        private void DocViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(this.DocViewModel.IsPrzAcqVisible))
            {
                this.NotifyPropertyChanged(() => IsPrzAcqVisible);
            }
        }

        /// <summary>
        /// With no customer and an empty CodLisPrzAcq option, the article's default price list is
        /// used. Otherwise GetListinoAcq resolves the list for that option, the customer and the
        /// current time. The result is the list's net price, or 0 when there is no article or no
        /// list.
        /// </summary>
        private decimal ReadPrzAcq(Articolo articolo, Anag anag)
        {
            Listino listino = null;

            if (articolo != null)
            {
                if (anag == null && string.IsNullOrEmpty(Application.Current.Options.CodLisPrzAcq))
                    listino = articolo.DefaultListino;
                else
                    listino = articolo.GetListinoAcq(Application.Current.Options.CodLisPrzAcq, anag, DateTime.Now);
            }
            return listino?.PrzNetto ?? 0;
        }

        /// <summary>
        /// Same selection as ReadPrzAcq, but it uses the ListinoPrzMin option and GetListinoMin.
        /// </summary>
        private decimal ReadPrzMin(Articolo articolo, Anag anag)
        {
            Listino listino = null;
            if (articolo != null)
            {
                if (anag == null && string.IsNullOrEmpty(Application.Current.Options.ListinoPrzMin))
                    listino = articolo.DefaultListino;
                else
                    listino = articolo.GetListinoMin(Application.Current.Options.ListinoPrzMin, anag, DateTime.Now);
            }
            return listino?.PrzNetto ?? 0;
        }

        /// <summary>
        /// The proxies are null when the parent was read-only, hence the null-conditional disposal.
        /// </summary>
        internal void OnDeleted()
        {
            docRig.PropertyChanged -= docRig_PropertyChanged;

            (this.ModifyDocRigInCartCommand as ViewModelCommandProxy)?.Dispose();

            (this.CopyDocRigInCartCommand as ViewModelCommandProxy)?.Dispose();
        }

        /// <summary>
        /// Maps a changed row field to the derived properties that must be re-read.
        /// </summary>
        private void docRig_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
           
            // On a Kit promo row, changes to PromoCod, PromoRiga, QtaMag or Imp notify only
            // TotImpPromo and return early. So on such rows an Imp change does not reach the
            // TotImp branch below.
            if (!String.IsNullOrEmpty(docRig.PromoCod) && docRig.Promo.Tipo == TipiPromo.Kit)
            {
                if (e.PropertyName == nameof(DocRig.PromoCod) ||
                e.PropertyName == nameof(DocRig.PromoRiga) ||
                e.PropertyName == nameof(DocRig.QtaMag) ||
                e.PropertyName == nameof(DocRig.Imp))
                {
                    this.NotifyPropertyChanged(() => TotImpPromo);
                    return;
                }
            }

            // Either amount matters, because TotImp picks gross or net depending on an option.
            if (e.PropertyName == nameof(DocRig.Imp) ||
                e.PropertyName == nameof(DocRig.ImpLordo))
            {

                this.NotifyPropertyChanged(() => TotImp);
            }

            else if (e.PropertyName == nameof(DocRig.Prz) ||
                e.PropertyName.StartsWith("Sco"))
            {
                // A change to Prz or to any field whose name starts with "Sco" (the discounts)
                // alters the price text. DocRig is re-notified so that bindings reading through it
                // refresh as well.
                this.NotifyPropertyChanged(() => DocRig);
                this.NotifyPropertyChanged(() => FormattedPrz);
                
            }

            else if (e.PropertyName == nameof(DocRig.TotQtaMagRigDet))
            {
                // StatusColor reads the detail-row count, so it is re-evaluated on this event.
                this.NotifyPropertyChanged(() => StatusColor);
            }

            else if (e.PropertyName == nameof(DocRig.CodUm) ||
                e.PropertyName == nameof(DocRig.CodUmMag))
            {
                this.NotifyPropertyChanged(() => IsCodUmVisible);
            }
            else if (e.PropertyName == nameof(DocRig.CodMag))
            {
                // The setter raises a notification only when the value actually changes.
                this.IsMagAnag = docRig.Documento.GetIsCodMagAnag(docRig.CodMag);
            }
        }

        public DocRig DocRig
        {
            get
            {
                return docRig;
            }
            set
            {
                // Reference comparison: assigning the same row raises no notification.
                if (this.docRig != value)
                {
                    this.docRig = value;
                    this.NotifyPropertyChanged();
                }
            }
        }

        public ArticoloUltVen ArticoloUltVen
        {
            get
            {
                // The first read runs the lookup; later reads return the same instance.
                return this.articoloUltVenFactory.Value;
            }
        }
        public bool IsMagAnag
        {
            get { return isMagAnag; }
            private set { SetAndNotifyIfChanged(ref isMagAnag, value); }
        }

        public decimal PrzAcq { get; private set; }

        public decimal PrzMin { get; private set; }
        public bool IsPrzAcqVisible
        {
            get
            {
                // False when there is no parent.
                return DocViewModel?.IsPrzAcqVisible ?? false;
            }
        }
        public bool IsSwitchPrzAcqVisible
        {
            get
            {
                return DocViewModel?.IsSwitchPrzAcqVisible ?? false;
            }
        }
        public FormattedString FormattedPrz
        {
            get
            {
                // Builds up to two spans, a bold price and an italic discount list. The result is
                // empty when the row is null or neither span gets text.
                var retVal = new FormattedString();
                if (this.docRig != null)
                {
                    var span1 = new Span();
                    var span2 = new Span();
                    var check = Application.Current.Options.CartVisPrz;
                    // Case-insensitive comparison: when the cart option is "CC", the CatalVisPrz
                    // option decides instead.
                    if (string.Compare(check, "CC", true) == 0)
                    {
                        check = Application.Current.Options.CatalVisPrz;
                    }
                    // With "PN", only a nonzero net price is shown and no discount span is built.
                    if (string.Compare(check, "PN", true) == 0)
                    {
                        if (docRig.PrzNetto != 0)
                        {
                            span1.Text = string.Format("€ {0}", docRig.PrzNetto.ToString(Application.Current.PriceDisplayFormat));
                        }
                        
                    }
                    else
                    {
                        // Otherwise a nonzero Prz is shown, and the nonzero discounts are joined
                        // with "+" in order 1 to 6. For example, Sco1=10, Sco2=0, Sco3=5 and the
                        // rest zero gives " Sc. 10+5".
                        var sco = "";
                        if (docRig.Prz != 0)
                        {
                            span1.Text = string.Format("€ {0}", docRig.Prz.ToString(Application.Current.PriceDisplayFormat));
                        }
                        if (docRig.Sco1 != 0)
                        {
                            sco = string.Format("{0}", docRig.Sco1);
                        }

                        if (docRig.Sco2 != 0)
                        {
                            if (!string.IsNullOrEmpty(sco))
                            {
                                sco += "+";
                            }
                            sco += string.Format("{0}", docRig.Sco2);
                        }

                        if (docRig.Sco3 != 0)
                        {
                            if (!string.IsNullOrEmpty(sco))
                            {
                                sco += "+";
                            }
                            sco += string.Format("{0}", docRig.Sco3);
                        }

                        if (docRig.Sco4 != 0)
                        {
                            if (!string.IsNullOrEmpty(sco))
                            {
                                sco += "+";
                            }
                            sco += string.Format("{0}", docRig.Sco4);
                        }

                        if (docRig.Sco5 != 0)
                        {
                            if (!string.IsNullOrEmpty(sco))
                            {
                                sco += "+";
                            }
                            sco += string.Format("{0}", docRig.Sco5);
                        }

                        if (docRig.Sco6 != 0)
                        {
                            if (!string.IsNullOrEmpty(sco))
                            {
                                sco += "+";
                            }
                            sco += string.Format("{0}", docRig.Sco6);
                        }

                        if (!string.IsNullOrEmpty(sco))
                        {
                            span2.Text = " Sc. " + sco;
                        }
                    }

                    if (!string.IsNullOrEmpty(span1.Text))
                    {
                        span1.FontAttributes = FontAttributes.Bold;
                        // Desktop uses fixed sizes (12 here, 11 for the discounts); other idioms
                        // use the platform's Small label size.
                        if (Device.Idiom == TargetIdiom.Desktop)
                        {
                            span1.FontSize = 12;
                        }
                        else
                        {
                            span1.FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label));
                        }
                        retVal.Spans.Add(span1);
                    }

                    if (!string.IsNullOrEmpty(span2.Text))
                    {
                        span2.FontAttributes = FontAttributes.Italic;
                        span2.TextColor = Color.Default;
                        if (Device.Idiom == TargetIdiom.Desktop)
                        {
                            span2.FontSize = 11;
                        }
                        else
                        {
                            span2.FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label));
                        }
                        retVal.Spans.Add(span2);
                    }
                }
                
                return retVal;
            }
        }

        public ICommand CopyDocRigInCartCommand { get; set; }
        public ICommand ModifyDocRigInCartCommand { get; set; }

        public bool ReorderRowsMode
        {
            get
            {
                return reorderRowsMode;
            }
            set
            {
                // IsDeleteRowAllowed depends on this flag, so it is re-notified only when the flag
                // actually changed.
                if (this.SetAndNotifyIfChanged(ref reorderRowsMode, value))
                {
                    this.NotifyPropertyChanged(() => IsDeleteRowAllowed);
                }
            }
        }

        public virtual bool IsDeleteRowAllowed
        {
            get
            {
                // Deletion is blocked in reorder mode or when the document is Bloccato.
                return !reorderRowsMode && !DocViewModel.Doc.Bloccato;
            }
        }

        public string PromoValInfo
        {
            get
            {
                // Empty when the row has no promo code or the type is not handled. Note and
                // Tecnica promos show their note cut to 50 characters; Kit shows the promo's
                // TotImp with a euro sign in the app price format.
                string value = "";

                if (!String.IsNullOrEmpty(docRig.PromoCod))
                {
                    switch (docRig.Promo.Tipo)
                    {
                        case TipiPromo.Note:
                        case TipiPromo.Tecnica:
                            value = docRig.Promo.Note.Truncate(50);
                            break;
                        case TipiPromo.Kit:
                            value = string.Format("€ {0:" + Application.Current.PriceDisplayFormat + "}", docRig.Promo?.TotImp ?? 0);
                            break;
                    }
                }
                return value;
            }
        }

        public decimal TotImpPromo
        {
            get
            {
                // Sums Imp over the child rows the document finds for this row, for Kit, Note and
                // Tecnica promos; rows without a promo, or other types, give 0.
                decimal totImp = 0;
                if (!String.IsNullOrEmpty(docRig.PromoCod))
                {

                    switch (docRig.Promo.Tipo)
                    {
                        case TipiPromo.Kit:
                        case TipiPromo.Note:
                        case TipiPromo.Tecnica:

                            var childRows = DocViewModel.Doc.FindChildRows(this.docRig);
                            foreach (var childRow in childRows)
                            {
                                totImp += childRow.Imp;
                            }

                            break;
                    }
                }
                return totImp;
            }
        }

        public decimal TotImp
        {
            get
            {
                // The DocShowValRigaLordo option picks gross (ImpLordo) or net (Imp).
                if (Application.Current.Options.DocShowValRigaLordo)
                    return this.docRig.ImpLordo;
                else
                    return this.docRig.Imp;
            }
        }

        /// <summary>
        /// True only when lot management is on in the options and the row's article manages lots.
        /// </summary>
        public bool GesLotti => Application.Current.Options.GestLotti != FlagGestLotti.NonGestiti && this.DocRig.Articolo.GesLotti;

        public bool IsCodUmVisible
        {
            get
            {
                // Shown when the row's unit differs from its warehouse unit.
                return !(docRig.CodUm == docRig.CodUmMag);
            }
        }

        public Color StatusColor
        {
            get
            {
                // OrangeRed marks a lot-managed row that has no detail rows.
                if (GesLotti && docRig.DocRigDets.Count == 0)
                {
                    return Color.OrangeRed;
                }
                else
                {
                    return Color.Default;
                }
            }
        }
    }
}
