using System.Security.Cryptography;
using System.Text;
using BriraRa.Data;
using BriraRa.Sync;
using One.Common.Constants;
using One.Repositories;

namespace BriraRa.Tests;

/// <summary>
/// The app's sync client (SyncBriraRaClient.SyncAll, J21 and J22) against the server replacement.
/// </summary>
public class SyncClientTests : IDisposable
{
    readonly string root = Directory.CreateTempSubdirectory("syncapp").FullName;
    readonly SyncServer.Server server;
    readonly OneStorage storage;

    public SyncClientTests()
    {
        server = new SyncServer.Server(Path.Combine(root, "server"));
        server.Start(0);
        storage = new OneStorage(new DataProviderSQLite(), Path.Combine(root, "one.db")) { CodAz = 1 };
    }

    public void Dispose() => server.Dispose();

    string Catalogue => Path.Combine(root, "Catalogo");

    string Resources => Path.Combine(root, "ResourceFiles");

    SyncBriraRaClient Client(int subscriberSchemaVer, SyncMode direction, bool init = false, string password = "demo")
    {
        var ticks = DateTime.Now.Ticks.ToString();
        return new SyncBriraRaClient(new SyncOptions(storage, "mobile", "dev1", "1", "OneMob01", "dev1", 1, subscriberSchemaVer, new LorleTec.Sync.One.PublicationMetadata())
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
        });
    }

    void SyncAll(int subscriberSchemaVer, SyncMode direction, bool init = false) => Client(subscriberSchemaVer, direction, init).SyncAll();

    /// <summary>An order made on the device, not yet sent.</summary>
    const string NewDocument = "INSERT INTO DocTes (Az, Tipo, Anno, Serie, Nr, Guid, VerRec, AnaTipo, AnaCod, Data, CodAge, ReplUid, SyncSta) " +
        "VALUES (1, 'OC', 2026, 'A', 99, '6f9619ff-8b86-d011-b42d-00c04fc964ff', 1, 'C', 1, '2026-12-13 10:00:00', '1', '1', 1)";

    [Fact]
    public void InitThenOnlyChangesComeDownAndAnUploadReachesTheServer()
    {
        SyncAll(0, SyncMode.Download, init: true);
        Assert.Equal(5, storage.ExecuteScalarInt("SELECT count(*) FROM Anag"));
        Assert.Equal(4, storage.ExecuteScalarInt("SELECT count(*) FROM StatViste"));
        Assert.True(File.Exists(Path.Combine(Catalogue, "caffe1.png")));
        Assert.True(File.Exists(Path.Combine(Resources, "template.xml")));

        using (var cn = new Mono.Data.Sqlite.SqliteConnection(server.ConnectionString))
        {
            cn.Open();
            using var cmd = cn.CreateCommand();
            cmd.CommandText = "UPDATE Anag SET RagSoc = 'Alimentari Verdi & Figli' WHERE Cod = 2";
            cmd.ExecuteNonQuery();
        }
        SyncAll(27, SyncMode.Download);
        Assert.Equal("Alimentari Verdi & Figli", storage.ExecuteScalarString("SELECT RagSoc FROM Anag WHERE Cod = 2"));

        storage.ExecuteNonQuery(NewDocument);
        SyncAll(27, SyncMode.Both);
        using var server_ = new Mono.Data.Sqlite.SqliteConnection(server.ConnectionString);
        server_.Open();
        using var count = server_.CreateCommand();
        count.CommandText = "SELECT count(*) FROM DocTes WHERE Nr = 99";
        Assert.Equal(1L, count.ExecuteScalar());
    }

    [Fact]
    public void AWrongPasswordIsRefused()
    {
        var refused = Assert.Throws<One.Core.WarningException>(() => Client(0, SyncMode.Download, password: "wrong").SyncAll());
        Assert.Equal("Nome utente o password non validi", refused.Message);
    }

    [Fact]
    public async Task TheServerAnswersTheOnlineLookUpsFromItsDatabase()
    {
        SyncAll(0, SyncMode.Download);
        var stock = (await Client(27, SyncMode.Download).SendGetProgrStaByCodArt(1, "CAFFE1")).ToList();
        Assert.Equal(new[] { 340m, 24m }, stock.OrderBy(row => row.Key.CodMag).Select(row => row.Esis));
        var delivered = Assert.Single(await Client(27, SyncMode.Download).SendGetDocStorByRigCol(1, "OC", (short)DateTime.Now.AddDays(-20).Year, "A", 1, 1));
        Assert.Equal("CAFFE1", delivered.CodArt);
    }
}
