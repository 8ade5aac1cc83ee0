/*
 * Drives the file commands of a sync session on disk, with no server: random data is archived,
 * split, hashed, copied into the incoming folder, checked, joined and uncompressed, and must come
 * back byte for byte. Each command reports success through the bool returned by Execute. Each step
 * reads the files the previous step left behind, so the order cannot change. Flipping one bit in a
 * copied part must then make the hash check fail.
 */
using System.Security.Cryptography;
using LorleTec.Sync.Common.Commands;
using LorleTec.Sync.SQLite.Subscriber;

namespace BriraRa.Tests;

/// <summary>
/// The file commands of a sync transaction: a table's data archived, cut into 5 MB parts named by their MD5,
/// checked and joined back on the other side (PrepareArchiveCommand's order).
/// </summary>
public class SyncCommandsTests
{
    [Fact]
    public void ATableIsArchivedSplitHashedCheckedAndJoinedBackWhole_AndAChangedPartIsRefused()
    {
        var root = Directory.CreateTempSubdirectory("synccmd").FullName;
        // The session sits on an in-memory SQLite connection and is disposed at the end of the
        // test through using.
        using var session = new SyncSession(2, "s1", root, "Data Source=:memory:", new LorleTec.Sync.One.PublicationMetadata(), new LorleTec.Sync.One.NamesResolver()) { Az = 1, SubscriberPartId = "dev" };
        var outPath = Path.Combine(session.SessionTmpPathOut, "t1");
        Directory.CreateDirectory(outPath);
        // Random bytes barely compress, so the 11 MB archive stays above 10 MB, and 5 MB parts
        // give exactly 3 pieces (5, 5 and about 1).
        var data = RandomNumberGenerator.GetBytes(11 * 1024 * 1024);
        File.WriteAllBytes(Path.Combine(outPath, "TbIva.TbIva.data"), data);

        Assert.True(new ArchiveDataCommand(session, "t1", new LorleTec.Sync.One.Tables.TbIva(session, null)).Execute());
        // The archive is renamed to t1.compress because the split, join and uncompress steps all
        // work on that name.
        File.Move(Path.Combine(outPath, "TbIva.archive"), Path.Combine(outPath, "t1.compress"));
        Assert.True(new SplitFileCommand(session, "t1", Path.Combine(outPath, "t1.compress")).Execute());
        // The pattern matches the split parts by their two-character suffix. Hashing renames each
        // part to t1_<md5>.compress_NN, which the glob on the next line relies on.
        Assert.True(new HashFilesCommand(outPath, "t1.compress_??").Execute());
        var parts = Directory.GetFiles(outPath, "t1_*.compress_??").OrderBy(f => f).ToArray();
        Assert.Equal(3, parts.Length);
        // Only the first part's name is checked against its MD5. The comparison ignores case
        // because Convert.ToHexString returns uppercase.
        Assert.Equal(Convert.ToHexString(MD5.HashData(File.ReadAllBytes(parts[0]))), Path.GetFileNameWithoutExtension(parts[0]).Split('_')[1], ignoreCase: true);

        var inPath = session.SessionPathIn;
        Directory.CreateDirectory(inPath);
        foreach (var part in parts)
            File.Copy(part, Path.Combine(inPath, Path.GetFileName(part)));
        Assert.True(new CheckHashFilesCommand(inPath, "*_*.compress_??").Execute());
        Assert.True(new JoinFileCommand(session, "t1", Path.Combine(inPath, "t1.compress")).Execute());
        var unpacked = Path.Combine(root, "unpacked");
        Assert.True(new UnCompressFileCommand(session, "t1", Path.Combine(inPath, "t1.compress"), unpacked).Execute());
        Assert.Equal(data, File.ReadAllBytes(Path.Combine(unpacked, "TbIva.TbIva.data")));

        var changed = File.ReadAllBytes(parts[1]);
        // XOR with 1 flips the lowest bit of byte 10, so the content changes while the length
        // stays the same. Only the copy in the incoming folder changes, and its name still carries
        // the old hash.
        changed[10] ^= 1;
        File.WriteAllBytes(Path.Combine(inPath, Path.GetFileName(parts[1])), changed);
        Assert.False(new CheckHashFilesCommand(inPath, "*_*.compress_??").Execute());
    }
}
