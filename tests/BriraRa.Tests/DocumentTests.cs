/*
 * Starts one demo app per test process and checks its sales documents end to end on it. DemoApp
 * builds the app lazily. The activity is created and resumed on the main thread, a local sync
 * server is started, and a download sync fills the database and resource files on the calling
 * thread. The app then finishes its set-up on the main thread again. DemoAppTests hands that
 * single app to every test class and makes it the current Xamarin.Forms application on each
 * construction. The tests share its database and options, so every option a test changes is put
 * back in a finally block, and view-model work goes through DroidDevice.OnMain.
 */
using BriraRa.Entities;
using BriraRa.Forms.Droid;
using BriraRa.Forms.ViewModels;
using BriraRa.Repositories;
using BriraRa.Searches;
using BriraRa.Sync;
using One.Common.Constants;
using One.Common.Data;
using One.Core.Data;

namespace BriraRa.Tests;

/// <summary>
/// The app started on the device stand-in and initialised by a first sync with the server replacement's
/// demo data and report templates, as SyncPage runs it; one per process.
/// </summary>
static class DemoApp
{
    /// <summary>
    /// Lazy&lt;T&gt; in its default thread-safe mode runs this factory once, on the thread of the
    /// first test that reads App. That test bears the whole start-up and sync, and later readers
    /// get the same instance, or the same exception if the factory throws.
    /// </summary>
    static readonly Lazy<BriraRa.Forms.App> started = new(() =>
    {
        var app = DroidDevice.OnMain(() =>
        {
            var activity = new MainActivity();
            // PerformCreate is given no saved state, as on a first launch.
            activity.PerformCreate(null);
            // Android goes on with start and resume: the app's pages come on the screen, so its messages show as dialogs.
            activity.PerformStart();
            activity.PerformResume();
            // App.Current is read on the main thread right after the lifecycle calls, and this
            // instance is the one every test uses.
            return BriraRa.Forms.App.Current;
        });
        // The server keeps its files in a "server" folder of the device's data folder. Start(0) is
        // followed by reading server.Port, so the sync address below is built from the port the
        // server actually reports.
        var server = new SyncServer.Server(Path.Combine(DroidDevice.DataFolder, "server"));
        server.Start(0);
        // The profile gets agent "1" and password "demo" before any sync runs; the options below
        // also take their publication name, company and paths from this profile.
        app.CurrentProfile.CodAge = "1";
        app.CurrentProfile.Password = "demo";

        // The options describe a one-way download that asks the server for an initial load
        // (RequestInit). It brings the resource files, forces the statistics to be initialised and
        // syncs no other files. The tmp, catalogue and resource folders all sit under the current
        // profile.
        var options = new SyncOptions((LocalStorage)app.One, "mobile", app.SubscriberPartId, "1", app.CurrentProfile.PublicationName,
            app.Config.DeviceId.ToString("N"), app.CurrentProfile.CodAz, 0, new LorleTec.Sync.One.PublicationMetadata())
        {
            ServerAddress = "127.0.0.1:" + server.Port,
            Credentials = SyncBriraRaCredentials.Create(),
            SyncTmpPath = Path.Combine(app.CurrentProfile.BasePath, "tmp"),
            SyncFilesDestinationPath = app.CurrentProfile.CatalogPath,
            ResourceFilesPath = app.CurrentProfile.ResourceFilesPath,
            CodAge = "1",
            RequestInit = true,
            DownloadResourceFiles = true,
            SyncDirection = SyncMode.Download,
            SyncFiles = SyncFilesMode.None,
            SyncStatistics = SyncFilesMode.ForceInit,
        };
        var client = new SyncBriraRaClient(options);
        // The handler must be attached before SyncAll. When the sync creates its system table, the
        // app's own tables are created in the same storage from that point of the sync on.
        client.SyncSysTableCreated += (s, e) => app.CreateTables(options.Storage);
        // SyncAll is called on the test thread, outside DroidDevice.OnMain.
        client.SyncAll();
        return DroidDevice.OnMain(() =>
        {
            app.RefreshStatus(true);
            // The schema version the sync brought is stored in the device preferences first, and
            // EntityMetadata takes it from there. Swapping these two lines would hand
            // EntityMetadata the old preference value; the profile is initialised only after both.
            app.DevicePreferences.SubscriberSchemaVer = options.SubscriberPublicationMetadata.SchemaVer;
            EntityMetadata.CurrentSchemaRevision = app.DevicePreferences.SubscriberSchemaVer;
            app.CurrentProfile.Initialize();
            return app;
        });
    });

    public static BriraRa.Forms.App App => started.Value;
}

/// <summary>A test class on the demo app, which it makes the current application again.</summary>
public abstract class DemoAppTests
{
    /// <summary>
    /// The field initializer reads the app before the constructor body runs, so building the first
    /// test class is what triggers the start-up.
    /// </summary>
    protected readonly BriraRa.Forms.App app = DemoApp.App;

    // Another test of the device may have started an app of its own since.
    protected DemoAppTests() => Xamarin.Forms.Application.Current = app;
}

/// <summary>
/// The sales documents through DocumentViewModel and the repositories, on the demo data.
/// Documents are edited on the main thread, as the app does: changes raised elsewhere reach their handlers later,
/// on the main thread.
/// </summary>
[Collection("Device")]
public class DocumentTests : DemoAppTests
{
    /// <summary>A new document of the demo app, of this type and counterpart.</summary>
    internal static DocumentViewModel NewDocument(string tipo, AnagKey anagKey, Xamarin.Forms.INavigation navigation = null)
    {
        // The key comes from DocTesKey.Next for the app's current fiscal year and this type. The
        // document also takes its default number of quantity decimals from the app. A null
        // navigation suits tests that never push a page.
        var app = DemoApp.App;
        var options = new DocumentoOptions { DocKey = DocTesKey.Next(1, app.AnnoFiscaleCorrente, tipo), AnagKey = anagKey, DefaultQtyNrDec = app.QtyNumberOfDecimals };
        return new DocumentViewModel(navigation, Documento.New(options));
    }

    /// <summary>
    /// Builds a row but does not add it; the caller passes it to AddRow. With a lot code, the row
    /// gets one detail row of that lot for its whole quantity, so row and lot quantities agree: 4
    /// of BISC01 in lot L2411 gives one detail of 4.
    /// </summary>
    static DocRig Row(DocumentViewModel document, string codArt, decimal qta, string codLotto = null)
    {
        var row = document.Doc.NewRow();
        row.CodArt = codArt;
        row.Qta = qta;
        if (codLotto != null)
        {
            var lot = row.NewDetRow();
            lot.CodLotto = codLotto;
            lot.Qta = qta;
            row.AddDetRow(lot);
        }
        return row;
    }

    [Fact]
    public void AnOrderIsSavedWithItsRowsItsLotAndItsTotalsPerVatRate()
    {
        DroidDevice.OnMain(() =>
        {
            var document = NewDocument("OC", new AnagKey(1, "C", 1));
            // The page is built before any row exists, so the totals checked below show that its
            // totals tab follows rows added later.
            var totals = new BriraRa.Forms.DocumentPage(document).Children.OfType<BriraRa.Forms.DocumentTotalsPage>().Single();
            document.AddRow(Row(document, "CAFFE1", 2));
            document.AddRow(Row(document, "ZUCC05", 3));
            document.AddRow(Row(document, "BISC01", 4, "L2411"));
            Assert.Equal(3, document.DocRigViewModelCollection.Count);
            // RicalcolaTotali is keyed by VAT rate. The three articles fall under two rates, 10
            // and 22, and the keys are sorted so their order in the result does not matter.
            Assert.Equal(new[] { 10m, 22m }, document.Doc.RicalcolaTotali().Keys.OrderBy(aliq => aliq));

            // The page's totals tab follows the rows.
            var cells = ((Xamarin.Forms.TableView)totals.Content).Root.SelectMany(section => section).Select(cell => (BriraRa.Forms.Views.TextCellView)((Xamarin.Forms.ViewCell)cell).View);
            // The expected text is the euro sign and a space before the total, formatted with the
            // app's money format in the current UI culture.
            Assert.Equal("€ " + document.Doc.Totale.ToString(app.MoneyDisplayFormat, System.Globalization.CultureInfo.CurrentUICulture), cells.First(cell => cell.Label == "Totale Documento").Text);

            // The row editor shows the discounted row's discount and refuses a quantity of 0.
            var editor = new DocumentRowEditPageViewModel(document, document.Doc.Rows[1]);
            var view = new BriraRa.Forms.Views.RowEditDataView { BindingContext = editor };
            Assert.Equal("3", ((Xamarin.Forms.Entry)view.FindByName("entrySco1")).Text);
            editor.DocRig.Qta = 0;
            // ValidateData is run explicitly after the quantity change, and HasErrors then reports
            // the refused 0.
            editor.ValidateData();
            Assert.True(editor.HasErrors);

            // Save(false) stores the document as confirmed; the suspended-document test passes
            // true and reads its document back suspended.
            Assert.True(document.Save(false));
            var read = new DocumentiRepository(app.One).Read(document.Doc.Key);
            Assert.Equal(new[] { "CAFFE1", "ZUCC05", "BISC01" }, read.Rows.Select(row => row.CodArt));
            Assert.Equal("L2411", Assert.Single(read.Rows[2].DocRigDets).CodLotto);
            // A total above the taxable amount, itself above zero, shows that VAT was added on the
            // stored document.
            Assert.True(read.Totale > read.TotImp && read.TotImp > 0);
            Assert.Equal(document.Doc.Totale, read.Totale);

            // The commission on a row is worked out on its amount before the discounts that the amount holds;
            // the header's second discount is not one of them.
            var offer = NewDocument("OC", new AnagKey(1, "C", 1));
            offer.Doc.Sco2 = 10;
            var commissioned = Row(offer, "CAFFE1", 2);
            commissioned.Prov1 = 5;
            commissioned.Sco2 = 10;
            // TotProv1 must equal price × 2 × 5 % rounded to cents, whatever the row's and the
            // header's 10 % discounts. A price of 10, for instance, gives 1.00.
            Assert.Equal(Math.Round(commissioned.Prz * 2 * 5 / 100, 2), commissioned.TotProv1);

            // With deliveries on Mondays only, an order dated on a Tuesday is delivered on the next Monday.
            var giorniCons = app.Options.GiorniCons;
            // GiorniCons is an option of the shared app, so its old value is kept and put back in
            // finally, even when the assertion fails.
            app.Options.GiorniCons = "1";
            try
            {
                var order = NewDocument("OC", new AnagKey(1, "C", 1)).Doc;
                // 3 June 2025 is a Tuesday, so DataCons must be 9 June, the following Monday.
                order.Data = new DateTime(2025, 6, 3);
                Assert.Equal(new DateTime(2025, 6, 9), order.DataCons);
            }
            finally
            {
                app.Options.GiorniCons = giorniCons;
            }
        });

        // A lot with no expiry date is still valid.
        using (new One.Core.Data.TransactionScope())
        {
            // Only the company, article, code and a Guid are given, so the lot's expiry is left
            // unset. The Guid is 16 random bytes as 32 lowercase hex digits, made by SQLite
            // itself.
            app.One.ExecuteNonQuery("INSERT INTO ArticoliLotti (Az, CodArt, Cod, Guid) VALUES (1, 'BISC01', 'L0000', lower(hex(randomblob(16))))");
            // OnlyValid is the filter that must still keep a lot with no expiry date.
            var lots = new ArticoliLottiRepository(app.One).GetAll(lot => lot.Key.CodArt == "BISC01", CancellationToken.None, new SearchArticoliLottiOptions { OnlyValid = true });
            Assert.Contains(lots, lot => lot.Key.Cod == "L0000");
        }

        // A December document while the monthly totals stand at January adds to the previous month's.
        using (new One.Core.Data.TransactionScope())
        {
            // A progressive row for customer 4, destination T, whose totals stand at month 1 with
            // 100 in ResTotBVDaFat.
            app.One.ExecuteNonQuery("INSERT INTO ProgrAnagTmp (Az, AnaTipo, AnaCod, CodDest, ResMeseRif, ResTotBVDaFat) VALUES (1, 'C', 4, 'T', 1, 100)");
            new ProgrAnagRepository(app.One).UpdateMobTotResi(1, "BV", "C", 4, "T", new DateTime(2025, 12, 20), 0, 30);
            // Adding 30 on a December date must leave the January figure at 100, not 130.
            Assert.Equal(100m, app.One.ExecuteScalar("SELECT ResTotBVDaFat FROM ProgrAnagTmp WHERE CodDest = 'T'", 0m));
        }
    }

    [Fact]
    public async Task AnOrderIsPrintedToAPdfWithItsRowsAndItsTotalsPerVatRate()
    {
        // Filled on the main thread and read afterwards, off that thread, for the print call and
        // the checks.
        Documento doc = null;
        DroidDevice.OnMain(() =>
        {
            var document = NewDocument("OC", new AnagKey(1, "C", 3));
            document.AddRow(Row(document, "CAFFE1", 2));
            document.AddRow(Row(document, "ZUCC05", 5));
            Assert.True(document.Save(false));
            doc = document.Doc;
        });

        // The device's print manager writes what the app prints into the folder "printed".
        var printed = Path.Combine(DroidDevice.DataFolder, "printed");
        // Files printed by earlier tests are listed first, so Except leaves only this print's
        // output and Single requires exactly one new file.
        var before = Directory.Exists(printed) ? Directory.GetFiles(printed) : Array.Empty<string>();
        // OnMain hands back the task of PrintDocument, and the test awaits that task.
        await DroidDevice.OnMain(() => BriraRa.Forms.DocumentUtils.PrintDocument(null, doc));
        var pdf = Assert.Single(Directory.GetFiles(printed).Except(before));
        var text = ReportTests.PdfText(pdf).Text;

        Assert.Contains($"Nr. {doc.Key.Nr}", text);
        Assert.Contains("CAFFE1", text);
        Assert.Contains("ZUCC05", text);
        // \s+ lets any run of spaces or line breaks in the extracted text stand between the rate
        // and the word.
        Assert.Matches(@"IVA % 22\s+imponibile", text);
        Assert.Matches(@"IVA % 10\s+imponibile", text);
        // The interpolation formats the total with two decimals in the current culture.
        Assert.Contains($"Totale EUR {doc.Totale:0.00}", text);
    }

    [Fact]
    public void WithTheZebraDriverSaveAndPrintShowsThePreviewPrintsThePageWithItsTextThenClosesTheDocument()
    {
        var navigation = JobsApp.Navigation();
        // The print backend is an option of the shared app; its old value is restored in finally.
        var backend = app.Options.PrintBackend;
        // The device's paired printer gets what the app sends it at the end of this file.
        var printer = Path.Combine(DroidDevice.DataFolder, "bluetooth", "AC-3F-A4-52-0E-17.prn");
        // The printer file may already hold earlier output. Its length now is kept so that only
        // bytes appended by this test are parsed below.
        long sent = File.Exists(printer) ? new FileInfo(printer).Length : 0;
        // The modal depth at the start is the mark the test waits to return to when the document
        // closes.
        int modals = DroidDevice.OnMain(() => navigation.ModalStack.Count);
        try
        {
            app.Options.PrintBackend = BriraRa.Constants.PrintBackend.ZebraBluetooth;
            var document = DroidDevice.OnMain(() => NewDocument("OC", new AnagKey(1, "C", 3), navigation));
            DroidDevice.OnMain(() =>
            {
                document.AddRow(Row(document, "CAFFE1", 2));
                // The document page is pushed modally inside a NavigationPage, and Wait blocks the
                // test thread until the push task ends.
                return navigation.PushModalAsync(new Xamarin.Forms.NavigationPage(new BriraRa.Forms.DocumentPage(document)));
            }).Wait();

            // The steps chain screen by screen: save, the save-options popup, its print command,
            // the preview page, its "Stampa" item, then the reprint question. Each step waits for
            // the screen the one before it opens.
            DroidDevice.OnMain(() => document.SaveCommand.Execute(null));
            JobsApp.Eventually(() => Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.LastOrDefault() is BriraRa.Forms.Views.SaveOptionsPopup);
            DroidDevice.OnMain(() => ((SaveOptionsViewModel)Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Last().BindingContext).PrintCommand.Execute(null));
            JobsApp.Eventually(() => navigation.ModalStack.LastOrDefault() is Xamarin.Forms.NavigationPage { CurrentPage: BriraRa.Forms.PrintPreviewPage });
            var preview = DroidDevice.OnMain(() => ((Xamarin.Forms.NavigationPage)navigation.ModalStack.Last()).CurrentPage);
            JobsApp.Tap(preview, "Stampa");
            // The reprint question is closed with "Chiudi", after which the document page must
            // leave the modal stack.
            Assert.Equal("Ristampare?", JobsApp.Dialog("Chiudi"));
            JobsApp.Eventually(() => navigation.ModalStack.Count == modals);
        }
        finally
        {
            app.Options.PrintBackend = backend;
        }

        // One CPCL page: "CG" with its width in bytes and its height, then a bit a dot, 1 for black.
        var data = File.ReadAllBytes(printer).Skip((int)sent).ToArray();
        // ASCII decoding turns each byte into exactly one character, so the match index is also a
        // byte offset into data.
        var header = System.Text.RegularExpressions.Regex.Match(System.Text.Encoding.ASCII.GetString(data), @"CG (\d+) (\d+) 0 0 ");
        int bytes = int.Parse(header.Groups[1].Value), height = int.Parse(header.Groups[2].Value);
        // Each of the height rows starts right after the header and is bytes long; its inked dots
        // are its set bits. With 72 bytes a row, a row has 576 dots.
        var inked = Enumerable.Range(0, height).Select(row => new ArraySegment<byte>(data, header.Index + header.Length + row * bytes, bytes).Sum(b => System.Numerics.BitOperations.PopCount(b))).ToArray();
        // The template's two rules are drawn across the page; its text stands above, between and below them.
        var rules = Enumerable.Range(0, height).Where(row => inked[row] > bytes * 8 * 3 / 4).ToArray();
        Assert.NotEmpty(rules);
        Assert.Contains(inked.Take(rules.First()), dots => dots > 0);
        // The rows from the first rule up to the last rule are checked. The first rule row itself
        // fails the under-half test, so some text row below 288 of 576 dots must lie between the
        // rules.
        Assert.Contains(inked.Skip(rules.First()).Take(rules.Last() - rules.First()), dots => dots > 0 && dots < bytes * 8 / 2);
        // Rows after the last rule must carry ink too.
        Assert.Contains(inked.Skip(rules.Last() + 1), dots => dots > 0);
    }

    [Fact]
    public void AQuantityOverTheAvailabilityIsReportedWhenTheCheckWarnsAndRefusedWhenItBlocks()
    {
        // ValidateQta's result says whether the quantity may stand, and its message is what to
        // show. Under the warning check an excess passes with a message; under the blocking one it
        // fails.
        DroidDevice.OnMain(() =>
        {
            var doc = NewDocument("OC", new AnagKey(1, "C", 2)).Doc;
            var check = app.Options.CheckDisp;
            try
            {
                // CheckDisp is an option of the shared app and is restored in finally.
                app.Options.CheckDisp = BriraRa.Constants.OptionGenericCheck.Avverti;
                Assert.True(DocumentViewModel.ValidateQta(doc, "CAFFE1", 1, out var message));
                Assert.Equal("", message);
                Assert.True(DocumentViewModel.ValidateQta(doc, "CAFFE1", 100000, out message));
                Assert.NotEqual("", message);
                app.Options.CheckDisp = BriraRa.Constants.OptionGenericCheck.Blocca;
                Assert.False(DocumentViewModel.ValidateQta(doc, "CAFFE1", 100000, out message));
            }
            finally
            {
                app.Options.CheckDisp = check;
            }
        });
    }

    [Fact]
    public void ASuspendedDocumentIsResumedChangedConfirmedAndDeleted()
    {
        DroidDevice.OnMain(() =>
        {
            var document = NewDocument("OC", new AnagKey(1, "C", 2));
            document.AddRow(Row(document, "CAFM25", 5));
            // Save(true) stores the document suspended. The search for suspended OC documents,
            // with Evasi null, must then include the new key.
            Assert.True(document.Save(true));
            var key = document.Doc.Key;
            Assert.Contains(new DocTesRepository(app.One).GetAll(new SearchDocumentOptions { Tipo = "OC", Sospesi = true, Evasi = null }), doc => doc.Key.Equals(key));

            var repository = new DocumentiRepository(app.One);
            // The document is read back from the store and wrapped in a view model with no
            // navigation, as when it is resumed.
            var resumed = new DocumentViewModel(null, repository.Read(key));
            Assert.True(resumed.Doc.IsSuspended);
            var editor = new DocumentRowEditPageViewModel(resumed, resumed.Doc.Rows[0]);
            // The editor's row gets the new quantity, and UpdateRow writes it at index 0 of the
            // resumed document before the confirming Save(false).
            editor.DocRig.Qta = 8;
            resumed.UpdateRow(editor.DocRig, 0);
            Assert.True(resumed.Save(false));

            var confirmed = repository.Read(key);
            Assert.False(confirmed.IsSuspended);
            Assert.Equal(8, Assert.Single(confirmed.Rows).Qta);

            // Delete and Exists both work by key, so the document is gone from the store after
            // this test.
            repository.Delete(key);
            Assert.False(repository.Exists(key));
        });
    }

    [Fact]
    public async Task TheOrdersOfACustomerInAPeriodAreBrowsedAndOneIsPreviewed()
    {
        DocumentBrowserViewModel browser = null;
        DocTesKey key = null;
        DroidDevice.OnMain(() =>
        {
            var document = NewDocument("OC", new AnagKey(1, "C", 4));
            document.AddRow(Row(document, "ACQ05", 48));
            document.AddRow(Row(document, "BISC01", 6));
            Assert.True(document.Save(false));
            key = document.Doc.Key;

            browser = new DocumentBrowserViewModel(null, new AnagRepository(app.One).Read(new AnagKey(1, "C", 4)));
            // One line per document (a document's catalogue leaves the browser on its rows).
            browser.CurrentLayout = DocumentBrowserLayout.DocumentHeaders;
            // The filter covers the last 30 days up to today, so today's order falls inside it.
            browser.DocumentBrowserFilterViewModel.DaData = DateTime.Today.AddDays(-30);
            browser.DocumentBrowserFilterViewModel.AData = DateTime.Today;
        });
        // The list is read off the main thread and awaited, after its layout and filter were set
        // on it.
        await browser.DocumentList.Read();

        var order = Assert.Single(browser.DocumentList.Items, item => item.DocTes.Key.Equals(key));
        // Selecting the order on the main thread is what the preview then reads.
        DroidDevice.OnMain(() => browser.DocumentList.SelectedItem = order);
        await browser.DocumentPreviewViewModel.Read();
        // The preview items are the order's rows, in the order they were added.
        Assert.Equal(new[] { "ACQ05", "BISC01" }, browser.DocumentPreviewViewModel.Items.Select(item => ((DocumentBrowserDocRigItemViewModel)item).DocRig.CodArt));
        // The preview's total is that of its lines.
        Assert.Equal(browser.DocumentPreviewViewModel.Items.Sum(item => ((DocumentBrowserDocRigItemViewModel)item).Imp), browser.DocumentPreviewViewModel.TotCol3);
    }

    [Fact]
    public async Task TheVanIsReintegratedAndItsReturnsAreUnloaded()
    {
        DroidDevice.OnMain(() =>
        {
            // The document type and counterpart that the menu's "Carico merce" takes.
            var tipoDoc = new TbDocTipoRepository(app.One).GetAll()
                .Where(item => !item.IsAcq() && item.IdIcona != 0 && item.AnaCod != 0 && app.CurrentProfile.TbAgente.IsTipoDocAllowed(item.Key.Cod))
                .OrderBy(item => item.IdIcona).First();
            var document = NewDocument(tipoDoc.Key.Cod, new AnagKey(1, tipoDoc.AnaTipo, tipoDoc.AnaCod));
            // The document is marked as a reintegration before any row is added.
            document.IsDocReintegro = true;
            document.AddRow(Row(document, "CAFFE1", 10));
            Assert.True(document.Save(false));
            var read = new DocumentiRepository(app.One).Read(document.Doc.Key);
            var row = Assert.Single(read.Rows);
            // Whatever type was chosen, the stored document must be of type TRA with CodDocPro TRA
            // and counterpart 900, and its row must carry CodCau TRA and 10 in QtaMag.
            Assert.Equal(("TRA", "TRA", 900, "TRA", 10m), (read.Key.Tipo, read.CodDocPro, read.AnaCod, row.CodCau, row.QtaMag));
        });

        var navigation = JobsApp.Navigation();
        // Initialize loads the van's returns; they are sorted by article code before the
        // comparison.
        var returns = new ScaricoResiViewModel(navigation);
        await returns.Initialize();
        Assert.Equal(new[] { "CAFM25", "ZUCC05" }, returns.Items.Select(item => item.ProgrSta.Key.CodArt).OrderBy(codArt => codArt));

        // The returns are unloaded into the head office's warehouse: the van's unsaleable goods are gone.
        await DroidDevice.OnMain(() => navigation.PushModalAsync(new BriraRa.Forms.ScaricoResiPage(returns)));
        // Creating the documents asks for confirmation with "Crea" and then reports with an "OK"
        // dialog, and both dialogs are closed in turn.
        DroidDevice.OnMain(() => returns.CreateDocumentsCommand.Execute(null));
        JobsApp.Dialog("Crea");
        JobsApp.Dialog("OK");
        // A new view model reads the returns again, and none may be left after the unload.
        var left = new ScaricoResiViewModel(null);
        await left.Initialize();
        Assert.Empty(left.Items);
    }

    [Fact]
    public async Task TheDailySummaryCountsADocumentIssuedToday()
    {
        // The summary is built and refreshed off the main thread, and its count of documents
        // issued today is taken before the save.
        var stats = new DailyStatsViewModel();
        await stats.RefreshData();
        var before = stats.DayActivity.DocumentiEmessi;

        DroidDevice.OnMain(() =>
        {
            var document = NewDocument("DDT", new AnagKey(1, "C", 3));
            document.AddRow(Row(document, "ACQ05", 24));
            Assert.True(document.Save(false));

            // A profile code made mandatory and left empty stops the save, also where lots are managed.
            document.Doc.Options.UserMandatoryFields.Add("DocTes.CodDocPro");
            // BeginInit and EndInit bracket the change of CodDocPro to an empty code. Validate
            // must then refuse the document for the mandatory field just added to its options.
            document.Doc.BeginInit();
            document.Doc.CodDocPro = "";
            document.Doc.EndInit();
            Assert.False(document.Doc.Validate());
        });

        await stats.RefreshData();
        Assert.Equal(before + 1, stats.DayActivity.DocumentiEmessi);
    }
}
