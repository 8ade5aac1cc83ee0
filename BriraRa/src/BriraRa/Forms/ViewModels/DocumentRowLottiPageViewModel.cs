/*
 * Builds the lot list for one document row. A background query fetches the article's lots,
 * filtered by text, stock and validity. The results are merged with a dictionary of every lot the
 * page has shown or loaded from the row. That dictionary, not the visible list, gives the assigned
 * total and the edited lots, so a quantity typed for a lot survives later searches that leave it
 * out. Each new search cancels the one before, and only the latest replaces the list or the error.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using One.Core.Data;
using One.ViewModels;
using BriraRa.Constants;
using BriraRa.Entities;
using BriraRa.Repositories;
using BriraRa.Searches;
using Xamarin.Forms;

namespace BriraRa.Forms.ViewModels
{
    /// <summary>
    /// The lots of a row's article, searched by code or description, with the quantity the user
    /// gives each one. Quantities typed for a lot are kept when a new search leaves it out, and
    /// the lots already on the row start with their quantities.
    /// </summary>
    public class DocumentRowLottiPageViewModel : ViewModel
    {
        private DocRig docRig;
        private Lazy<ProgrLotto[]> progrLotti;
        /// <summary>
        /// Keyed by lot code ignoring case; it holds every lot ever shown, each view model kept
        /// with its Qta for the page's lifetime.
        /// </summary>
        private Dictionary<string, ArticoloLottoViewModel> lotti = new Dictionary<string, ArticoloLottoViewModel>(StringComparer.OrdinalIgnoreCase);
        private ObservableCollection<ArticoloLottoViewModel> articoliLotti = new ObservableCollection<ArticoloLottoViewModel>();
        /// <summary>
        /// Belongs to the latest search; cancelling it tells an earlier search to drop its result.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource;
        private string errorMessage = "";

        public DocumentRowLottiPageViewModel(DocRig docRig, List<DocRigDetViewModel> docRigDets)
        {
            this.docRig = docRig;
            // The row's stock by lot and warehouse is read once, by the first search, for every
            // search of the page; a failed read is tried again by the next search.
            progrLotti = new Lazy<ProgrLotto[]>(() => new ProgrLottiRepository(Application.Current.One).GetEsisOrDispEffettiva(
                docRig.Key.Az, docRig.DocTipo, docRig.CodArt, App.Current.GetDispCodMags(docRig.Documento)), LazyThreadSafetyMode.PublicationOnly);
            // Details without a lot code are skipped; the others start in the dictionary with the
            // quantity already on the row.
            foreach (var docRigDet in docRigDets.Where(item => !string.IsNullOrEmpty(item.DocRigDet.CodLotto)))
            {
                AddLotto(new ArticoloLottoViewModel(docRigDet.DocRigDet.CodLotto, "", docRigDet.DocRigDet.CodUm, docRigDet.DataScadLotto, docRigDet.EsisLotto, docRigDet.DocRigDet.Qta));
            }

            // The first search runs unawaited with empty text and the saved filters; a failure
            // shows up in ErrorMessage rather than as an exception.
            _ = ReadLottiByDisp("", ShowOnlyAvailable, ShowOnlyValid);
        }

        public ObservableCollection<ArticoloLottoViewModel> ArticoliLotti
        {
            get => articoliLotti;
            private set => SetAndNotifyIfChanged(ref articoliLotti, value);
        }

        /// <summary>
        /// Taken from the dictionary, so lots hidden by the current search still count when their
        /// quantity is not 0.
        /// </summary>
        public List<ArticoloLottoViewModel> EditedArticoliLotti => lotti.Values.Where(item => item.Qta != 0).ToList();

        public SearchMode SearchMode
        {
            // A stored preference of 0 means StartWith, and any other value means Contains.
            get => Application.Current.UserPreferences.LottiSearchMode == 0 ? SearchMode.StartWith : SearchMode.Contains;
            set
            {
                Application.Current.UserPreferences.LottiSearchMode = value == SearchMode.StartWith ? 0 : 1;
                NotifyPropertyChanged();
            }
        }

        public bool ShowOnlyAvailable => Application.Current.UserPreferences.LottiSearchOnlyAvailable;

        public bool ShowOnlyValid => Application.Current.UserPreferences.LottiSearchOnlyValid;

        public decimal QtaAssegnata => lotti.Values.Sum(item => item.Qta);

        /// <summary>
        /// For example "4 / 10" when lots for 4 of the row's 10 pieces are given.
        /// </summary>
        public string LottiAssegnatiDes => $"{QtaAssegnata.ToString(Application.Current.QtyDisplayFormat)} / {docRig.Qta.ToString(Application.Current.QtyDisplayFormat)}";

        /// <summary>
        /// Green only on an exact match: 4 / 10 and 12 / 10 are both orange red.
        /// </summary>
        public Color LottiAssegnatiColor => QtaAssegnata == docRig.Qta ? Color.Green : Color.OrangeRed;

        public string ErrorMessage
        {
            get => errorMessage;
            private set
            {
                if (SetAndNotifyIfChanged(ref errorMessage, value))
                    NotifyPropertyChanged(() => HasErrors);
            }
        }

        public bool HasErrors => !string.IsNullOrEmpty(errorMessage);

        /// <summary>
        /// Lists the article's lots whose code or description matches the text, with their stock
        /// in the warehouses the document shows; the filters are kept for the next search.
        /// </summary>
        public async Task ReadLottiByDisp(string text, bool onlyAvailable, bool onlyValid)
        {
            // The filters are stored before the search, so ShowOnlyAvailable and ShowOnlyValid
            // return them from now on.
            Application.Current.UserPreferences.LottiSearchOnlyAvailable = onlyAvailable;
            Application.Current.UserPreferences.LottiSearchOnlyValid = onlyValid;

            // Cancelling the previous token makes any search still running drop its result at the
            // check after the query.
            cancellationTokenSource?.Cancel();
            cancellationTokenSource = new CancellationTokenSource();
            var cancel = cancellationTokenSource.Token;
            var searchText = (text ?? "").Trim();
            var startWith = SearchMode == SearchMode.StartWith;

            using (BeginOperation())
            {
                try
                {
                    var result = await Task.Run(() =>
                    {
                        // The first search reads the stock here, on the worker thread; later
                        // searches reuse it.
                        var progrLotti = this.progrLotti.Value;
                        var options = new SearchArticoliLottiOptions
                        {
                            OnlyAvailable = onlyAvailable,
                            OnlyValid = onlyValid,
                            CodMagsDisp = progrLotti.Select(item => item.Key.CodMag).Distinct().ToList()
                        };

                        var codArt = docRig.CodArt;
                        // The article filter always applies; an empty text lists all of its lots.
                        var filter = PredicateBuilder.True<ArticoloLotto>().And(item => item.Key.CodArt == codArt);
                        if (searchText.Length > 0)
                        {
                            if (startWith)
                                filter = filter.And(item => item.Key.Cod.StartsWith(searchText) || item.Des.StartsWith(searchText));
                            else
                                filter = filter.And(item => item.Key.Cod.Contains(searchText) || item.Des.Contains(searchText));
                        }

                        var items = new List<ArticoloLottoViewModel>();
                        foreach (var articoloLotto in new ArticoliLottiRepository(Application.Current.One).GetAll(filter, cancel, options))
                        {
                            // A lot with stock in several warehouses comes back once per warehouse.
                            if (items.Any(item => string.Compare(item.Cod, articoloLotto.Key.Cod, true) == 0))
                                continue;
                            // A lot already known is reused, which keeps the quantity typed for
                            // it.
                            if (lotti.TryGetValue(articoloLotto.Key.Cod, out var known))
                            {
                                items.Add(known);
                                continue;
                            }
                            // A lot's stock is summed over warehouses: 3 in one and 5 in another
                            // give 8.
                            var esis = progrLotti.Where(item => string.Compare(item.Key.CodLotto, articoloLotto.Key.Cod, true) == 0).Sum(item => item.Esis);
                            // A lot seen for the first time starts at quantity 0 in the row's
                            // unit.
                            items.Add(new ArticoloLottoViewModel(articoloLotto, docRig.CodUm, 0, esis));
                        }
                        return items;
                    }, cancel);

                    // A newer search has started and its result takes over, so this one is
                    // dropped.
                    if (cancel.IsCancellationRequested)
                        return;

                    // Adding lots only after the check keeps a dropped search out of the
                    // dictionary; known codes are skipped.
                    foreach (var item in result)
                        AddLotto(item);
                    ArticoliLotti = new ObservableCollection<ArticoloLottoViewModel>(result);
                    ErrorMessage = "";
                }
                catch (OperationCanceledException)
                {
                }
                catch (Exception ex)
                {
                    ErrorMessage = ex.Message;
                }
            }
        }

        private void AddLotto(ArticoloLottoViewModel lotto)
        {
            // The first view model for a code wins, and its handler is attached only once.
            if (!lotti.ContainsKey(lotto.Cod))
            {
                lotti.Add(lotto.Cod, lotto);
                lotto.PropertyChanged += Lotto_PropertyChanged;
            }
        }

        private void Lotto_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only quantity changes move the assigned total and its colour.
            if (e.PropertyName == nameof(ArticoloLottoViewModel.Qta))
            {
                NotifyPropertyChanged(() => LottiAssegnatiDes);
                NotifyPropertyChanged(() => LottiAssegnatiColor);
            }
        }
    }
}
