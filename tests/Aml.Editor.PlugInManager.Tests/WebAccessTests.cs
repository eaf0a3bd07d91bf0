/*
 * Checks WebAccess.DownloadStream, which reads an address and hands the stream to a callback, for
 * a file URI and for an HTTP address served locally. For a missing address it returns false and
 * runs the fallback callback instead.
 */
using Aml.Editor.PlugInManager.Web;

namespace Aml.Editor.PlugInManager.Tests;

public class WebAccessTests
{
    /// <summary>
    /// Each download is compared byte for byte with these bytes, so the content must pass through
    /// unchanged.
    /// </summary>
    private static readonly byte[] Bytes = [0x50, 0x4B, 0x03, 0x04, 0xFF, 0xFE, 0x00, 0x80];

    private static byte[] ReadAll(Stream stream)
    {
        using var memory = new MemoryStream();
        stream.CopyTo(memory);
        return memory.ToArray();
    }

    [Fact]
    public async Task ReadsFileAddress()
    {
        // A binary file in a folder whose name holds a space.
        var folder = Directory.CreateTempSubdirectory("web access").FullName;
        File.WriteAllBytes(Path.Combine(folder, "data.zip"), Bytes);

        // AbsoluteUri percent-encodes the space in the folder name, so DownloadStream must map the
        // escaped URI back to the file.
        Assert.Equal(Bytes, await WebAccess.DownloadStream(new Uri(Path.Combine(folder, "data.zip")).AbsoluteUri, ReadAll, null));
        Directory.Delete(folder, true);
    }

    [Fact]
    public async Task ReadsHttpAddressAndFallsBackWhenMissing()
    {
        var folder = Directory.CreateTempSubdirectory("web").FullName;
        // The file sits at 1/main/data.zip under the served folder and is fetched below through
        // the raw/ prefix.
        File.WriteAllBytes(Path.Combine(Directory.CreateDirectory(Path.Combine(folder, "1", "main")).FullName, "data.zip"), Bytes);
        using var server = new GitHubServer.RepositoryServer(folder);
        var address = server.Start();
        var fellBack = false;

        Assert.Equal(Bytes, await WebAccess.DownloadStream($"{address}raw/1/main/data.zip", ReadAll, null));
        Assert.False(await WebAccess.DownloadStream($"{address}raw/1/main/missing.zip", _ => { }, () => fellBack = true));
        Assert.True(fellBack);
        Directory.Delete(folder, true);
    }
}
