/*
 * Drives the demo app through whole jobs as a user would: customers and leads, catalogue and
 * promotions, collections, agenda, service calls, equipment, statistics, a payment-term picker,
 * home widgets, the input popup, help, and backup. JobsApp holds the steps these jobs share. Each
 * page read or action goes through DroidDevice.OnMain. Dialog waits for the newest open
 * FormsDialog and presses one of its buttons. Eventually polls a condition on the main thread
 * until it holds or a time limit runs out. Every class joins the "Device" collection, so xUnit
 * runs them one after another on the one shared app.
 */
using BriraRa.Forms.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using BriraRa.Entities;
using BriraRa.Forms;
using BriraRa.Forms.Commands;
using BriraRa.Repositories;
using BriraRa.Searches;
using BriraRa.Constants;

namespace BriraRa.Tests;

/// <summary>
/// The taps, dialogs and waits of the job tests on the demo app (DemoApp).
/// </summary>
static class JobsApp
{
    /// <summary>The navigation of the app's pages, as its view models get it.</summary>
    public static INavigation Navigation() => DroidDevice.OnMain(() => BriraRa.Forms.App.Navigation);

    /// <summary>Taps the toolbar item of the page that has this text.</summary>
    public static void Tap(Page page, string text) =>
        DroidDevice.OnMain(() => ((IMenuItemController)page.ToolbarItems.Single(item => item.Text == text)).Activate());

    /// <summary>The message of the dialog the app shows, closed with its button.</summary>
    public static string Dialog(string button)
    {
        // Waits until a dialog is open and works on the most recent one. The button is pressed on
        // the main thread, and the dialog's message is returned for assertions, or its title when
        // it has no message.
        Eventually(() => FormsDialog.Open.Count > 0);
        var dialog = FormsDialog.Open.Last();
        DroidDevice.OnMain(() => dialog.Press(button));
        return dialog.Message ?? dialog.Title;
    }

    /// <summary>Waits for a condition that the app reaches on its own threads.</summary>
    public static void Eventually(Func<bool> condition, int seconds = 10)
    {
        // The condition always runs on the main thread. The deadline is checked only after a false
        // result, so a condition that holds at once passes without waiting. A false condition is
        // retried every 50 ms, about 200 tries in the default 10 seconds, before the assertion
        // fails.
        var until = DateTime.Now.AddSeconds(seconds);
        while (!DroidDevice.OnMain(condition))
        {
            Assert.True(DateTime.Now < until, "the app did not get there in time");
            Thread.Sleep(50);
        }
    }
}

[Collection("Device")]
public class CustomerJobsTests : DemoAppTests
{
    [Fact]
    public void SearchingCustomersByNameListsTheMatchingOnes()
    {
        var navigation = JobsApp.Navigation();
        // The list view model is built on the main thread. Setting SearchText there starts a
        // search whose grouped results arrive later, hence the wait.
        var viewModel = DroidDevice.OnMain(() => new CustomerListPaneViewModel(navigation));

        DroidDevice.OnMain(() => viewModel.SearchOptions.SearchText = "verdi");

        JobsApp.Eventually(() => viewModel.Results.SelectMany(group => group).Any());
        // Exactly one customer, in whatever group, matches "verdi".
        Assert.Equal("Alimentari Verdi S.n.c.", Assert.Single(viewModel.Results.SelectMany(group => group)).Des);

        // A match on a delivery address still obeys the dues filter: Bar Centrale has nothing to collect.
        var search = new SearchAnagOptions { SearchText = "magazzino", FiltroScad = FiltroScad.SoloDaRiscuotere };
        Assert.Empty(new AnagRepository(app.One).GetAll(search));
    }

    [Fact]
    public void ACustomerWithoutItsRequiredNameIsRefusedThenCreatedAndEdited()
    {
        var navigation = JobsApp.Navigation();
        // A new customer with a temporary key in the profile's company, opened editable. Storing
        // it is left to the Confirm handler below, which the test subscribes itself.
        var page = DroidDevice.OnMain(() => new CustomerPage(new CustomerPageViewModel(navigation,
            new Anag(AnagKey.CreateNewTempKey(app.One.CodAz)) { CodAge = "1" }), allowEdit: true));
        page.Confirm += (s, e) => new AnagRepository(app.One).Create(page.ViewModel.Anag);

        JobsApp.Tap(page, "Salva");
        // The first save, with no company name, is refused with this message.
        Assert.Equal("Impossibile memorizzare l'anagrafica, Compilare la ragione sociale", JobsApp.Dialog("OK"));

        page.ViewModel.Anag.RagSoc = "Pasticceria Nuova";
        JobsApp.Tap(page, "Salva");
        // After the second save, exactly one customer matches "Pasticceria".
        var saved = Assert.Single(new AnagRepository(app.One).GetAll(new SearchAnagOptions { SearchText = "Pasticceria" }));

        // "Modifica" of the customer's sheet opens it editable; its save updates the stored customer.
        var details = DroidDevice.OnMain(() => new CustomerDetailsPage(saved));
        // The details page is pushed on the main thread, and the test thread waits for the push.
        DroidDevice.OnMain(() => navigation.PushAsync(details)).Wait();
        JobsApp.Tap(details, "Modifica");
        // "Modifica" opens a modal NavigationPage whose current page is the editable CustomerPage.
        // The modal stack is expected to be empty beforehand, so the new page is at index 0.
        JobsApp.Eventually(() => navigation.ModalStack.Count == 1);
        var edit = (CustomerPage)((NavigationPage)navigation.ModalStack[0]).CurrentPage;
        DroidDevice.OnMain(() => edit.ViewModel.Anag.Tel = "0471 123456");
        JobsApp.Tap(edit, "Salva");
        JobsApp.Eventually(() => navigation.ModalStack.Count == 0);
        // The phone number is checked in the store, not on the page.
        Assert.Equal("0471 123456", new AnagRepository(app.One).Read(saved.Key).Tel);

        // A second "Modifica" starts from the customer as saved, so its save keeps the first edit.
        JobsApp.Tap(details, "Modifica");
        JobsApp.Eventually(() => navigation.ModalStack.Count == 1);
        // The CustomerPage of the second edit is looked up again, since the first one has closed.
        edit = (CustomerPage)((NavigationPage)navigation.ModalStack[0]).CurrentPage;
        DroidDevice.OnMain(() => edit.ViewModel.Anag.Fax = "0471 654321");
        JobsApp.Tap(edit, "Salva");
        JobsApp.Eventually(() => navigation.ModalStack.Count == 0);
        var read = new AnagRepository(app.One).Read(saved.Key);
        Assert.Equal(("0471 123456", "0471 654321"), (read.Tel, read.Fax));
        // The details page is popped, so the navigation stack is left as the test found it.
        DroidDevice.OnMain(() => navigation.PopAsync()).Wait();
    }

    [Fact]
    public void ALeadIsCreatedWithItsDescriptionAndFoundAmongTheCustomers()
    {
        var navigation = JobsApp.Navigation();
        // A lead of the mobile contact type for agent "1". The same object is given to the page
        // and created by the Confirm handler, so the description set on it below is what gets
        // stored.
        var lead = new Contatto(ContattoKey.CreateNewTempKey(app.One.CodAz)) { Tipo = BriraRa.Constants.TipiContatto.Mobile.GetDbCod(), CodAge = "1" };
        var page = DroidDevice.OnMain(() => new ContactInfoPage(new ContactPageViewModel(navigation, lead) { IsEditable = true, IsFullyEditable = true }));
        page.Confirm += (s, e) => new ContattiRepository(app.One).Create(lead);

        JobsApp.Tap(page, "Salva");
        // Saving without a description is refused with this message.
        Assert.Equal("Impossibile memorizzare un contatto senza descrizione", JobsApp.Dialog("OK"));
        lead.Des = "Gelateria Polo";
        JobsApp.Tap(page, "Salva");

        // The stored lead is then looked up through the customers list, where a search for "polo"
        // must find exactly it.
        var list = DroidDevice.OnMain(() => new CustomerListPaneViewModel(navigation));
        DroidDevice.OnMain(() => list.SearchOptions.SearchText = "polo");
        JobsApp.Eventually(() => list.Results.SelectMany(group => group).Any());
        Assert.Equal("Gelateria Polo", Assert.Single(list.Results.SelectMany(group => group)).Des);
    }
}

[Collection("Device")]
public class CatalogueJobsTests : DemoAppTests
{
    [Fact]
    public void ArticlesAreFoundByTextAndByBarcodeAndAnUnknownBarcodeFindsNone()
    {
        var navigation = JobsApp.Navigation();
        // The catalogue is opened with no document. Each read hands back a task that the test
        // thread waits on.
        var catalogue = DroidDevice.OnMain(() => new ProductListPageViewModel(navigation, false));

        DroidDevice.OnMain(() => catalogue.ReadAllArticoliBySearchText("acqua")).Wait();
        Assert.Equal("ACQ05", Assert.Single(catalogue.Articoli).Articolo.Key.Cod);

        // This barcode matches exactly one article, CAFFE1.
        DroidDevice.OnMain(() => catalogue.ReadAllArticoliByBarcodeText("8001234567890")).Wait();
        Assert.Equal("CAFFE1", Assert.Single(catalogue.Articoli).Articolo.Key.Cod);

        DroidDevice.OnMain(() => catalogue.ReadAllArticoliByBarcodeText("8009999999999")).Wait();
        // A barcode that matches nothing leaves the list empty, with this placeholder text.
        Assert.True(catalogue.IsEmpty);
        Assert.Equal("Nessun articolo visualizzato", catalogue.IsEmptyText);

        // A GS1-128 barcode that ends with a three- or a four-digit identifier is read whole.
        foreach (var code in new[] { "0108001234567890" + "242123456", "0108001234567890" + "8005000150" })
        {
            // Each code is AI 01 with a 14-digit GTIN, followed by AI 242 (a three-digit
            // identifier) or AI 8005 (a four-digit one). Codes.Barcode must then hold the whole
            // scanned string.
            DroidDevice.OnMain(() => catalogue.ReadAllArticoliByBarcodeText(code)).Wait();
            Assert.Equal(code, LorleTec.Core.Utils.Barcode.Codes.Barcode);
        }
        // Unescaped, an FNC1 that opens the scan or ends the lot is passed over.
        const char fnc1 = (char)29;
        // FNC1 is the GS control character, 29. The scan opens with one, then AI 01 with its GTIN
        // and AI 10 with the lot L2411. Another FNC1 ends the variable-length lot, and AI 17
        // carries 261231, read as 31 December 2026.
        Assert.True(LorleTec.Core.Utils.Barcode.Codes.ParseBarcodeUnescaped(fnc1 + "0108001234567890" + "10L2411" + fnc1 + "17261231", "C", 1, "OC", "EAN128", false));
        // The parser leaves its results in static members of Codes, read right after the call.
        Assert.Equal(("L2411", new DateTime(2026, 12, 31)), (LorleTec.Core.Utils.Barcode.Codes.Lotto, LorleTec.Core.Utils.Barcode.Codes.DataScad));
    }

    [Fact]
    public void ANetPricePromotionIsAddedToAnOrderFromItsMinimumQuantity()
    {
        var navigation = JobsApp.Navigation();
        // An order is made and the catalogue is opened for it, so an added promotion lands among
        // that order's rows.
        var order = DroidDevice.OnMain(() => DocumentTests.NewDocument("OC", new AnagKey(1, "C", 1), navigation));
        var catalogue = DroidDevice.OnMain(() => new ProductListPageViewModel(navigation, order));
        DroidDevice.OnMain(() => catalogue.ReadAllArticoliBySearchText("CAFFE1")).Wait();
        var caffe = Assert.Single(catalogue.Articoli);

        // The command is cast to AsyncCommand so its Execute gives a task to wait on. It opens the
        // promotion popup, which is then read from the top of the popup stack.
        DroidDevice.OnMain(() => ((One.Forms.Commands.AsyncCommand<ArticoloViewModel>)caffe.ShowPromoDetailsCommand).Execute(caffe)).Wait();
        var promo = (PromoPageViewModel)((PromoPage)Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Last()).BindingContext;
        // The selected promotion is a net price of 15.90.
        Assert.Equal(15.9m, ((PromoPrezzoNettoViewModel)promo.SelectedPromo).PrzPromo);

        DroidDevice.OnMain(() => { promo.QtaPromo = 2; promo.AddPromoCommand.Execute(null); });
        // Two units are under the minimum of 6, so the add is refused with a dialog closed by
        // "Ok"; six units are then accepted.
        Assert.Equal("Promo non applicabile per quantità inferiori a 6", JobsApp.Dialog("Ok"));
        DroidDevice.OnMain(() => { promo.QtaPromo = 6; promo.AddPromoCommand.Execute(null); });

        var row = order.Doc.Rows.Single(item => item.CodArt == "CAFFE1");
        // The order's CAFFE1 row takes the promotion's price, the quantity 6 and the promotion
        // code INV01.
        Assert.Equal((15.9m, 6m, "INV01"), (row.Prz, row.Qta, row.PromoCod));
    }

    [Fact]
    public void AnExtraDiscountIsChargedOnceAndAKitAddsItsRowsForEachKit()
    {
        var navigation = JobsApp.Navigation();
        var order = DroidDevice.OnMain(() => DocumentTests.NewDocument("OC", new AnagKey(1, "C", 1), navigation));
        var catalogue = DroidDevice.OnMain(() => new ProductListPageViewModel(navigation, order));
        // Searches the article, opens its promotion popup and adds the promotion with this
        // quantity. It returns the popup's view model so the caller can check which promotion was
        // selected.
        PromoPageViewModel Promo(string codArt, decimal qta)
        {
            DroidDevice.OnMain(() => catalogue.ReadAllArticoliBySearchText(codArt)).Wait();
            var articolo = Assert.Single(catalogue.Articoli);
            DroidDevice.OnMain(() => ((One.Forms.Commands.AsyncCommand<ArticoloViewModel>)articolo.ShowPromoDetailsCommand).Execute(articolo)).Wait();
            var promo = (PromoPageViewModel)((PromoPage)Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Last()).BindingContext;
            DroidDevice.OnMain(() => { promo.QtaPromo = qta; promo.AddPromoCommand.Execute(null); });
            return promo;
        }

        // The sugar's list price 6,20 less the customer's 3 % and the promotion's extra 10 %.
        Assert.IsType<PromoExtraScontoViewModel>(Promo("ZUCC05", 10).SelectedPromo);
        // 6.20 less 3 % is 6.014, and less a further 10 % it is 5.4126, stored as 5.41.
        Assert.Equal(5.41m, order.Doc.Rows.Single(item => item.PromoCod == "EXT01" && item.CodArt == "ZUCC05").PrzNetto);

        Assert.IsType<PromoKitViewModel>(Promo("CAFM25", 2).SelectedPromo);
        // Only the kit's component rows (RigaCol above zero) are checked. For two kits they are 8
        // of CAFM25 and 2 of ZUCC05, so 4 and 1 a kit, each with its own price and first discount.
        Assert.Equal(new[] { ("CAFM25", 8m, 3.9m, 10m), ("ZUCC05", 2m, 6.2m, 5m) }, order.Doc.Rows
            .Where(item => item.PromoCod == "KIT01" && item.RigaCol > 0).Select(item => (item.CodArt, item.Qta, item.Prz, item.Sco1)));
    }
}

[Collection("Device")]
public class CustomerCareJobsTests : DemoAppTests
{
    /// <summary>
    /// Waits until the topmost Rg popup is of type T and returns it; the popup stack is read on the
    /// test thread after the wait.
    /// </summary>
    static T Popup<T>() where T : Rg.Plugins.Popup.Pages.PopupPage
    {
        JobsApp.Eventually(() => Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.LastOrDefault() is T);
        return (T)Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Last();
    }

    [Fact]
    public void ACollectionLargerThanTheOpenAmountIsRefusedAndARightOneIsTaken()
    {
        var navigation = JobsApp.Navigation();
        var anag = new AnagRepository(app.One).Read(new AnagKey(1, "C", 1));
        var summary = DroidDevice.OnMain(() => new BriraRa.ViewModels.ScadenSummaryViewModel(anag));
        // The summary of customer 1's dues is read before the list is built on it.
        DroidDevice.OnMain(() => summary.Read()).Wait();
        var list = DroidDevice.OnMain(() => new ScadenListViewModel(navigation, ScadenType.Tutte, summary, anag, null));
        // RegistraToolbarCommand is run before any collection is entered. After the save below,
        // the test waits for edit mode to end before running it again.
        DroidDevice.OnMain(() => list.RegistraToolbarCommand.Execute(null));
        var due = Assert.Single(list.DeadlineGroups.SelectMany(group => group));

        DroidDevice.OnMain(() => due.IncassoCommand.Execute(due));
        var collection = (PagRowPopupControllerViewModel)Popup<BriraRa.Forms.Views.PagRowPopupController>().BindingContext;
        // An amount 10 above the due's own is refused with a dialog, and the due's edited amount
        // stays 0.
        DroidDevice.OnMain(() => { collection.Pag = (due.Imp + 10).ToString(); collection.DoneCommand.Execute(null); });
        Assert.StartsWith("L'importo massimo che è possible incassare è pari a", JobsApp.Dialog("OK"));
        Assert.Equal(0m, due.EditedImpPag);

        DroidDevice.OnMain(() => { collection.Pag = "100"; collection.DoneCommand.Execute(null); });
        // 100 is accepted; the due's edited amount changes later, hence the wait.
        JobsApp.Eventually(() => due.EditedImpPag == 100m);

        // Saved ("Salva"): the payment is stored against its instalment.
        DroidDevice.OnMain(() => list.ChiusoToolbarCommand.Execute(null));
        // The stored payment is looked for among the payments of the due's instalment.
        JobsApp.Eventually(() => new ScadenPagRepository(app.One).GetAll(due.Scaden).Any(item => item.ImpPag == 100m));

        // Edited again, the saved payment taken back and the whole amount collected: spreading more adds nothing to it.
        JobsApp.Eventually(() => !list.ListIsInEditMode);
        DroidDevice.OnMain(() => list.RegistraToolbarCommand.Execute(null));
        // Removing the saved collection brings the edited amount back to 0.
        DroidDevice.OnMain(() => due.RemoveIncassoCommand.Execute(due));
        JobsApp.Eventually(() => due.EditedImpPag == 0m);
        DroidDevice.OnMain(() => due.IncassoCommand.Execute(due));
        collection = (PagRowPopupControllerViewModel)Popup<BriraRa.Forms.Views.PagRowPopupController>().BindingContext;
        // Done with no amount typed collects the whole due, as the wait below checks.
        DroidDevice.OnMain(() => collection.DoneCommand.Execute(null));
        JobsApp.Eventually(() => due.EditedImpPag == due.Imp);
        // Spreading another 50 over the list leaves the due at its full amount.
        DroidDevice.OnMain(() => list.RipartisciIncassoCommand.Execute(50m));
        Assert.Equal(due.Imp, due.EditedImpPag);
        DroidDevice.OnMain(() => list.RegistraToolbarCommand.Execute(null));
        // Running the command again raises a question, answered with "Si".
        JobsApp.Dialog("Si");

        // Payments not tied to an instalment reduce the open amount of their own company only.
        var documents = new DocTesRepository(app.One);
        // This is the open amount of customer C 2, with an empty destination, before the two
        // payments below.
        var open = documents.GetTotImportoDocumenti("C", 2, "");
        using (new One.Core.Data.TransactionScope())
        {
            // Two payments of customer 2 tied to no instalment (ScaNum and ScaRata 0): 20 for
            // company 1 and 50 for company 2.
            app.One.ExecuteNonQuery("INSERT INTO ScadenPag (Az, Anno, CodAge, Nr, Riga, Guid, AnaTipo, AnaCod, CodDest, ImpPag, ScaNum, ScaRata) VALUES (1, 2025, '1', 901, 1, lower(hex(randomblob(16))), 'C', 2, '', 20, 0, 0), (2, 2025, '1', 901, 1, lower(hex(randomblob(16))), 'C', 2, '', 50, 0, 0)");
            // Only company 1's 20 counts: an open amount of 500 would become 480, not 430.
            Assert.Equal(open - 20, documents.GetTotImportoDocumenti("C", 2, ""));
        }

        // Another customer's RD instalment due today is among the open ones, and a payment collected and saved on
        // its suspended delivery note shows on the note.
        var anag2 = new AnagRepository(app.One).Read(new AnagKey(1, "C", 2));
        var summary2 = DroidDevice.OnMain(() => new BriraRa.ViewModels.ScadenSummaryViewModel(anag2));
        DroidDevice.OnMain(() => summary2.Read()).Wait();
        // The customer's only due that lies in the future is moved to today in memory only, on the
        // very object the list will read.
        var today = summary2.Scadens.Single(item => item.DataScad > DateTime.Today);
        today.DataScad = DateTime.Today;
        var dues = DroidDevice.OnMain(() => new ScadenListViewModel(navigation, ScadenType.SoloScad, summary2, anag2, null));
        // The comparison is by reference: the due-only list must hold that same object.
        Assert.Contains(dues.DeadlineGroups.SelectMany(group => group), item => item.Scaden == today);

        // The list of suspended delivery notes holds a single note. A collection of 30 is entered
        // on it and saved through ChiusoToolbarCommand.
        var notes = DroidDevice.OnMain(() => new ScadenListViewModel(navigation, ScadenType.SoloDdtSosp, summary2, anag2, null));
        DroidDevice.OnMain(() => notes.RegistraToolbarCommand.Execute(null));
        var note = Assert.Single(notes.DeadlineGroups.SelectMany(group => group));
        DroidDevice.OnMain(() => note.IncassoCommand.Execute(note));
        collection = (PagRowPopupControllerViewModel)Popup<BriraRa.Forms.Views.PagRowPopupController>().BindingContext;
        DroidDevice.OnMain(() => { collection.Pag = "30"; collection.DoneCommand.Execute(null); });
        JobsApp.Eventually(() => note.EditedImpPag == 30m);
        DroidDevice.OnMain(() => notes.ChiusoToolbarCommand.Execute(null));
        // The saved payment must show up among the note document's payments.
        JobsApp.Eventually(() => note.Doc.ScadenPags.Any(item => item.ImpPag == 30m));
        // The note's amount is its total less its TotOmag.
        Assert.Equal(note.Doc.Totale - note.Doc.TotOmag, note.Imp);
    }

    [Fact]
    public void TheAgendaShowsTheActivitiesAndANewOneIsSavedIntoIt()
    {
        var navigation = JobsApp.Navigation();
        var agenda = DroidDevice.OnMain(() => new CrmSchedulePageViewModel(navigation));
        var day = DateTime.Today;
        // The view covers a week from today, and its task is waited on by the test thread.
        DroidDevice.OnMain(() => agenda.UpdateView(day, day.AddDays(7))).Wait();
        Assert.Contains(agenda.Events, item => item.Subject.Contains("Presentazione nuova miscela"));
        // Today's schedule, asked at four in the afternoon, holds none of tomorrow's activities.
        var today = new BriraRa.Forms.ViewModels.Widgets.TodayScheduleViewModel();
        // The schedule is updated as at 16:00 today.
        DroidDevice.OnMain(() => today.Update(day.AddHours(16))).Wait();
        Assert.DoesNotContain(today.Events, item => item.Subject.Contains("Richiamare per il listino hotel"));

        // A new activity is created at 15:00 today. The command pushes its edit page, which is
        // then read from the top of the stack.
        DroidDevice.OnMain(() => new EventNewCommand(navigation, agenda, day.AddHours(15)).Execute(null)).Wait();
        var page = (CrmScheduleEventEditPage)navigation.NavigationStack.Last();
        var activity = (CrmScheduleEventEditPageViewModel)page.BindingContext;
        // A description is set on the selected activity and saved, after which the edit page must
        // leave the stack.
        DroidDevice.OnMain(() => { activity.SelectedAttiv.Des = "Degustazione"; activity.SaveCommand.Execute(null); });
        JobsApp.Eventually(() => !(navigation.NavigationStack.Last() is CrmScheduleEventEditPage));

        DroidDevice.OnMain(() => agenda.UpdateView(day, day.AddDays(7))).Wait();
        // After a reload, the new activity is listed with its 15:00 start.
        Assert.Contains(agenda.Events, item => item.Subject.Contains("Degustazione") && item.StartTime == day.AddHours(15));
    }

    [Fact]
    public void AServiceCallIsCreatedForACustomerAndListed()
    {
        var navigation = JobsApp.Navigation();
        var anag = new AnagRepository(app.One).Read(new AnagKey(1, "C", 2));
        // The calls browser is opened for customer 2. Its select page is built on the main thread
        // only so the test can tap "Nuova Chiamata", which pushes a ChiamataPage.
        var calls = DroidDevice.OnMain(() => new ChiamataBrowserPageViewModel(navigation, true, anag));
        JobsApp.Tap(DroidDevice.OnMain(() => ChiamataBrowserPage.CreateSelectChiamataPage(navigation, calls, "Chiamate")), "Nuova Chiamata");
        JobsApp.Eventually(() => navigation.NavigationStack.LastOrDefault() is ChiamataPage);
        var call = (ChiamataPageViewModel)navigation.NavigationStack.Last().BindingContext;

        DroidDevice.OnMain(() => { call.Chiamata.Motivo = "Frigorifero rumoroso"; call.SaveCommand.Execute(null); });
        // Cancelling the save sheet saves nothing.
        JobsApp.Dialog("Annulla");
        // A save that does not happen cannot be waited for, so the test sleeps a second before
        // checking that the call was not stored.
        Thread.Sleep(1000);
        Assert.False(DroidDevice.OnMain(() => call.Chiamata.Exists));
        DroidDevice.OnMain(() => call.SaveCommand.Execute(null));
        // The second save is confirmed with "Salva", after which the page must leave the stack.
        JobsApp.Dialog("Salva");
        JobsApp.Eventually(() => !(navigation.NavigationStack.Last() is ChiamataPage));

        // The browser is refreshed and then polled until the new call appears.
        DroidDevice.OnMain(() => calls.RefreshView());
        JobsApp.Eventually(() => calls.Chiamate.Any(item => item.Chiamata.Motivo == "Frigorifero rumoroso"));

        // Its report prints this call, not the server's call of the same number.
        var report = new ChiamateRepository(app.One).GetReportData(call.Chiamata, null).Tables["Chiamate"];
        Assert.Equal("Frigorifero rumoroso", Assert.Single(report.Rows.Cast<System.Data.DataRow>())["Motivo"]);
    }

    [Fact]
    public void TheEquipmentOfACustomerIsListed()
    {
        var equipment = new AttrezzaturaBrowserPageViewModel(JobsApp.Navigation(), new AnagRepository(app.One).Read(new AnagKey(1, "C", 3)));

        Assert.True(equipment.HasAttrezzatura);
        // Customer 3 has exactly one piece of equipment, ME2G-0001.
        Assert.Equal("ME2G-0001", Assert.Single(equipment.Attrezzatura).CodArt);
    }
}

[Collection("Device")]
public class StatisticJobsTests : DemoAppTests
{
    [Fact]
    public void AStatisticShowsItsValuesAlsoForAnAgentAndAGrouping()
    {
        var navigation = JobsApp.Navigation();
        var statistics = DroidDevice.OnMain(() => new StatisticPageViewModel(navigation));
        // Exactly one statistic of the list is tabular, and selecting it starts loading its
        // series.
        DroidDevice.OnMain(() => statistics.CurrentStatItem = statistics.StatItems.Single(item => item.IsTablular));

        JobsApp.Eventually(() => !statistics.IsEmpty);
        // The value is picked from all series by the label of its point.
        Assert.Equal(661.8m, statistics.Series.Values.SelectMany(values => values).Single(value => value.Label == "Caffè in grani miscela bar 1 kg").Value);

        // Mario Rossi's sales of the hotel line.
        DroidDevice.OnMain(() =>
        {
            // Filters for one agent and one grouping are selected on the main thread, and the
            // series then reloads on its own.
            statistics.FilterTbAgentiViewModel.SelectTbAgente(statistics.FilterTbAgentiViewModel.TbAgenti.Single(item => item.TbAgente.Des == "Mario Rossi"));
            statistics.FilterTbRaggrViewModel.SelectTbRaggr(statistics.FilterTbRaggrViewModel.TbRaggr.Single(item => item.TbRaggr.Des == "Linea hotel"));
        });
        // The wait is for exactly these two points, in this order.
        JobsApp.Eventually(() => statistics.Series.Values.SelectMany(values => values).Select(value => (value.Label, value.Value))
            .SequenceEqual(new (string, decimal?)[] { ("Acqua minerale naturale 0,5 l", 252m), ("Biscotti al burro 500 g", 48m) }));
    }

    [Fact]
    public void ACustomersAndAnArticlesSheetsShowTheirOwnSales()
    {
        var navigation = JobsApp.Navigation();
        // These are the sheets of customer 1 and of article CAFFE1. The customer's non-tabular
        // statistic must give three values in order, and the article's tabular one a single value.
        var customer = DroidDevice.OnMain(() => new StatisticPageViewModel(navigation, new AnagRepository(app.One).Read(new AnagKey(1, "C", 1))));
        DroidDevice.OnMain(() => customer.CurrentStatItem = customer.StatItems.Single(item => !item.IsTablular));
        JobsApp.Eventually(() => customer.Series.Values.SelectMany(values => values).Select(value => value.Value)
            .SequenceEqual(new decimal?[] { 370.2m, 222m, 106.8m }));

        var article = DroidDevice.OnMain(() => new StatisticPageViewModel(navigation, new ArticoliRepository(app.One).Read(new ArticoloKey(1, "CAFFE1"))));
        DroidDevice.OnMain(() => article.CurrentStatItem = article.StatItems.Single(item => item.IsTablular));
        JobsApp.Eventually(() => article.Series.Values.SelectMany(values => values).Select(value => value.Value)
            .SequenceEqual(new decimal?[] { 661.8m }));
    }
}

[Collection("Device")]
public class PickerHomeAndInfoJobsTests : DemoAppTests
{
    [Fact]
    public void ThePaymentTermOfACustomerBeingEditedIsChosenFromASearch()
    {
        var navigation = JobsApp.Navigation();
        // Customer 1 is opened editable; changing the payment term opens a modal search list.
        var page = DroidDevice.OnMain(() => new CustomerPage(new CustomerPageViewModel(navigation, new AnagRepository(app.One).Read(new AnagKey(1, "C", 1))), allowEdit: true));
        DroidDevice.OnMain(() => page.ViewModel.ChangeCodPagCommand.Execute(null));
        JobsApp.Eventually(() => navigation.ModalStack.Count == 1);
        var search = (One.Forms.ViewModels.SearchListViewModel)((NavigationPage)navigation.ModalStack[0]).CurrentPage.BindingContext;

        DroidDevice.OnMain(() => search.Search("rimessa")).Wait();
        // The results for "rimessa" are "nessuno" first, then the matching term.
        Assert.Equal(new[] { "nessuno", "Rimessa diretta 60 gg" }, search.Results.Cast<TbPaga>().Select(item => item.Des));
        // Selecting the last result closes the search and sets the customer's payment code and
        // term.
        DroidDevice.OnMain(() => search.SelectedItem = search.Results.Cast<TbPaga>().Last());

        JobsApp.Eventually(() => navigation.ModalStack.Count == 0);
        Assert.Equal(("RIM", "Rimessa diretta 60 gg"), (page.ViewModel.Anag.CodPag, page.ViewModel.Anag.TbPaga.Des));
    }

    [Fact]
    public void AWidgetSwitchedOffInTheSettingsIsGoneFromTheHomePage()
    {
        // The home page is the root of the navigation stack.
        var home = (MainPage)JobsApp.Navigation().NavigationStack[0];
        void Settings(bool stats, bool schedule)
        {
            // Opens the widget settings popup from the home page's "Impostazioni" item, sets the
            // two switches and closes the popup.
            JobsApp.Tap(home, "Impostazioni");
            JobsApp.Eventually(() => Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.LastOrDefault() is WidgetSettingsPage);
            var popup = (WidgetSettingsPage)Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Last();
            // The switches are reached through the popup's layout: the first child grid, its first
            // child table, then that table's first section. The first switch is the day's
            // statistics widget and the second the schedule, as the checks below show.
            var switches = ((TableView)((Grid)((AbsoluteLayout)popup.Content).Children[0]).Children[0]).Root[0].Cast<SwitchCell>().ToArray();
            DroidDevice.OnMain(() => { switches[0].On = stats; switches[1].On = schedule; });
            DroidDevice.OnMain(() => Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync()).Wait();
        }
        // The widgets are the children of the home page's layoutMain, in their order on the page.
        View[] Widgets() => DroidDevice.OnMain(() => home.FindByName<StackLayout>("layoutMain").Children.ToArray());

        Settings(true, true);
        // With both switches on, the statistics widget comes before the schedule.
        Assert.Equal(new[] { typeof(BriraRa.Forms.Views.Widgets.TodayStatsView), typeof(BriraRa.Forms.Views.Widgets.TodayScheduleView) }, Widgets().Select(widget => widget.GetType()));
        Settings(true, false);
        Assert.IsType<BriraRa.Forms.Views.Widgets.TodayStatsView>(Assert.Single(Widgets()));
    }

    [Fact]
    public void AProfileDescriptionTypedIntoTheInputPopupThenCancelledIsNotTaken()
    {
        // The input is asked on the main thread and its task kept. Its popup is read from the
        // community toolkit's popup stack, not from Rg's.
        var input = DroidDevice.OnMain(() => app.Messages.Input<string>("Descrizione profilo", "Salva", "Annulla", "Predefinita"));
        var popup = (One.Forms.PopupInputPage)Xamarin.CommunityToolkit.Extensions.NavigationExtensions.PopupStack.Last();
        DroidDevice.OnMain(() => ((One.Forms.PopupInputPageViewModel)popup.BindingContext).Value = "Nord");
        // The cancel label's tap command is run directly, after a value has been typed.
        DroidDevice.OnMain(() => ((Label)popup.FindByName("LabelCancel")).GestureRecognizers.OfType<TapGestureRecognizer>().Single().Command.Execute(null));
        // Result waits for the task if it has not finished; the cancelled input must give null,
        // not "Nord".
        Assert.Null(input.Result);
    }

    [Fact]
    public void WithNoInternetTheHelpSaysItNeedsIt()
    {
        JobsApp.Tap(JobsApp.Navigation().NavigationStack[0], "Guida");

        Assert.Equal("Internet sembra non funzionare, l'help online è disponibile solo quando si è connessi ad internet.", JobsApp.Dialog("OK"));
    }

    [Fact]
    public void InfoShowsTheDemoLicenceAndABackupUndoesTheChangesMadeSince()
    {
        var navigation = JobsApp.Navigation();
        // Info is opened through the app's main menu, and the About page it pushes shows the
        // licence.
        DroidDevice.OnMain(() => app.ActivateMenu(app.MainMenu.GetMenuItem("Info"))).Wait();
        var about = (One.Forms.AboutPage)navigation.NavigationStack.Last();
        Assert.Equal("Licenza: Demo", about.CustomInfo);
        // "Più informazioni" pushes the diagnostic page, from which backup and restore are run.
        JobsApp.Tap(about, "Più informazioni");
        JobsApp.Eventually(() => navigation.NavigationStack.Last() is One.Forms.DiagnosticPage);
        var diagnostic = navigation.NavigationStack.Last();

        JobsApp.Tap(diagnostic, "Backup / Restore");
        // Backup is picked from the action dialog, and its result dialog is then closed.
        JobsApp.Dialog("Backup dati e catalogo");
        Assert.StartsWith("Backup eseguito in", JobsApp.Dialog("OK"));
        var customers = new AnagRepository(app.One);
        var customer = customers.Read(new AnagKey(1, "C", 1));
        // The phone is kept, then changed and stored after the backup, so the restore must bring
        // the old number back.
        var tel = customer.Tel;
        customer.Tel = "02 7654321";
        customers.Update(customer);

        // The resource files present now are listed for comparison after the restore.
        var templates = Directory.GetFiles(app.CurrentProfile.ResourceFilesPath);
        JobsApp.Tap(diagnostic, "Backup / Restore");
        JobsApp.Dialog("Restore dati e catalogo");
        JobsApp.Eventually(() => FormsDialog.Open.Any(dialog => dialog.Title == "Seleziona un file di backup"));
        // The first backup offered in the file dialog is chosen.
        JobsApp.Dialog(FormsDialog.Open.Last().Buttons[0]);
        Assert.Equal("Restore eseguito", JobsApp.Dialog("OK"));
        Assert.Equal(tel, new AnagRepository(app.One).Read(customer.Key).Tel);
        // Equivalent ignores order, so the restored folder must hold the same files in any order.
        Assert.Equivalent(templates, Directory.GetFiles(app.CurrentProfile.ResourceFilesPath));
        // The test goes back to the root page, which other tests take as the home page.
        DroidDevice.OnMain(() => navigation.PopToRootAsync()).Wait();
    }
}
