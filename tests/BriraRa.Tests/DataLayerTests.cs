/*
 * Checks the app's local data layer against a fresh SQLite database for each test instance. The
 * constructor makes a temporary folder and opens OneStorage on one.db for company 1 and user
 * "test". It then builds the sync subscriber schema from MobileDownloadGroup with an "init"
 * session at schema version 27, and adds the system tables through a SyncBriraRaClient subclass.
 * xUnit creates a new instance for each fact and calls Dispose afterwards, which closes the
 * storage. The facts write TbCamp rows through TbCampRepository and read them back with a LINQ
 * query, GetAll and Read.
 */
using BriraRa.Data;
using BriraRa.Entities;
using BriraRa.Repositories;
using BriraRa.Sync;
using LorleTec.Sync.One.Groups;
using LorleTec.Sync.SQLite.Subscriber;
using One.Repositories;

namespace BriraRa.Tests;

/// <summary>
/// The local data layer (One.Core.Data, OneStorage and the app's repositories) on a SQLite file with the
/// schema that the sync creates on an init: the main download group's tables, then the system tables.
/// </summary>
public class DataLayerTests : IDisposable
{
    readonly string root = Directory.CreateTempSubdirectory("data").FullName;
    readonly OneStorage storage;

    public DataLayerTests()
    {
        storage = new OneStorage(new DataProviderSQLite(), Path.Combine(root, "one.db")) { CodAz = 1, LoginUsername = "test" };
        using var session = new SyncSession(2, "init", Path.Combine(root, "tmp"), storage.ConnectionString, new LorleTec.Sync.One.PublicationMetadata(), new LorleTec.Sync.One.NamesResolver())
        { Az = 1, SubscriberSchemaVer = 27, PublisherSchemaVer = 27 };
        new SyncSubscriber(session).CreateSchema(new MobileDownloadGroup(session));
        SyncClient.CreateSystemTables(storage);
    }

    class SyncClient : SyncBriraRaClient
    {
        SyncClient(SyncOptions options) : base(options) { }

        public static void CreateSystemTables(OneStorage storage) =>
            new SyncClient(new SyncOptions(storage, "mobile", "dev1", "001", "OneMob01", "dev1", 1, 27, new LorleTec.Sync.One.PublicationMetadata()) { ServerAddress = "127.0.0.1" })
                .CreateSytemTables(storage);
    }

    public void Dispose() => storage.Close();

    [Fact]
    public void QueryWhereReadsTheMatchingRowsOfTheCompany()
    {
        var repository = new TbCampRepository(storage);
        repository.Create(new TbCamp(new TbCampKey(1, 1)) { Des = "Promo estate" });
        repository.Create(new TbCamp(new TbCampKey(2, 1)) { Des = "Promo estate" });
        repository.Create(new TbCamp(new TbCampKey(1, 2)) { Des = "Autunno" });

        short az = storage.CodAz;
        // The upper-case "ESTATE" still matches "Promo estate", so the text test ignores case. Of
        // the three rows, (1,2) fails the text test and (2,1) fails Az == 1, which leaves (1,1)
        // and shows that Az is the key's first part.
        var found = repository.Query().Where(item => item.Key.Az == az && item.Des.Contains("ESTATE")).ToArray();

        Assert.Equal(new TbCampKey(1, 1), Assert.Single(found).Key);
        // GetAll returns 2 of the 3 rows, (1,1) and (1,2), the ones whose Az equals CodAz 1, so it
        // reads only the storage's company.
        Assert.Equal(2, repository.GetAll().Count());
    }

    [Fact]
    public void ARowWrittenInATransactionScopeThatIsNotCompletedIsRolledBack()
    {
        var repository = new TbCampRepository(storage);
        using (new One.Core.Data.TransactionScope())
            repository.Create(new TbCamp(new TbCampKey(1, 9)) { Des = "Bozza" });

        Assert.False(repository.Read(new TbCampKey(1, 9)).Exists);
    }
}
