/*
 * Presents one product row in a list, backed by either an article or a promotion plus an optional
 * sales document. Everything costly comes from Lazy fields that run on first read: the sale,
 * purchase and minimum prices, stock availability and stock on hand, today's sales, the quantity
 * already in the document, and the customer's purchase-frequency and last-sale data. The three
 * public constructors feed one private constructor, which reads the app options and document
 * context and builds every Lazy. Setting CodList, Anag or DataValList swaps in fresh price Lazy
 * instances, and RefreshCartQty does the same for the cart quantity, so the next read recomputes.
 * OnPropertyChanged passes Articolo and Promo changes on to the properties derived from them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BriraRa.Entities;
using One.ViewModels;
using Xamarin.Forms;
using BriraRa.Repositories;
using System.Windows.Input;
using BriraRa.Forms.Interfaces.ViewCell;

namespace BriraRa.Forms.ViewModels
{
    /// <summary>
    /// The public constructors pass either an article with no promotion and a document, or a
    /// promotion with no article and no document, so most getters below first branch on which of
    /// articolo and promo is non-null.
    /// </summary>
    public class ArticoloViewModel : ViewModel, IProductListDetailViewCell
    {
        /// <summary>
        /// Static, so every instance shares it; each constructor reloads it from the application
        /// resources, and BackgroundColor returns it while the row is selected.
        /// </summary>
        private static Color selectedColor;

        private Articolo articolo;
        private Promo promo;
        private Anag anag;
        /// <summary>
        /// Null means not yet known; the IsFreq getter fills it from isFreqLazy on first read, and
        /// the IsFreq setter overrides it, after which the lazy lookup is no longer consulted.
        /// </summary>
        private bool? isFreq;
        private Lazy<bool> isFreqLazy;
        /// <summary>
        /// Shared by isFreqLazy and articoloUltVen, so the frequency repository is queried at most
        /// once per instance however many of those values are read.
        /// </summary>
        private Lazy<ArticoloFreq> articoloFreqLazy;
        /// <summary>
        /// Validity date passed to every price lookup; it defaults to the moment the view model was
        /// created, not to when the price is first read.
        /// </summary>
        DateTime dataValList = DateTime.Now;
        private bool hasPromoPriv;
        /// <summary>
        /// Set from the document in the constructor, so it is null when there is no document; it is
        /// passed to the stock repository calls.
        /// </summary>
        private string docTipo = "";
        /// <summary>
        /// The three price Lazy fields are replaced, not reset, by the CodList, Anag and
        /// DataValList setters, which is how a changed input forces a new lookup.
        /// </summary>
        private Lazy<Listino> listino;
        private Lazy<Listino> listinoAcq;
        private Lazy<Listino> listinoMin;
        private string codList = "";
        private string codLisPrzAcq = "";
        private string codLisPrzMin = "";
        /// <summary>
        /// When true, availability values of zero or below are shown as the text "N.d." instead of
        /// the number.
        /// </summary>
        bool showDispNd = true;

        /// <summary>
        /// The factories are kept as fields so that setters can build new Lazy instances that run
        /// the same lookup logic again.
        /// </summary>
        Func<Listino> getListino;
        Func<Listino> getListinoAcq;
        Func<Listino> getListinoMin;

        private bool isSelected;

        private Color backgroundColor;

        private Lazy<string> dispEffettiva;
        /// <summary>
        /// Cached sum of the availability array; null until DispEffettivaDec is first read, and
        /// never cleared afterwards.
        /// </summary>
        private decimal? dispEffettivaDec;
        private Lazy<decimal[]> dispEffettive;
        private Lazy<decimal> esistenza;
        private Lazy<decimal> dailySales;
        /// <summary>
        /// Replaced by RefreshCartQty, because once evaluated a Lazy keeps returning its first sum
        /// even after document rows change.
        /// </summary>
        private Lazy<decimal> cartQty;
        private ArticoliRepository articoliRepository;
        private Documento documento;
        private Lazy<ArticoloUltVen> articoloUltVen;

        bool isPrzAcqVisible;
        /// <summary>
        /// Warehouse codes passed to the availability query; entry i is matched by position with
        /// the i-th availability value when deciding whether to append the "◆" marker.
        /// </summary>
        string[] showDispCodMags;
        int codMagSede;

        /// <summary>
        /// Article row outside any frequency context: forwards isFreq as false and promo as null.
        /// </summary>
        public ArticoloViewModel(Articolo articolo, bool hasPromoPriv, Color backgroundColor, ICommand headerDoubleClickedCommand, ICommand plusClickedCommand, ICommand showProductListiniCommand, ICommand showProductDetailsCommand, Documento documento, bool showDailySales, string[] showDispCodMags)
            : this(articolo, null, false, hasPromoPriv, backgroundColor, headerDoubleClickedCommand, plusClickedCommand, showProductListiniCommand, showProductDetailsCommand, documento, showDailySales, showDispCodMags)
        {
        }

        public ArticoloViewModel(Articolo articolo, bool isFreq, bool hasPromoPriv, Color backgroundColor, ICommand headerDoubleClickedCommand, ICommand plusClickedCommand, ICommand showProductListiniCommand, ICommand showProductDetailsCommand, Documento documento, bool showDailySales, string[] showDispCodMags)
            : this(articolo, null, isFreq, hasPromoPriv, backgroundColor, headerDoubleClickedCommand, plusClickedCommand, showProductListiniCommand, showProductDetailsCommand, documento, showDailySales, showDispCodMags)
        {
        }

        /// <summary>
        /// Promotion row: no article and no document, and daily sales are turned off, so every
        /// article- and document-based lazy value resolves to its empty default.
        /// </summary>
        public ArticoloViewModel(Promo promo, bool hasPromoPriv, Color backgroundColor, ICommand headerDoubleClickedCommand, ICommand plusClickedCommand, ICommand showProductListiniCommand, ICommand showProductDetailsCommand, string[] showDispCodMags)
            : this(null, promo, false, hasPromoPriv, backgroundColor, headerDoubleClickedCommand, plusClickedCommand, showProductListiniCommand, showProductDetailsCommand, null, false, showDispCodMags)
        {
        }

        /// <summary>
        /// Does no repository access itself apart from reading options and resources; every query
        /// is deferred to a Lazy factory. Fields must be assigned before HasPrivPrz is read near
        /// the end, since that getter reads articolo and documento.
        /// </summary>
        private ArticoloViewModel(Articolo articolo, Promo promo, bool isFreq, bool hasPromoPriv, Color backgroundColor, ICommand headerDoubleClickedCommand, ICommand plusClickedCommand, ICommand showProductListiniCommand, ICommand showProductDetailsCommand, Documento documento, bool showDailySales, string[] showDispCodMags)
        {
            // A ResourceDictionary indexer throws if the key is missing, and the cast fails if the
            // resource is not a Color, so construction depends on this resource being defined.
            selectedColor = (Color)App.Current.Resources["SelectionBackgroundColor"];
            this.documento = documento;
            this.articolo = articolo;
            docTipo = documento?.DocTipo;
            this.promo = promo;
            this.hasPromoPriv = hasPromoPriv;
            this.backgroundColor = backgroundColor;
            // Assigned to the fields directly rather than through the Anag and CodList setters, so
            // no change notification is raised and no Lazy is rebuilt before the Lazy fields
            // exist.
            this.anag = documento?.Anag;
            this.codList = documento?.CodList;
            // App options are captured once here; later changes to these options are not seen by
            // an already built instance.
            this.codLisPrzAcq = Application.Current.Options.CodLisPrzAcq;
            this.codLisPrzMin = Application.Current.Options.ListinoPrzMin;
            this.codMagSede = Application.Current.Options.CodMagSede;
            this.showDispNd = Application.Current.Options.ShowDispNd;
            this.showDispCodMags = showDispCodMags;

            // Reads this.Anag when first evaluated, not at construction, so a customer set through
            // the Anag property before the first read is used. With no customer the result is
            // null.
            this.articoloFreqLazy = new Lazy<ArticoloFreq>(() => {

                ArticoloFreq articoloFreq = null;
                if (this.Anag != null) {
                    articoloFreq = new ArticoliFreqRepository(Application.Current.One).Get(this.Anag.Key, this.Articolo.Key.Cod, documento.CodDest);
                }

                return articoloFreq;

            });

            // True only when a frequency record exists and its StaRec equals FlagStarec.Normale; a
            // missing record or any other status gives false.
            this.isFreqLazy = new Lazy<bool>(() => {
                var articoloFreq = articoloFreqLazy.Value;
                return articoloFreq != null && articoloFreq.StaRec == Constants.FlagStarec.Normale;
            });

            // Used only by the dailySales Lazy below.
            this.articoliRepository = new ArticoliRepository(Application.Current.One);

            // Must be set before dailySales is first read, because that Lazy checks it; the
            // property has a private setter, so this is the only place it is assigned.
            this.ShowDailySales = showDailySales;

            // Resolution order: with no customer and no list code the article's DefaultListino is
            // used; otherwise GetListinoVen is called with the current list code, customer
            // (possibly null) and validity date. A promotion yields a synthetic price, and a row
            // with neither yields null.
            this.getListino = () => {
                Listino listino = null;
                if (articolo != null) {
                    if (Anag == null && string.IsNullOrEmpty(this.codList)) {
                        listino = this.Articolo.DefaultListino;
                    } else if (Anag == null) {
                        listino = this.Articolo.GetListinoVen(this.codList, this.Anag, this.DataValList);
                    } else {
                        listino = this.Articolo.GetListinoVen(this.codList, Anag, DataValList);
                    }

                } else if (promo != null) {
                    // Synthetic price for a promotion: only Prz is filled from TotImp, so net
                    // price and all discounts keep their default values.
                    listino = new Listino();
                    listino.Prz = promo.TotImp;
                }

                return listino;


            };

            // Same pattern as the sale price, keyed on the purchase-price list code from the
            // options; a promotion row gets null here.
            this.getListinoAcq = () => {
                Listino listino = null;
                if (articolo != null) {
                    if (Anag == null && string.IsNullOrEmpty(codLisPrzAcq)) {
                        listino = this.Articolo.DefaultListino;
                    } else {
                        listino = this.Articolo.GetListinoAcq(this.codLisPrzAcq, this.Anag, this.DataValList);
                    }
                }

                return listino;
            };

            // Same pattern again for the minimum price, keyed on the ListinoPrzMin option.
            this.getListinoMin = () => {
                Listino listino = null;
                if (articolo != null) {
                    if (Anag == null && string.IsNullOrEmpty(codLisPrzMin)) {
                        listino = this.Articolo.DefaultListino;
                    } else {
                        listino = this.Articolo.GetListinoMin(this.codLisPrzMin, this.Anag, this.DataValList);
                    }
                }

                return listino;
            };

            // Wrapping the factories defers each lookup until the matching Listino, ListinoAcq or
            // ListinoMin property is first read.
            this.listino = new Lazy<Listino>(() => getListino());
            this.listinoAcq = new Lazy<Listino>(() => getListinoAcq());
            this.listinoMin = new Lazy<Listino>(() => getListinoMin());

            HeaderDoubleClickedCommand = headerDoubleClickedCommand;
            PlusClickedCommand = plusClickedCommand;
            // The listini command is assigned only if the price privilege holds at construction;
            // otherwise it stays null, and the check is not repeated later.
            if (HasPrivPrz == true) {
                ShowProductListiniCommand = showProductListiniCommand;
            }
            ShowProductDetailsCommand = showProductDetailsCommand;

            // Builds the availability text. This lambda reads this.dispEffettive, which is
            // assigned further down; that works because it runs only on first read, after the
            // constructor has finished. Example: values 5, 0, 12 with showDispNd true and a
            // document whose customer warehouses include the second code give "5 / N.d. ◆ / 12",
            // if the quantity format prints them as plain integers.
            dispEffettiva = new Lazy<string>(() =>
            {
                string str = "";
                if (articolo != null)
                {
                    // An article with no availability data shows "N.d."; a promotion row keeps the
                    // empty string.
                    str = "N.d.";                    
                    var dispEffettive = this.dispEffettive.Value;
                    if (dispEffettive != null && dispEffettive.Length > 0)
                    {
                        // Reset so that the separator check below adds " / " before every value
                        // except the first.
                        str = "";
                        int index = 0;
                        foreach (var item in dispEffettive)
                        {

                            if (!string.IsNullOrEmpty(str))
                            {
                                str += " / ";
                            }

                            // Zero and negative values become the placeholder only when the option
                            // is on; otherwise they are formatted like any other quantity.
                            if (showDispNd && item <= 0)
                            {
                                str += "N.d.";
                            }
                            else
                            {

                                str += string.Format("{0}", item.ToString(Application.Current.QtyDisplayFormat));
                            }

                            // The marker needs a document, a code at the same index, and a
                            // warehouse of the document's customer whose code, converted to
                            // string, equals that entry.
                            if (documento != null)
                            {
                                if (showDispCodMags != null && index < showDispCodMags.Length)
                                {
                                    if (documento.TbMagsAnag.Any(tbMag => tbMag.Key.Cod.ToString() == showDispCodMags[index]))
                                    {
                                        str += " ◆";
                                    }
                                }
                            }

                            index++;
                        }
                    }

                }

                return str;
            });

            // Null for promotion rows. The warehouse code list is passed through, and
            // dispEffettiva pairs the returned values with those codes by position.
            this.dispEffettive = new Lazy<decimal[]>(() =>
            {
                if (articolo == null) return null;
                ProgrMagRepository progrMagRepository = new ProgrMagRepository(Application.Current.One);
                return progrMagRepository.GetDispEffettiva(articolo.Key.Az, docTipo, articolo.Key.Cod, showDispCodMags);                
            });

            // Stock on hand for the article in the company and document type; unlike availability
            // it does not take the warehouse code list. Zero for promotions.
            esistenza = new Lazy<decimal>(() =>
            {
                if (articolo == null) return 0;
                ProgrMagRepository progrMagRepository = new ProgrMagRepository(Application.Current.One);
                return progrMagRepository.GetEsistenza(articolo.Key.Az, docTipo, articolo.Key.Cod);
            });

            // Today's quantity sold, queried only when the row was created with showDailySales;
            // the date is DateTime.Now at the first read, not at construction.
            dailySales = new Lazy<decimal>(() =>
            {
                decimal ret = 0;
                if (this.Articolo != null && this.ShowDailySales)
                {
                    ret = this.articoliRepository.GetArtQtaSalesOfTheDay(DateTime.Now, this.Articolo);
                }
                return ret;
            });

            // Sums Qta over every document row whose CodArt matches this article. Example: rows
            // for this article with quantities 2 and 3 plus a row for another article give 5. With
            // no document the ?? yields 0.
            cartQty = new Lazy<decimal>(() =>
            {
                decimal qta = 0;
                if (this.Articolo != null)
                {
                    qta = this.documento?.Rows.Where(docRig => docRig.CodArt == this.Articolo.CodArt).Sum(docRig => docRig.Qta) ?? 0;
                }

                return qta;
            });


            // Copies the last-document fields of the frequency record into an ArticoloUltVen. An
            // exception while loading or copying is caught, and the result is then the empty
            // fallback.
            articoloUltVen = new Lazy<ArticoloUltVen>(() =>
            {
                ArticoloUltVen articoloUltVen = null;
                if (this.Articolo != null)
                {
                    try
                    {
                        var articoloFreq = articoloFreqLazy.Value;
                        if (articoloFreq != null)
                        {
                            articoloUltVen = new ArticoloUltVen
                            {
                                DocKey = new DocTesKey
                                {
                                    Az = articoloFreq.Key.Az,
                                    Tipo = articoloFreq.UltDocTipo,
                                    Anno = articoloFreq.UltDocAnno,
                                    Serie = articoloFreq.UltDocSerie,
                                    Nr = articoloFreq.UltDocNr
                                },
                                Data = articoloFreq.UltDocData,
                                Prz = articoloFreq.UltDocPrz,
                                Sco1 = articoloFreq.UltDocSco1,
                                Sco2 = articoloFreq.UltDocSco2,
                                Sco3 = articoloFreq.UltDocSco3,
                                Sco4 = articoloFreq.UltDocSco4,
                                Sco5 = articoloFreq.UltDocSco5,
                                Sco6 = articoloFreq.UltDocSco6,
                                Qta = articoloFreq.UltDocQtaMag
                            };
                        }
                    }
                    catch (Exception) { }                    
                }

                // Never returns null: with no article, no frequency record or a caught exception,
                // an empty ArticoloUltVen is returned so bindings can read its members.
                return articoloUltVen ?? new ArticoloUltVen();
            });

            
        }


        /// <summary>
        /// True when any of three checks holds: the document type equals "PV" ignoring case, the
        /// article code is empty or "D" ignoring case, or the current agent's PrivPrz is not
        /// NoPriv. String.Compare orders null before any string, so with no document or no article
        /// the first two checks are false and only the agent check remains.
        /// </summary>
        public bool HasPrivPrz
        {
            get
            {                
                var isDummyOrPromo = this.articolo?.Key?.Cod == "" || String.Compare(this.articolo?.Key?.Cod, "D", true) == 0;
                if (String.Compare(this.documento?.DocTipo, "PV", true) == 0 || isDummyOrPromo == true || Application.Current.CurrentProfile.TbAgente.PrivPrz != Constants.FlagPrivPrz.NoPriv)
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Black without the price privilege, a fixed hex color with it; recomputed on every read
        /// because HasPrivPrz is not cached.
        /// </summary>
        public Color LabelPrzColor
        {
            get
            {
                if(this.HasPrivPrz == false)
                {
                    return Color.Black;
                }

                return Color.FromHex("#0b51c1");
            }
        }        

        /// <summary>
        /// Call after the document's rows change: a new Lazy makes the next read re-sum the rows,
        /// and the three notifications make bindings read the new values.
        /// </summary>
        public void RefreshCartQty()
        {
            cartQty = new Lazy<decimal>(() =>
            {
                decimal qta = 0;
                if (this.Articolo != null)
                {
                    qta = this.documento?.Rows.Where(docRig => docRig.CodArt == this.Articolo.CodArt).Sum(docRig => docRig.Qta) ?? 0;
                }

                return qta;
            });

            NotifyPropertyChanged(() => this.CartQty);
            NotifyPropertyChanged(() => this.CartQtyFormatted);
            NotifyPropertyChanged(() => this.InCart);
        }
        /// <summary>
        /// Text for logs and debugging: the article code and description, otherwise the
        /// promotion's, otherwise a fixed label.
        /// </summary>
        public override string ToString()
        {
            string str;
            if (this.articolo != null)
            {
                str = $"ArticoloViewModel articolo {this.Articolo.Key.Cod}: {this.Articolo.Des}";
            }
            else if(this.promo != null)
            {
                str = $"ArticoloViewModel promo {this.Promo.Key.Cod}: {this.Promo.Des}";
            }
            else
            {
                str = $"ArticoloViewModel anonimo";
            }
            
            return str;
        }

        #region Proprietà

        /// <summary>
        /// Derived from isSelected, which is why the IsSelected setter also raises a notification
        /// for this property.
        /// </summary>
        public Color BackgroundColor
        {
            get { return this.isSelected ? selectedColor : this.backgroundColor; }
        }

        /// <summary>
        /// Falls back to the promotion's code; null when the row has neither an article nor a
        /// promotion.
        /// </summary>
        public string Cod
        {
            get
            {
                if (articolo == null)
                {
                    return promo?.Key.Cod;
                }

                return articolo.Key.Cod;
            }
        }

        public string Des
        {
            get
            {
                if (articolo == null)
                {
                    return promo?.Des;
                }

                return articolo.Des;
            }
        }

        /// <summary>
        /// Article-only values such as this one return "" or false for promotion rows instead of
        /// null.
        /// </summary>
        public string CodAlt
        {
            get
            {
                if (articolo == null)
                {
                    return "";
                }

                return articolo.CodAlt;
            }
        }

        public bool Esaur
        {
            get
            {
                if (articolo == null)
                {
                    return false;
                }

                return articolo.Esaur;
            }
        }

        public string NomeImmagine
        {
            get
            {
                if (articolo == null)
                {
                    return "";
                }

                return articolo.NomeImmagine;
            }
        }

        public Articolo Articolo
        {
            get { return this.articolo; }
            // A change raises "Articolo", which OnPropertyChanged below turns into notifications
            // for the derived display properties.
            set { this.SetAndNotifyIfChanged(ref articolo, value); }
        }

        public ArticoloFreq ArticoloFreq
        {
            // Reading this triggers the frequency lookup if it has not run yet.
            get { return this.articoloFreqLazy.Value; }
        }

        public Promo Promo
        {
            get { return this.promo; }
            set { this.SetAndNotifyIfChanged(ref promo, value); }
        }

        /// <summary>
        /// Only a real change rebuilds the sale price; purchase and minimum prices use their own
        /// codes from the options and are left alone.
        /// </summary>
        public string CodList
        {
            get { return this.codList; }
            set
            {
                if (this.SetAndNotifyIfChanged(ref codList, value))
                {
                    this.listino = new Lazy<Listino>(() => getListino());
                    this.NotifyPropertyChanged(() => this.Listino);
                }
            }
        }

        /// <summary>
        /// All three price factories pass the customer, so a changed Anag rebuilds all three Lazy
        /// instances and notifies each property.
        /// </summary>
        public Anag Anag
        {
            get { return this.anag; }
            set
            {
                if (this.SetAndNotifyIfChanged(ref anag, value))
                {
                    this.listino = new Lazy<Listino>(() => getListino());
                    this.listinoAcq = new Lazy<Listino>(() => getListinoAcq());
                    this.listinoMin = new Lazy<Listino>(() => getListinoMin());
                    this.NotifyPropertyChanged(() => this.Listino);
                    this.NotifyPropertyChanged(() => this.ListinoAcq);
                    this.NotifyPropertyChanged(() => this.ListinoMin);
                }
            }
        }

        /// <summary>
        /// Data alla quale calcolare l'eventuale listino di vendita basato su listini a righe
        /// </summary>
        public DateTime DataValList
        {
            get { return this.dataValList; }
            set
            {
                // On a change only the sale price is rebuilt and notified.
                if (this.SetAndNotifyIfChanged(ref dataValList, value))
                {
                    this.listino = new Lazy<Listino>(() => getListino());
                    this.NotifyPropertyChanged(() => this.Listino);
                }
            }
        }

        /// <summary>
        /// Evaluates the lookup on first read; null when the row has neither an article nor a
        /// promotion.
        /// </summary>
        public Listino Listino
        {
            get { return listino?.Value; }
        }

        public Listino ListinoAcq
        {
            get { return listinoAcq?.Value; }
        }

        public Listino ListinoMin
        {
            get { return listinoMin?.Value; }
        }

        public bool IsPrzAcqVisible
        {
            get { return isPrzAcqVisible; }
            set { SetAndNotifyIfChanged(ref isPrzAcqVisible, value); }
        }
        

        /// <summary>
        /// Lazy on the first read, then served from isFreq; GetValueOrDefault gives false if
        /// nothing has been cached.
        /// </summary>
        public bool IsFreq
        {
            get
            {
                if (!this.isFreq.HasValue)
                {
                    this.isFreq = this.isFreqLazy.Value;
                }

                return isFreq.GetValueOrDefault();
            }
            set { this.SetAndNotifyIfChanged(ref this.isFreq, value); }
        }

        /// <summary>
        /// Gated by the promo privilege: without it this is always false. With it, a promotion row
        /// is always in promo, and an article row follows the article's InPromo flag.
        /// </summary>
        public bool InPromo
        {
            get
            {
                if (hasPromoPriv)
                {
                    if (this.promo != null)
                    {
                        return true;
                    }
                    return articolo?.InPromo == true;
                }
                return false;
            }
        }

        /// <summary>
        /// Two modes chosen by the CatalVisPrz option compared to "PN" ignoring case: that mode
        /// shows only the net price, any other value shows the list price followed by the non-zero
        /// discounts. Example: Prz 10, Sco1 5, Sco3 2 give "€ " plus 10 in the price format, then "
        /// Sc. 5+2". A zero price in "PN" mode gives "".
        /// </summary>
        public string Prz
        {
            get
            {
                string retVal = "";
                if (articolo != null)
                {
                    if (String.Compare(Application.Current.Options.CatalVisPrz, "PN", true) == 0)
                    {
                        if (Listino.PrzNetto != 0)
                        {
                            retVal = string.Format("€ {0}", Listino.PrzNetto.ToString(Application.Current.PriceDisplayFormat));
                        }
                    }
                    else
                    {
                        string sco = "";
                        if (Listino.Prz != 0)
                        {
                            retVal = string.Format("€ {0}", Listino.Prz.ToString(Application.Current.PriceDisplayFormat));
                        }
                        // The discount chain appends each non-zero discount and adds "+" only when
                        // something is already there, so skipped discounts leave no doubled
                        // separator: Sco1 0, Sco2 3, Sco4 4 give "3+4".
                        if (Listino.Sco1 != 0)
                        {
                            sco = string.Format("{0}", Listino.Sco1);
                        }
                        if (Listino.Sco2 != 0)
                        {
                            if (!string.IsNullOrEmpty(sco)) sco += "+";
                            sco += string.Format("{0}", Listino.Sco2);
                        }
                        if (Listino.Sco3 != 0)
                        {
                            if (!string.IsNullOrEmpty(sco)) sco += "+";
                            sco += string.Format("{0}", Listino.Sco3);
                        }
                        if (Listino.Sco4 != 0)
                        {
                            if (!string.IsNullOrEmpty(sco)) sco += "+";
                            sco += string.Format("{0}", Listino.Sco4);
                        }
                        if (Listino.Sco5 != 0)
                        {
                            if (!string.IsNullOrEmpty(sco)) sco += "+";
                            sco += string.Format("{0}", Listino.Sco5);
                        }
                        if (Listino.Sco6 != 0)
                        {
                            if (!string.IsNullOrEmpty(sco)) sco += "+";
                            sco += string.Format("{0}", Listino.Sco6);
                        }
                        // If the price is zero but discounts exist, the result starts with " Sc. "
                        // and has no price part.
                        if (!string.IsNullOrEmpty(sco))
                        {
                            retVal = retVal + " Sc. " + sco;
                        }
                    }
                }
                else if (promo != null)
                {
                    // Promotion rows show the promotion total with no discount part.
                    retVal = string.Format("€ {0}", Promo.TotImp.ToString(Application.Current.PriceDisplayFormat));
                }
                return retVal;
            }
        }

        public string PrzAcq
        {
            get
            {
                // The literal "€ 0,00" is returned unchanged when there is no article or the net
                // purchase price is zero; it is not formatted through PriceDisplayFormat.
                string retVal = "€ 0,00";
                if (articolo != null && ListinoAcq.PrzNetto != 0)
                {
                    retVal = string.Format("€ {0}", ListinoAcq.PrzNetto.ToString(Application.Current.PriceDisplayFormat));
                }

                return retVal;
            }
        }

        public string PrzMin
        {
            get
            {
                // Same fallback rule as PrzAcq, applied to the minimum price list.
                string retVal = "€ 0,00";
                if (articolo != null && ListinoMin.PrzNetto != 0)
                {
                    retVal = string.Format("€ {0}", ListinoMin.PrzNetto.ToString(Application.Current.PriceDisplayFormat));
                }

                return retVal;
            }
        }

        /// <summary>
        /// Same text as Prz, split into a bold price span and an italic discount span so the two
        /// can be styled apart. Desktop uses fixed sizes of 12 and 11, other idioms the platform
        /// default Label size. A span is added only when it has text, so the result can have no
        /// spans at all.
        /// </summary>
        public FormattedString FormattedPrz
        {
            get
            {
                FormattedString formattedString = new FormattedString();
                Span priceSpan = new Span();
                Span scoSpan = new Span();
                if (articolo != null)
                {
                    if (string.Compare(Application.Current.Options.CatalVisPrz, "PN", true) == 0)
                    {
                        if (Listino.PrzNetto != 0)
                        {
                            priceSpan.Text = string.Format("€ {0}", Listino.PrzNetto.ToString(Application.Current.PriceDisplayFormat));
                        }
                    }
                    else
                    {
                        string sco = "";
                        if (Listino.Prz != 0)
                        {
                            priceSpan.Text = string.Format("€ {0}", Listino.Prz.ToString(Application.Current.PriceDisplayFormat));
                        }
                        if (Listino.Sco1 != 0)
                        {
                            sco = string.Format("{0}", Listino.Sco1);
                        }
                        if (Listino.Sco2 != 0)
                        {
                            if (!string.IsNullOrEmpty(sco)) sco += "+";
                            sco += string.Format("{0}", Listino.Sco2);
                        }
                        if (Listino.Sco3 != 0)
                        {
                            if (!string.IsNullOrEmpty(sco)) sco += "+";
                            sco += string.Format("{0}", Listino.Sco3);
                        }
                        if (Listino.Sco4 != 0)
                        {
                            if (!string.IsNullOrEmpty(sco)) sco += "+";
                            sco += string.Format("{0}", Listino.Sco4);
                        }
                        if (Listino.Sco5 != 0)
                        {
                            if (!string.IsNullOrEmpty(sco)) sco += "+";
                            sco += string.Format("{0}", Listino.Sco5);
                        }
                        if (Listino.Sco6 != 0)
                        {
                            if (!string.IsNullOrEmpty(sco)) sco += "+";
                            sco += string.Format("{0}", Listino.Sco6);
                        }
                        if (!string.IsNullOrEmpty(sco))
                        {
                            scoSpan.Text = " Sc. " + sco;
                        }
                    }
                }
                else if (promo != null)
                {
                    priceSpan.Text = string.Format("€ {0}", Promo.TotImp.ToString(Application.Current.PriceDisplayFormat));
                }

                if (!string.IsNullOrEmpty(priceSpan.Text))
                {                   
                    priceSpan.FontAttributes = FontAttributes.Bold;
                    if (Device.Idiom == TargetIdiom.Desktop)
                    {
                        priceSpan.FontSize = 12;
                    }
                    else
                    {
                        priceSpan.FontSize = Device.GetNamedSize(NamedSize.Default, typeof(Label));
                    }
                    formattedString.Spans.Add(priceSpan);
                }
                if (!string.IsNullOrEmpty(scoSpan.Text))
                {
                    scoSpan.FontAttributes = FontAttributes.Italic;
                    scoSpan.TextColor = Color.Default;
                    if (Device.Idiom == TargetIdiom.Desktop)
                    {
                        scoSpan.FontSize = 11;
                    }
                    else
                    {
                        scoSpan.FontSize = Device.GetNamedSize(NamedSize.Default, typeof(Label));
                    }
                    formattedString.Spans.Add(scoSpan);
                }
                return formattedString;
            }
        }

        /// <summary>
        /// Price only, without discounts and not bold; the "PN" option still chooses between net
        /// and list price.
        /// </summary>
        public FormattedString FormattedPrzOnly
        {
            get
            {
                FormattedString formattedString = new FormattedString();
                Span priceSpan = new Span();

                if (articolo != null)
                {
                    if (String.Compare(Application.Current.Options.CatalVisPrz, "PN", true) == 0)
                    {
                        if (Listino.PrzNetto != 0)
                        {
                            priceSpan.Text = string.Format("€ {0}",
                                Listino.PrzNetto.ToString(
                                    Application.Current.PriceDisplayFormat));
                        }
                    }
                    else if (Listino.Prz != 0)
                    {
                        priceSpan.Text = string.Format("€ {0}",
                            Listino.Prz.ToString(
                                Application.Current.PriceDisplayFormat));
                    }
                }
                else if (promo != null)
                {
                    priceSpan.Text = string.Format("€ {0}",
                        Promo.TotImp.ToString(
                            Application.Current.PriceDisplayFormat));
                }

                if (!string.IsNullOrEmpty(priceSpan.Text))
                {
                    if (Device.Idiom == TargetIdiom.Desktop)
                    {
                        priceSpan.FontSize = 12;
                    }
                    else
                    {
                        priceSpan.FontSize = Device.GetNamedSize(NamedSize.Default, typeof(Label));
                    }
                    formattedString.Spans.Add(priceSpan);
                }

                return formattedString;
            }
        }

        /// <summary>
        /// Discounts only, shown outside "PN" mode, with the prefix "Sc. % " and no leading space;
        /// on non-desktop idioms it uses the smaller named size. Promotion rows and "PN" mode yield
        /// an empty FormattedString.
        /// </summary>
        public FormattedString FormattedSco
        {
            get
            {
                FormattedString formattedString = new FormattedString();
                Span scoSpan = new Span();

                if (articolo != null)
                {
                    if (string.Compare(Application.Current.Options.CatalVisPrz, "PN", true) != 0)
                    {
                        string sco = "";

                        if (Listino.Sco1 != 0)
                        {
                            sco = string.Format("{0}", Listino.Sco1);
                        }
                        if (Listino.Sco2 != 0)
                        {
                            if (!string.IsNullOrEmpty(sco)) sco += "+";
                            sco += string.Format("{0}", Listino.Sco2);
                        }
                        if (Listino.Sco3 != 0)
                        {
                            if (!string.IsNullOrEmpty(sco)) sco += "+";
                            sco += string.Format("{0}", Listino.Sco3);
                        }
                        if (Listino.Sco4 != 0)
                        {
                            if (!string.IsNullOrEmpty(sco)) sco += "+";
                            sco += string.Format("{0}", Listino.Sco4);
                        }
                        if (Listino.Sco5 != 0)
                        {
                            if (!string.IsNullOrEmpty(sco)) sco += "+";
                            sco += string.Format("{0}", Listino.Sco5);
                        }
                        if (Listino.Sco6 != 0)
                        {
                            if (!string.IsNullOrEmpty(sco)) sco += "+";
                            sco += string.Format("{0}", Listino.Sco6);
                        }
                        if (!string.IsNullOrEmpty(sco))
                        {
                            scoSpan.Text = "Sc. % " + sco;
                        }
                    }
                }

                if (!string.IsNullOrEmpty(scoSpan.Text))
                {
                    scoSpan.FontAttributes = FontAttributes.Italic;
                    scoSpan.TextColor = Color.Default;
                    if (Device.Idiom == TargetIdiom.Desktop)
                    {
                        scoSpan.FontSize = 11;
                    }
                    else
                    {
                        scoSpan.FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label));
                    }
                    formattedString.Spans.Add(scoSpan);
                }

                return formattedString;
            }
        }


        public bool IsSelected
        {
            get { return this.isSelected; }
            set
            {
                // BackgroundColor depends on isSelected, so it is notified only when the selection
                // actually changes.
                if (this.SetAndNotifyIfChanged(ref this.isSelected, value))
                {
                    this.NotifyPropertyChanged(() => this.BackgroundColor);
                }
            }
        }

        public string DispEffettiva
        {
            // Empty string for promotion rows, whose availability Lazy returns "".
            get { return this.dispEffettiva?.Value ?? ""; }
        }

        /// <summary>
        /// Sums every availability value as it is, negatives included; for example 5, -2 and 12
        /// give 15. The sum is cached in dispEffettivaDec the first time and is not recomputed.
        /// </summary>
        public decimal DispEffettivaDec
        {
            get {

                if (!dispEffettivaDec.HasValue)
                {
                    var dispEffettive = this.dispEffettive.Value;
                    if (dispEffettive != null && dispEffettive.Length > 0)
                    {
                        this.dispEffettivaDec = dispEffettive.Sum();
                    }
                    else
                    {
                        this.dispEffettivaDec = 0;
                    }
                }

                return dispEffettivaDec.GetValueOrDefault();
            }
        }

        public decimal Esistenza
        {
            // Null-conditional reads return 0 if the Lazy has not been built.
            get { return this.esistenza?.Value ?? 0; }
        }

        public decimal CartQty
        {
            // Reflects the document rows as they were at the first read until RefreshCartQty
            // installs a new Lazy.
            get { return this.cartQty?.Value ?? 0; }
        }
        

        public DocStorEntity DocStor
        {
            get;
            set;
        }

        public string DailySalesFormatted
        {
            get
            {
                return DailySales.ToString(Application.Current.QtyDisplayFormat);
            }
        }

        public decimal DailySales
        {
            get
            {
                return this.dailySales?.Value ?? 0;
            }
        }

        /// <summary>
        /// Set only by the constructor; when false, DailySales stays 0 without querying the
        /// repository.
        /// </summary>
        public bool ShowDailySales
        {
            get;
            private set;
        }

        /// <summary>
        /// True only for a positive total, so a zero or negative summed quantity counts as not in
        /// the cart.
        /// </summary>
        public bool InCart
        {
            get { return this.CartQty > 0; }
        }

        public string CartQtyFormatted
        {
            // Custom format with grouping and up to three optional decimals; 1234.5 shows as
            // 1,234.5 under an English culture, and the separators follow the current culture.
            get { return this.CartQty.ToString("#,###,###,###,##0.###"); }
        }

        

        public bool IsDummy { get; private set; }

        /// <summary>
        /// Lot entry requires three things at once: a plus command for this row, lot handling
        /// enabled in the options, and the article's own flag. Promotion rows have no article, so
        /// this is false for them.
        /// </summary>
        public bool GesLotti
        {
            get
            {
                return this.PlusClickedCommand != null && Application.Current.Options.GestLotti != Constants.FlagGestLotti.NonGestiti && Articolo?.GesLotti == true;
            }
        }

        /// <summary>
        /// Same three-part rule as GesLotti, using the serial-number option and the article's
        /// GesMatr flag.
        /// </summary>
        public bool GesMatr
        {
            get
            {
                return this.PlusClickedCommand != null && Application.Current.Options.GestMatr != Constants.FlagGestMatr.NonGestiti && Articolo?.GesMatr == true;
            }
        }        

        public ArticoloUltVen ArticoloUltVen
        {
            // Reading this can trigger the frequency lookup, and it never yields null.
            get { return this.articoloUltVen.Value; }
        }

        #endregion Proprietà

        #region Command

        /// <summary>
        /// Assigned once by the constructor, except ShowPromoDetailsCommand, which has a public
        /// setter for callers to assign.
        /// </summary>
        public ICommand HeaderDoubleClickedCommand { get; private set; }
        public ICommand PlusClickedCommand { get; private set; }

        public ICommand ShowProductListiniCommand { get; private set; }

        public ICommand ShowProductDetailsCommand { get; private set; }
        public ICommand ShowPromoDetailsCommand { get; set; }        

        #endregion Command


        #region Override

        /// <summary>
        /// Raising "Articolo" or "Promo" re-raises the derived properties. Those inner
        /// notifications come back through this method with other names, which do not match the
        /// check, so there is no recursion.
        /// </summary>
        protected override void OnPropertyChanged(System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if(e.PropertyName == "Articolo" || e.PropertyName == "Promo")
            {
                this.NotifyPropertyChanged(() => this.Cod);
                this.NotifyPropertyChanged(() => this.Des);
                this.NotifyPropertyChanged(() => this.Esaur);
                this.NotifyPropertyChanged(() => this.InCart);
                this.NotifyPropertyChanged(() => this.CodAlt);                
                this.NotifyPropertyChanged(() => this.DispEffettiva);                
                this.NotifyPropertyChanged(() => this.InPromo);                
                this.NotifyPropertyChanged(() => this.NomeImmagine);                
            }
        }

        #endregion Override
    }
}
