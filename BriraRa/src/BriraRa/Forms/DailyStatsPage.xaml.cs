/*
 * Shows activity counts in two table sections, one for today and one for the span from the
 * profile's DataFineTurno up to the end of today, with DailyStatsViewModel's DayActivity and
 * WorkShiftActivity as the data. The constructor sets padding and image sizes, titles the second
 * section and removes cells the current permissions do not allow. It then subscribes to both
 * activity objects and refreshes the data on first appearing. The two PropertyChanged handlers
 * make a cell tappable, and show its image, only while its count is above zero. Each tap handler
 * builds a document or Chiamata browser view model with a date range and pushes the matching
 * browser page.
 */
using One.Forms;
using BriraRa.Forms.ViewModels;
using BriraRa.Repositories;
using System;
using System.ComponentModel;
using System.Linq;
using LorleTec.Core.Data;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BriraRa.Forms
{
    /// <summary>
    /// Daily stat page.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DailyStatsPage : ContentPage
    {
        /// <summary>
        /// Assigned together with BindingContext at the end of the constructor; the property-change
        /// handlers, tap handlers and first-appearing callback all read counts through it.
        /// </summary>
        DailyStatsViewModel viewModel;

        /// <summary>
        /// Each ViewCell is paired with the Image declared after it: the image's visibility and the
        /// cell's Tapped subscription change together, driven by one count property.
        /// </summary>
        TableSection tableSectionToday;
        ViewCell today;
        Image imageForward1;
        ViewCell todaySospesi;
        Image imageForwardTodaySospesi;
        ViewCell todayChiamate;
        Image imageForwardTodayChiam;
        ViewCell todayAltriDoc;
        Image imageForwardTodayAltriDoc;
        TableSection tableSectionWorkShift;
        ViewCell workShift;
        Image imageForward2;
        ViewCell workShiftSospesi;
        Image imageForwardWorkShiftSospesi;
        ViewCell workShiftChiamate;
        Image imageForwardWorkShiftChiam;
        ViewCell workShiftAltriDoc;
        Image imageForwardWorkShiftAltriDoc;

        /// <summary>
        /// Create the daily stat page.
        /// </summary>
        public DailyStatsPage()
        {
            InitializeComponent();

            // The default branch covers Android and any platform not listed; only iOS gets the
            // extra top padding of 20.
            switch (Device.RuntimePlatform)
            {
                case Device.UWP:
                case Device.WPF:
                    Padding = new Thickness(10, 0, 10, 0);
                    break;

                case Device.iOS:
                    Padding = new Thickness(10, 20, 10, 0);
                    break;

                default: // Device.Android
                    Padding = new Thickness(10, 0, 10, 0);
                    break;
            }

            // The same small named size is applied as HeightRequest to all eight images so the
            // rows line up.
            var imageSize = Device.GetNamedSize(NamedSize.Small, typeof(Image));
            imageForward1.HeightRequest = imageSize;
            imageForwardTodaySospesi.HeightRequest = imageSize;
            imageForwardTodayChiam.HeightRequest = imageSize;
            imageForwardTodayAltriDoc.HeightRequest = imageSize;
            imageForward2.HeightRequest = imageSize;
            imageForwardWorkShiftSospesi.HeightRequest = imageSize;
            imageForwardWorkShiftChiam.HeightRequest = imageSize;
            imageForwardWorkShiftAltriDoc.HeightRequest = imageSize;

            // A DataFineTurno in year 1900 or earlier gives a title with no date; otherwise the
            // date is shown in short date format through the ":d" specifier.
            if (Application.Current.CurrentProfile.TbAgente.DataFineTurno.Year <= 1900)
                tableSectionWorkShift.Title = $"Dall'inizio ad oggi";
            else
                tableSectionWorkShift.Title = $"Dall'ultimo fine giornata del {Application.Current.CurrentProfile.TbAgente.DataFineTurno:d} ad oggi";

            // Removing the Chiamate cells from both sections means their Tapped handlers can never
            // be reached, even though the counts still raise PropertyChanged.
            if (!Application.Current.CanEditChiam)
            {
                tableSectionToday.Remove(todayChiamate);
                tableSectionWorkShift.Remove(workShiftChiamate);
            }
            // Same removal for the AltriDoc cells, keyed on CanEmitTvDocuments.
            if (!Application.Current.CanEmitTvDocuments)
            {
                tableSectionToday.Remove(todayAltriDoc);
                tableSectionWorkShift.Remove(workShiftAltriDoc);
            }

            var vm = new DailyStatsViewModel();
            // Subscribing before RefreshData runs ensures the counts set by the first refresh
            // already update cells and images.
            vm.DayActivity.PropertyChanged += DayActivity_PropertyChanged;
            vm.WorkShiftActivity.PropertyChanged += WorkShiftActivity_PropertyChanged;
            // The callback reads the viewModel field, not vm, so it needs that field assigned at
            // the end of this constructor before it runs. Any exception from the refresh is
            // reported through Messages.Error instead of escaping the async lambda.
            this.OnFirstAppearing(async page =>
            {
                try
                {
                    base.OnAppearing();
                    await viewModel.RefreshData();
                }
                catch (Exception ex)
                {
                    Application.Current.Messages.Error(ex);
                }
            });

            BindingContext = viewModel = vm;
        }

        /// <summary>
        /// Handles only the four count properties of WorkShiftActivity; any other property name
        /// falls through every branch and changes nothing.
        /// </summary>
        void WorkShiftActivity_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(viewModel.WorkShiftActivity.DocumentiEmessi))
            {
                // Unsubscribing first keeps at most one subscription per cell; removing a handler
                // that is not attached does nothing. Without this, every update with a positive
                // count would add another handler, and one tap would push several pages.
                workShift.Tapped -= WorkShiftDocsElement_Tapped;
                // A count of zero, or a negative one, leaves the cell with no handler and hides
                // its image, so tapping an empty row does nothing.
                if (viewModel.WorkShiftActivity.DocumentiEmessi > 0)
                {
                    workShift.Tapped += WorkShiftDocsElement_Tapped;
                    imageForward2.IsVisible = true;
                }
                else
                {
                    imageForward2.IsVisible = false;
                }

                // Each branch returns after it matches because a notification carries a single
                // property name.
                return;
            }

            if (e.PropertyName == nameof(viewModel.WorkShiftActivity.DocumentiSospesi))
            {
                workShiftSospesi.Tapped -= WorkShiftDocsSospesiElement_Tapped;
                if (viewModel.WorkShiftActivity.DocumentiSospesi > 0)
                {
                    workShiftSospesi.Tapped += WorkShiftDocsSospesiElement_Tapped;
                    imageForwardWorkShiftSospesi.IsVisible = true;
                }
                else
                {
                    imageForwardWorkShiftSospesi.IsVisible = false;
                }

                return;
            }

            if (e.PropertyName == nameof(viewModel.WorkShiftActivity.Chiamate))
            {
                workShiftChiamate.Tapped -= WorkShiftChiamate_Tapped;
                if (viewModel.WorkShiftActivity.Chiamate > 0)
                {
                    workShiftChiamate.Tapped += WorkShiftChiamate_Tapped;
                    imageForwardWorkShiftChiam.IsVisible = true;
                }
                else
                {
                    imageForwardWorkShiftChiam.IsVisible = false;
                }

                return;
            }

            if (e.PropertyName == nameof(viewModel.WorkShiftActivity.AltriDocumentiEmessi))
            {
                workShiftAltriDoc.Tapped -= WorkShiftAltriDocsElement_Tapped;
                if (viewModel.WorkShiftActivity.AltriDocumentiEmessi > 0)
                {
                    workShiftAltriDoc.Tapped += WorkShiftAltriDocsElement_Tapped;
                    imageForwardWorkShiftAltriDoc.IsVisible = true;
                }
                else
                {
                    imageForwardWorkShiftAltriDoc.IsVisible = false;
                }
            }
        }

        /// <summary>
        /// Same pattern as the work-shift handler, applied to the DayActivity counts and the today
        /// cells.
        /// </summary>
        void DayActivity_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(viewModel.DayActivity.DocumentiEmessi))
            {
                today.Tapped -= TodayDocsElement_Tapped;
                if (viewModel.DayActivity.DocumentiEmessi > 0)
                {
                    today.Tapped += TodayDocsElement_Tapped;
                    imageForward1.IsVisible = true;
                }
                else
                {
                    imageForward1.IsVisible = false;
                }

                return;
            }

            if (e.PropertyName == nameof(viewModel.DayActivity.DocumentiSospesi))
            {
                todaySospesi.Tapped -= TodayDocsSospesiElement_Tapped;
                if (viewModel.DayActivity.DocumentiSospesi > 0)
                {
                    todaySospesi.Tapped += TodayDocsSospesiElement_Tapped;
                    imageForwardTodaySospesi.IsVisible = true;
                }
                else
                {
                    imageForwardTodaySospesi.IsVisible = false;
                }

                return;
            }

            if (e.PropertyName == nameof(viewModel.DayActivity.Chiamate))
            {
                todayChiamate.Tapped -= TodayChiamate_Tapped;
                if (viewModel.DayActivity.Chiamate > 0)
                {
                    todayChiamate.Tapped += TodayChiamate_Tapped;
                    imageForwardTodayChiam.IsVisible = true;
                }
                else
                {
                    imageForwardTodayChiam.IsVisible = false;
                }

                return;
            }

            if (e.PropertyName == nameof(viewModel.DayActivity.AltriDocumentiEmessi))
            {
                todayAltriDoc.Tapped -= TodayAltriDocsElement_Tapped;
                if (viewModel.DayActivity.AltriDocumentiEmessi > 0)
                {
                    todayAltriDoc.Tapped += TodayAltriDocsElement_Tapped;
                    imageForwardTodayAltriDoc.IsVisible = true;
                }
                else
                {
                    imageForwardTodayAltriDoc.IsVisible = false;
                }
            }
        }

        /// <summary>
        /// Opens the document browser filtered by Sospesi over today, with no Tipo set.
        /// </summary>
        async void TodayDocsSospesiElement_Tapped(object sender, EventArgs e)
        {
            try
            {
                var daData = DateTime.Now.Date;
                // DateTime.Now.Date is today at midnight; adding one day and subtracting one
                // second gives 23:59:59 of the same day.
                var aData = daData.AddDays(1).AddSeconds(-1);

                var vm = new DocumentBrowserViewModel(Navigation);
                // The filter bounds cover the whole of today.
                vm.DocumentBrowserFilterViewModel.DaData = daData;
                vm.DocumentBrowserFilterViewModel.AData = aData;
                vm.DocumentBrowserFilterViewModel.Sospesi = true;

                await ShowDocumentsBrowserPage(vm);

            }
            catch (Exception ex)
            {
                Application.Current.Messages.Error(ex);
            }

        }

        async void TodayDocsElement_Tapped(object sender, EventArgs e)
        {

            try
            {
                var daData = DateTime.Now.Date;
                var aData = daData.AddDays(1).AddSeconds(-1);

                var vm = new DocumentBrowserViewModel(Navigation);
                vm.DocumentBrowserFilterViewModel.DaData = daData;
                vm.DocumentBrowserFilterViewModel.AData = aData;
                // GetFirstDocTipo queries the same range again; when no matching type exists, Tipo
                // becomes an empty string.
                vm.DocumentBrowserFilterViewModel.Tipo = this.GetFirstDocTipo(vm.DocumentBrowserFilterViewModel.DaData, vm.DocumentBrowserFilterViewModel.AData);

                await ShowDocumentsBrowserOrTypeListPage(vm);
            }
            catch (Exception ex)
            {
                Application.Current.Messages.Error(ex);
            }
        }

        async void TodayAltriDocsElement_Tapped(object sender, EventArgs e)
        {
            try
            {
                var daData = DateTime.Now.Date;
                var aData = daData.AddDays(1).AddSeconds(-1);

                var vm = new DocumentBrowserViewModel(Navigation);
                vm.DocumentBrowserFilterViewModel.DaData = daData;
                vm.DocumentBrowserFilterViewModel.AData = aData;
                // Same as the today documents tap, but Tipo comes from the first type whose
                // DocTipo is "MM".
                vm.DocumentBrowserFilterViewModel.Tipo = this.GetFirstAltroDocTipo(vm.DocumentBrowserFilterViewModel.DaData, vm.DocumentBrowserFilterViewModel.AData);

                await ShowDocumentsBrowserOrTypeListPage(vm);
            }
            catch (Exception ex)
            {
                Application.Current.Messages.Error(ex);
            }
        }

        /// <summary>
        /// Picks, among the distinct types DocTesRepository reports for the range, the first whose
        /// DocTipo equals "MM" ignoring case. It returns that entry's Key.Cod, or an empty string
        /// when none match.
        /// </summary>
        string GetFirstAltroDocTipo(DateTime daData, DateTime aData)
        {
            var repository = new DocTesRepository(Application.Current.One);
            var firstDocType = repository.GetDistinctTbDocTipi(daData, aData, null)
                .Where(item => string.Compare(item.DocTipo, "MM", true) == 0)
                .FirstOrDefault();

            return firstDocType?.Key.Cod ?? "";
        }

        /// <summary>
        /// Mirror of GetFirstAltroDocTipo: takes the first type whose DocTipo is anything other
        /// than "MM" ignoring case, again with an empty string when none match.
        /// </summary>
        string GetFirstDocTipo(DateTime daData, DateTime aData)
        {
            var repository = new DocTesRepository(Application.Current.One);
            var firstDocType = repository.GetDistinctTbDocTipi(daData, aData, null)
                .Where(item => string.Compare(item.DocTipo, "MM", true) != 0)
                .FirstOrDefault();

            return firstDocType?.Key.Cod ?? "";
        }

        async void TodayChiamate_Tapped(object sender, EventArgs e)
        {
            try
            {
                var daData = DateTime.Now.Date;
                var aData = daData.AddDays(1).AddSeconds(-1);

                // The Chiamata browser filter gets only the date range of today; no type or status
                // is set.
                var vm = new ChiamataBrowserPageViewModel(Navigation, true);
                vm.ChiamataBrowserFilterViewModel.DaData = daData;
                vm.ChiamataBrowserFilterViewModel.AData = aData;

                await ShowChiamateBrowserPage(vm);

            }
            catch (Exception ex)
            {
                Application.Current.Messages.Error(ex);
            }
        }

        async void WorkShiftDocsSospesiElement_Tapped(object sender, EventArgs e)
        {
            try
            {
                // DataFineTurno is used as the start exactly as stored, with no substitute for a
                // minimum value.
                var daData = Application.Current.CurrentProfile.TbAgente.DataFineTurno;
                var aData = DateTime.Now.Date.AddDays(1).AddSeconds(-1);
                var vm = new DocumentBrowserViewModel(Navigation);
                vm.DocumentBrowserFilterViewModel.DaData = daData;
                vm.DocumentBrowserFilterViewModel.AData = aData;
                vm.DocumentBrowserFilterViewModel.Sospesi = true;

                await ShowDocumentsBrowserPage(vm);
            }
            catch (Exception ex)
            {
                Application.Current.Messages.Error(ex);
            }
        }

        async void WorkShiftDocsElement_Tapped(object sender, EventArgs e)
        {
            try
            {
                var daData = Application.Current.CurrentProfile.TbAgente.DataFineTurno;
                // A DataFineTurno at or below SqlLiterals.SqlDateMin would otherwise start the
                // range at that minimum. The substitute starts it at midnight one year before
                // today, so the range spans one year plus today.
                if (daData <= SqlLiterals.SqlDateMin)
                    daData = DateTime.Now.Date.AddYears(-1);
                // The end bound is the last second of today, the same as in the today handlers.
                var aData = DateTime.Now.Date.AddDays(1).AddSeconds(-1);

                var vm = new DocumentBrowserViewModel(Navigation);
                vm.DocumentBrowserFilterViewModel.DaData = daData;
                vm.DocumentBrowserFilterViewModel.AData = aData;

                await ShowDocumentsBrowserOrTypeListPage(vm);
            }
            catch (Exception ex)
            {
                Application.Current.Messages.Error(ex);
            }
        }

        async void WorkShiftAltriDocsElement_Tapped(object sender, EventArgs e)
        {
            try
            {
                var daData = Application.Current.CurrentProfile.TbAgente.DataFineTurno;
                if (daData <= SqlLiterals.SqlDateMin)
                    daData = DateTime.Now.Date.AddYears(-1);
                var aData = DateTime.Now.Date.AddDays(1).AddSeconds(-1);

                var vm = new DocumentBrowserViewModel(Navigation);
                vm.DocumentBrowserFilterViewModel.DaData = daData;
                vm.DocumentBrowserFilterViewModel.AData = aData;
                // Tipo is chosen from types found between the possibly substituted start and the
                // end of today, so the lookup and the filter share one range.
                vm.DocumentBrowserFilterViewModel.Tipo = this.GetFirstAltroDocTipo(vm.DocumentBrowserFilterViewModel.DaData, vm.DocumentBrowserFilterViewModel.AData);

                await ShowDocumentsBrowserOrTypeListPage(vm);
            }
            catch (Exception ex)
            {
                Application.Current.Messages.Error(ex);
            }
        }

        async void WorkShiftChiamate_Tapped(object sender, EventArgs e)
        {
            try
            {
                // Like the work-shift Sospesi tap, this uses DataFineTurno unchanged as the start
                // of the Chiamate range.
                var daData = Application.Current.CurrentProfile.TbAgente.DataFineTurno;
                var aData = DateTime.Now.Date.AddDays(1).AddSeconds(-1);

                var vm = new ChiamataBrowserPageViewModel(Navigation, true);
                vm.ChiamataBrowserFilterViewModel.DaData = daData;
                vm.ChiamataBrowserFilterViewModel.AData = aData;

                await ShowChiamateBrowserPage(vm);

            }
            catch (Exception ex)
            {
                Application.Current.Messages.Error(ex);
            }
        }

        /// <summary>
        /// Pushes the page that DocumentPage.CreateSelectDocumentPage builds from the prepared view
        /// model, titled "Documenti"; the filter must be set before this call.
        /// </summary>
        async System.Threading.Tasks.Task ShowDocumentsBrowserOrTypeListPage(DocumentBrowserViewModel docBrowserViewModel)
        {
            await Navigation.PushAsync(DocumentPage.CreateSelectDocumentPage(Navigation, docBrowserViewModel, "Documenti"));
        }

        /// <summary>
        /// Body is identical to ShowDocumentsBrowserOrTypeListPage: same factory, same title.
        /// </summary>
        async System.Threading.Tasks.Task ShowDocumentsBrowserPage(DocumentBrowserViewModel docBrowserViewModel)
        {
            await Navigation.PushAsync(DocumentPage.CreateSelectDocumentPage(Navigation, docBrowserViewModel, "Documenti"));
        }

        /// <summary>
        /// Pushes the page built by ChiamataBrowserPage.CreateSelectChiamataPage, titled
        /// "Chiamate"; exceptions from the push reach the calling tap handler's catch.
        /// </summary>
        async System.Threading.Tasks.Task ShowChiamateBrowserPage(ChiamataBrowserPageViewModel chiamBrowserPageViewModel)
        {
            await Navigation.PushAsync(ChiamataBrowserPage.CreateSelectChiamataPage(Navigation, chiamBrowserPageViewModel, "Chiamate"));
        }
    }
}
