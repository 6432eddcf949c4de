using System.Security.Cryptography;
using AgoraCenter.Core;

namespace AgoraCenter.Tests;

public sealed class DownloadTests : IProgress<DownloadProgress>
{
    private static readonly byte[] Body = "installer"u8.ToArray();
    private readonly string _dir = Directory.CreateTempSubdirectory().FullName;
    private double? _fraction;

    void IProgress<DownloadProgress>.Report(DownloadProgress value) => _fraction = value.Fraction;

    private Task<string> Download(string sha256) => new Downloader(new HttpClient(new Handler(new() { ["/setup.exe"] = Body })), _dir)
        .DownloadVerifiedAsync("http://test/setup.exe", sha256, this, default);

    [Fact]
    public async Task VerifiedDownloadReturnsFileAndReportsProgress()
    {
        var path = await Download(Convert.ToHexString(SHA256.HashData(Body)).ToLowerInvariant());
        Assert.Equal(Body, File.ReadAllBytes(path));
        Assert.Equal(1, _fraction);
    }

    [Fact]
    public async Task WrongHashThrowsAndLeavesNoFile()
    {
        await Assert.ThrowsAsync<CenterException>(() => Download("00"));
        Assert.Empty(Directory.GetFiles(_dir));
    }

    [Fact]
    public void CleanupStaleRemovesOnlyOldFiles()
    {
        string old = Path.Combine(_dir, "old"), fresh = Path.Combine(_dir, "new");
        File.WriteAllBytes(old, Body);
        File.WriteAllBytes(fresh, Body);
        File.SetLastWriteTimeUtc(old, DateTime.UtcNow.AddHours(-2));
        new Downloader(new HttpClient(), _dir).CleanupStale(TimeSpan.FromHours(1));
        Assert.Equal([fresh], Directory.GetFiles(_dir));
    }

    [Fact]
    public async Task RunAsyncReturnsTheInstallersExitCode() =>
        Assert.Equal(3, await new InstallerRunner().RunAsync("/bin/sh", "-c \"exit 3\"", default));
}
