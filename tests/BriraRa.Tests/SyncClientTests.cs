/*
 * Runs the app's sync client against an in-process sync server on the loopback address. Each test
 * has its own temp folder, server database and device SQLite store. The constructor starts the
 * server and opens the store, Options builds every client's settings from them, and OnServer
 * queries the server's database directly to see what arrived. The tests cover the first download
 * with files, later downloads that close the shift and unload the van, uploads and their resume
 * mark, a refused login and online look-ups.
 */
using System.Security.Cryptography;
using System.Text;
using BriraRa.Data;
using BriraRa.Sync;
using LorleTec.Core.Net.SocketServer;
using LorleTec.Sync.Common;
using LorleTec.Sync.SQLite.Subscriber;
using One.Common.Constants;
using One.Common.SyncActions;
using One.Repositories;

namespace BriraRa.Tests;

/// <summary>
/// The app's sync client (SyncBriraRaClient.SyncAll: the first sync and the later ones) against the server replacement, on the device.
/// </summary>
[Collection("Device")]
public class SyncClientTests : IDisposable
{
    /// <summary>
    /// xUnit creates a new instance for each test, so every test gets a separate folder and starts
    /// from empty databases.
    /// </summary>
    readonly string root = Directory.CreateTempSubdirectory("syncapp").FullName;
    readonly SyncServer.Server server;
    readonly OneStorage storage;

    public SyncClientTests()
    {
        server = new SyncServer.Server(Path.Combine(root, "server"));
        // Start is given port 0, and Options reads the port in use from server.Port rather than
        // assuming a fixed one.
        server.Start(0);
        storage = new OneStorage(new DataProviderSQLite(), Path.Combine(root, "one.db")) { CodAz = 1 };
    }

    public void Dispose() => server.Dispose();

    string Catalogue => Path.Combine(root, "Catalogo");

    string Resources => Path.Combine(root, "ResourceFiles");

    /// <summary>
    /// Each call returns a new client over fresh options; the default password "demo" is the one
    /// the tests expect the server to accept.
    /// </summary>
    SyncBriraRaClient Client(int subscriberSchemaVer, SyncMode direction, bool init = false, string password = "demo") => new(Options(subscriberSchemaVer, direction, init, password));

    SyncOptions Options(int subscriberSchemaVer, SyncMode direction, bool init = false, string password = "demo")
    {
        var ticks = DateTime.Now.Ticks.ToString();
        return new SyncOptions(storage, "mobile", "dev1", "1", "OneMob01", "dev1", 1, subscriberSchemaVer, new LorleTec.Sync.One.PublicationMetadata())
        {
            Credentials = $"SHA256:{ticks}:1:{Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(ticks + password)))}:1",
            ServerAddress = "127.0.0.1:" + server.Port,
            SyncTmpPath = Path.Combine(root, "tmp"),
            SyncDirection = direction,
            SyncFiles = init ? SyncFilesMode.ForceInit : SyncFilesMode.None,
            SyncStatistics = init ? SyncFilesMode.ForceInit : SyncFilesMode.None,
            SyncFilesDestinationPath = Catalogue,
            DownloadResourceFiles = init,
            ResourceFilesPath = Resources,
            CodAge = "1",
            CodMag = 2,
            ClientAgent = "BriraRa.Tests",
        };
    }

    void SyncAll(int subscriberSchemaVer, SyncMode direction, bool init = false) => Client(subscriberSchemaVer, direction, init).SyncAll();

    object OnServer(string sql)
    {
        // A new connection is opened for each query, and the raw scalar is returned, so SQLite
        // counts come back as long, which is why the asserts compare with 1L and 2L.
        using var cn = new Mono.Data.Sqlite.SqliteConnection(server.ConnectionString);
        cn.Open();
        using var cmd = cn.CreateCommand();
        cmd.CommandText = sql;
        return cmd.ExecuteScalar();
    }

    /// <summary>An order made on the device, not yet sent.</summary>
    const string NewDocument = "INSERT INTO DocTes (Az, Tipo, Anno, Serie, Nr, Guid, VerRec, AnaTipo, AnaCod, Data, CodAge, ReplUid, SyncSta) " +
        "VALUES (1, 'OC', 2026, 'A', 99, '6f9619ff-8b86-d011-b42d-00c04fc964ff', 1, 'C', 1, '2026-12-13 10:00:00', '1', '1', 1)";

    /// <summary>The app's sync client, with the server's answers to sync-begin-upload.</summary>
    class UploadingClient(SyncOptions options) : SyncBriraRaClient(options)
    {
        /// <summary>
        /// Holds the from-sync-data-id of each begin-upload reply, in the order the replies arrive.
        /// </summary>
        public readonly List<string> UploadMarks = new();

        protected override ActionResponseText SendSyncBeginUpload(MessageClient client, SyncSession session, TableFilesGroup uploadGroup)
        {
            // The base exchange runs unchanged first; the override only records what the server
            // sent.
            var reply = base.SendSyncBeginUpload(client, session, uploadGroup);
            UploadMarks.Add(XmlInnerTextSimple(reply.Data, "from-sync-data-id"));
            return reply;
        }
    }

    [Fact]
    public void InitThenOnlyChangesComeDownAndUploadsReachTheServer()
    {
        // The leads are read by the app's entities, which bind to the running app.
        DroidDevice.OnMain(() => new BriraRa.Forms.Droid.MainActivity().PerformCreate(null));
        // The first sync uses subscriber schema version 0 with init, and later syncs use 27. The
        // init download is expected to bring 5 Anag rows, 4 StatViste rows, a catalogue image and
        // a resource template.
        SyncAll(0, SyncMode.Download, init: true);
        Assert.Equal(5, storage.ExecuteScalarInt("SELECT count(*) FROM Anag"));
        Assert.Equal(4, storage.ExecuteScalarInt("SELECT count(*) FROM StatViste"));
        Assert.True(File.Exists(Path.Combine(Catalogue, "caffe1.png")));
        Assert.True(File.Exists(Path.Combine(Resources, "template.xml")));

        // A download that closes the shift and unloads the van (Fine turno and XE Scarico, as demo mode runs them).
        OnServer("UPDATE Anag SET RagSoc = 'Alimentari Verdi & Figli' WHERE Cod = 2");
        // Options is built here and then changed before the client is made, because the SyncAll
        // helper cannot set the shift and XE options.
        var options = Options(27, SyncMode.Download);
        options.CloseWorkShift = options.CreateXEDocument = true;
        options.XEType = DocXETipo.Scarico;
        options.XEDocumentDate = DateTime.Today;
        new SyncBriraRaClient(options).SyncAll();
        Assert.Equal("Alimentari Verdi & Figli", storage.ExecuteScalarString("SELECT RagSoc FROM Anag WHERE Cod = 2"));
        // Closing the shift is expected to set the agent's IdUltTurno to 1 and DataFineTurno to
        // today.
        Assert.Equal(1, storage.ExecuteScalarInt("SELECT IdUltTurno FROM TbAgenti WHERE Cod = '1'"));
        Assert.Equal(DateTime.Today, storage.ExecuteScalarDateTime("SELECT DataFineTurno FROM TbAgenti WHERE Cod = '1'").Date);
        // The unload is expected to create document Nr 2 of type MM, dated today, with 5 rows
        // whose CodMag is 2, the value Options sets, and whose CodMagContr is 1.
        Assert.Equal(5, storage.ExecuteScalarInt("SELECT count(*) FROM DocRig r JOIN DocTes t ON t.Tipo = r.Tipo AND t.Anno = r.Anno AND t.Serie = r.Serie AND t.Nr = r.Nr " +
            $"WHERE t.DocTipo = 'MM' AND t.Nr = 2 AND date(t.Data) = '{DateTime.Today:yyyy-MM-dd}' AND r.CodMag = 2 AND r.CodMagContr = 1"));

        // An order and a lead made on the device go up; the lead gets the server's code.
        storage.ExecuteNonQuery(NewDocument);
        // The device stores the lead with type 'M' under its own code 123456789. After the upload
        // the server holds it as type 'L' with Cod 3 and the device code in CodMobile, and the
        // device's row is expected to carry Cod 3 as well.
        storage.ExecuteNonQuery("INSERT INTO Contatti (Az, Cod, Guid, StaRec, VerRec, Tipo, Contatto, Des, Citta, CodAge, Lat, Long) " +
            "VALUES (1, 123456789, 'a1b2c3d4-0000-4000-8000-000000000001', 0, 1, 'M', 'Paolo Gialli', 'Bar Gialli', 'Monza', '1', 45.58, 9.27)");
        SyncAll(27, SyncMode.Both);
        Assert.Equal(1L, OnServer("SELECT count(*) FROM DocTes WHERE Nr = 99"));
        Assert.Equal("Paolo Gialli", OnServer("SELECT Contatto FROM Contatti WHERE Cod = 3 AND CodMobile = 123456789 AND Tipo = 'L'"));
        Assert.Equal(3, storage.ExecuteScalarInt("SELECT Cod FROM Contatti WHERE CodMobile = 123456789 AND Tipo = 'L'"));

        // The next upload starts after the last change that the server has loaded.
        var loaded = (long)OnServer("SELECT UltSyncDataId FROM SysSyncSubState WHERE PartId = 'dev1' AND Tabella = 'Mobile'");
        Assert.True(loaded > 0);
        // The Replace calls turn the order number 99 into 100 and change the Guid prefix, so the
        // second order does not collide with the first.
        storage.ExecuteNonQuery(NewDocument.Replace("99", "100").Replace("6f9619ff", "7f9619ff"));
        var client = new UploadingClient(Options(27, SyncMode.Both));
        client.SyncAll();
        // The test expects exactly one begin-upload, and its mark must equal the id the server
        // recorded after the previous upload.
        Assert.Equal(new[] { loaded.ToString() }, client.UploadMarks);
        Assert.Equal(2L, OnServer("SELECT count(*) FROM DocTes WHERE Nr IN (99, 100)"));
    }

    [Fact]
    public void AWrongPasswordIsRefused()
    {
        // The refusal surfaces as a WarningException that carries the server's message text
        // unchanged.
        var refused = Assert.Throws<One.Core.WarningException>(() => Client(0, SyncMode.Download, password: "wrong").SyncAll());
        Assert.Equal("Nome utente o password non validi", refused.Message);
    }

    [Fact]
    public async Task TheServerAnswersTheOnlineLookUpsFromItsDatabase()
    {
        SyncAll(0, SyncMode.Download);
        var stock = (await Client(27, SyncMode.Download).SendGetProgrStaByCodArt(1, "CAFFE1")).ToList();
        // Rows are sorted by warehouse, so the expected stock of 340 and 24 does not depend on the
        // order in which the server returns them.
        Assert.Equal(new[] { 340m, 24m }, stock.OrderBy(row => row.Key.CodMag).Select(row => row.Esis));
        // The year is taken from twenty days ago and cast to short, so in early January it is the
        // previous year.
        var delivered = Assert.Single(await Client(27, SyncMode.Download).SendGetDocStorByRigCol(1, "OC", (short)DateTime.Now.AddDays(-20).Year, "A", 1, 1));
        Assert.Equal("CAFFE1", delivered.CodArt);
    }
}
