using System.Security.Cryptography;
using System.Text;
using BriraRa.Data;
using BriraRa.Sync;
using One.Common.Constants;
using One.Common.Data;

namespace BriraRa.Tests;

/// <summary>
/// The app's sync client (SyncBriraRaClient.SyncAll, J21 and J22) against the server replacement.
/// </summary>
public class SyncClientTests : IDisposable
{
    readonly string root = Directory.CreateTempSubdirectory("syncapp").FullName;
    readonly SyncServer.Server server;
    readonly LocalStorage storage;

    public SyncClientTests()
    {
        server = new SyncServer.Server(Path.Combine(root, "server"));
        server.Start(0);
        storage = new LocalStorage(new DataProviderSQLite(), Path.Combine(root, "one.db"));
    }

    public void Dispose() => server.Dispose();

    void SyncAll(int subscriberSchemaVer, SyncMode direction)
    {
        var ticks = DateTime.Now.Ticks.ToString();
        var options = new SyncOptions(storage, "mobile", "dev1", "001", "OneMob01", "dev1", 1, subscriberSchemaVer, new LorleTec.Sync.One.PublicationMetadata())
        {
            Credentials = $"SHA256:{ticks}:001:{Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(ticks + "demo")))}:1",
            ServerAddress = "127.0.0.1:" + server.Port,
            SyncTmpPath = Path.Combine(root, "tmp"),
            SyncDirection = direction,
            SyncFiles = SyncFilesMode.None,
            SyncStatistics = SyncFilesMode.None,
            CodAge = "001",
            CodMag = 1,
        };
        new SyncBriraRaClient(options).SyncAll();
    }

    [Fact]
    public void InitThenOnlyChangesComeDownAndAnUploadReachesTheServer()
    {
        SyncAll(0, SyncMode.Download);
        Assert.Equal(3, storage.ExecuteScalarInt("SELECT count(*) FROM Anag"));

        using (var cn = new Mono.Data.Sqlite.SqliteConnection(server.ConnectionString))
        {
            cn.Open();
            using var cmd = cn.CreateCommand();
            cmd.CommandText = "UPDATE Anag SET RagSoc = 'Alimentari Verdi & Figli' WHERE Cod = 2";
            cmd.ExecuteNonQuery();
        }
        SyncAll(27, SyncMode.Download);
        Assert.Equal("Alimentari Verdi & Figli", storage.ExecuteScalarString("SELECT RagSoc FROM Anag WHERE Cod = 2"));

        storage.ExecuteNonQuery("INSERT INTO DocTes (Az, Tipo, Anno, Serie, Nr, Guid, VerRec, AnaTipo, AnaCod, Data, CodAge, ReplUid, SyncSta) " +
            "VALUES (1, 'OC', 2026, 'A', 99, '6f9619ff-8b86-d011-b42d-00c04fc964ff', 1, 'C', 1, '2026-12-13 10:00:00', '001', '001', 1)");
        SyncAll(27, SyncMode.Both);
        using var server_ = new Mono.Data.Sqlite.SqliteConnection(server.ConnectionString);
        server_.Open();
        using var count = server_.CreateCommand();
        count.CommandText = "SELECT count(*) FROM DocTes WHERE Nr = 99";
        Assert.Equal(1L, count.ExecuteScalar());
    }
}
