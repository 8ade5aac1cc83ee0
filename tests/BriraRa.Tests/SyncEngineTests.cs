using System.Security.Cryptography;
using System.Text;
using System.Xml;
using LorleTec.Core.Net.SocketServer;
using LorleTec.Sync.One.Groups;
using LorleTec.Sync.SQLite.Subscriber;
using Mono.Data.Sqlite;

namespace BriraRa.Tests;

/// <summary>
/// The device's sync engine (SyncSession, SyncSubscriber, MessageClient) against the server replacement,
/// with the session order of SyncBriraRaClient.SyncAll for the main download group.
/// </summary>
public class SyncEngineTests : IDisposable
{
    readonly string root = Directory.CreateTempSubdirectory("sync").FullName;
    readonly SyncServer.Server server;

    public SyncEngineTests()
    {
        server = new SyncServer.Server(Path.Combine(root, "server"));
        server.Start(0);
    }

    public void Dispose() => server.Dispose();

    string Device => "Data Source=" + Path.Combine(root, "device.db");

    static string Call(MessageClient client, string action, string parameters)
    {
        var reply = Encoding.Unicode.GetString(client.Send($"<action><name>{action}</name><data encoding=\"none\"><parameters>{parameters}</parameters></data></action>", 30000));
        var doc = new XmlDocument();
        doc.LoadXml(reply);
        Assert.True(doc.SelectSingleNode("//status/code")!.InnerText == "OK", reply);
        return doc.SelectSingleNode("//data")!.InnerXml;
    }

    static string Field(string xml, string name) => System.Text.RegularExpressions.Regex.Match(xml, $"<{name}>(.*?)</{name}>").Groups[1].Value;

    static string Open(MessageClient client, string password = "demo")
    {
        var ticks = DateTime.Now.Ticks.ToString();
        var hash = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(ticks + password)));
        return Field(Call(client, "sync-open", $"<proto>3</proto><credential>SHA256:{ticks}:1:{hash}:1</credential><az>1</az><pubid>OneMob01</pubid><partid>1</partid>" +
            "<deviceid>dev1</deviceid><productline>mobile</productline><subscriberschemaver>27</subscriberschemaver><useragent>test</useragent><subscriberpartid>dev1</subscriberpartid>"), "session-id");
    }

    SyncSession NewSession(string sessionId) =>
        new SyncSession(2, sessionId, Path.Combine(root, "tmp"), Device, new LorleTec.Sync.One.PublicationMetadata(), new LorleTec.Sync.One.NamesResolver())
        { Az = 1, SubscriberPartId = "dev1", SubscriberSchemaVer = 27, DataPartId = "1", PublisherSchemaVer = 27 };

    /// <summary>One download of the main group; returns the number of rows received.</summary>
    int Download()
    {
        using var client = new MessageClient("127.0.0.1", server.Port);
        string sessionId = Open(client);
        using var session = NewSession(sessionId);
        var subscriber = new SyncSubscriber(session);
        var group = new MobileDownloadGroup(session);
        var transaction = subscriber.PrepareReceive(group);
        var reply = Call(client, "sync-begin-download", $"<session-id>{sessionId}</session-id><is-init>{session.IsInit}</is-init><group-name>MobileDownloadGroup</group-name><table-name></table-name><from-sync-data-id>{session.PrecSyncDataId}</from-sync-data-id>");
        string serverTransaction = Field(reply, "transaction-id");
        session.MaxSyncDataId = long.Parse(Field(reply, "to-sync-data-id"));
        session.ForceInit = bool.Parse(Field(reply, "is-init"));
        if (session.ForceInit)
        {
            subscriber.CreateSchema(group);
            using var cn = new SqliteConnection(Device);
            cn.Open();
            using var cmd = cn.CreateCommand();
            cmd.CommandText = string.Join("\n", File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "seed.sql")).Where(l => l.StartsWith("CREATE TABLE [SysSync")));
            cmd.ExecuteNonQuery();
        }
        subscriber.BeginReceive(transaction, group);
        foreach (XmlNode file in new XmlDocument { InnerXml = "<f>" + Field(reply, "files") + "</f>" }.DocumentElement!.ChildNodes)
        {
            var bytes = client.Send($"<action><name>sync-download-file</name><data encoding=\"none\"><parameters><session-id>{sessionId}</session-id><transaction-id>{serverTransaction}</transaction-id><file-name>{file.InnerText}</file-name></parameters></data></action>", 30000);
            File.WriteAllBytes(Path.Combine(session.SessionPathIn, transaction.Id + "_" + file.InnerText), bytes);
        }
        subscriber.ReceiveGroup(transaction);
        subscriber.Commit(transaction);
        Call(client, "sync-commit", $"<session-id>{sessionId}</session-id><transaction-id>{serverTransaction}</transaction-id>");
        Call(client, "sync-close", $"<session-id>{sessionId}</session-id>");
        return group.TableFiles.Values.Sum(t => t.TableStatistics.RecordReceived);
    }

    /// <summary>One upload of the device's changes; returns the replies to its parts.</summary>
    List<string> Upload(Func<string, string> partName)
    {
        using var client = new MessageClient("127.0.0.1", server.Port);
        string sessionId = Open(client);
        using var session = NewSession(sessionId);
        var subscriber = new SyncSubscriber(session);
        var group = new MobileUploadGroup(session);
        var transaction = subscriber.PrepareSend(group);
        var reply = Call(client, "sync-begin-upload", $"<session-id>{sessionId}</session-id><group-name>MobileUploadGroup</group-name><table-name></table-name><to-sync-data-id>{session.MaxSyncDataId}</to-sync-data-id>");
        string serverTransaction = Field(reply, "transaction-id");
        session.PrecSyncDataId = long.Parse(Field(reply, "from-sync-data-id"));
        subscriber.BeginSend(transaction, group);
        subscriber.SendGroup(transaction);
        var received = new List<string>();
        foreach (var part in Directory.GetFiles(session.SessionPathOut, transaction.Id + "_*"))
        {
            Assert.Contains("<startnow />", Call(client, "sync-upload-file", $"<session-id>{sessionId}</session-id><transaction-id>{serverTransaction}</transaction-id><file-name>{partName(Path.GetFileName(part).Substring(transaction.Id.Length + 1))}</file-name><file-length>{new FileInfo(part).Length}</file-length>"));
            using var stream = File.OpenRead(part);
            received.Add(Encoding.Unicode.GetString(client.Send(stream)));
        }
        Call(client, "sync-commit", $"<session-id>{sessionId}</session-id><transaction-id>{serverTransaction}</transaction-id>");
        subscriber.Commit(transaction);
        return received;
    }

    /// <summary>An order made on the device, not yet sent.</summary>
    internal const string NewDocument = "INSERT INTO DocTes (Az, Tipo, Anno, Serie, Nr, Guid, VerRec, AnaTipo, AnaCod, Data, CodAge, ReplUid, SyncSta) " +
        "VALUES (1, 'OC', 2026, 'A', 99, '6f9619ff-8b86-d011-b42d-00c04fc964ff', 1, 'C', 1, '2026-12-13 10:00:00', '1', '1', 1)";

    [Fact]
    public void ADocumentMadeOnTheDeviceIsHeldByTheServerAfterTheUpload()
    {
        Download();
        Scalar(Device, NewDocument);
        Assert.All(Upload(name => name), reply => Assert.Contains("<received>", reply));
        Assert.Equal(1L, Scalar(server.ConnectionString, "SELECT count(*) FROM DocTes WHERE Nr = 99 AND AnaCod = 1"));
    }

    [Fact]
    public void APartWhoseNameHasAWrongMd5IsRefused()
    {
        Download();
        Scalar(Device, NewDocument);
        Assert.All(Upload(name => "00000000000000000000000000000000" + Path.GetExtension(name)), reply => Assert.Contains("<code>ERR</code>", reply));
        Assert.Equal(0L, Scalar(server.ConnectionString, "SELECT count(*) FROM DocTes WHERE Nr = 99"));
    }

    static object Scalar(string connectionString, string sql)
    {
        using var cn = new SqliteConnection(connectionString);
        cn.Open();
        using var cmd = cn.CreateCommand();
        cmd.CommandText = sql;
        return cmd.ExecuteScalar();
    }

    [Fact]
    public void FirstSyncCreatesTheSchemaAndLoadsTheServersTablesThenOnlyChangesComeDown()
    {
        Assert.True(Download() > 10);
        Assert.Equal(5L, Scalar(Device, "SELECT count(*) FROM Anag"));
        Assert.Equal("mrossi", Scalar(Device, "SELECT UserName FROM TbAgenti WHERE Cod = '1'"));

        Scalar(server.ConnectionString, "UPDATE Anag SET RagSoc = 'Alimentari Verdi & Figli' WHERE Cod = 2");
        Assert.Equal(1, Download());
        Assert.Equal("Alimentari Verdi & Figli", Scalar(Device, "SELECT RagSoc FROM Anag WHERE Cod = 2"));
        Assert.Equal(5L, Scalar(Device, "SELECT count(*) FROM Anag"));
    }
}
