using System.Security.Cryptography;
using AgoraCenter.Core;

namespace AgoraCenter.Tests;

public sealed class CatalogTests
{
    private static readonly byte[] Json = """{"date":"2026-12-01T09:00:00Z","apps":[{"id":"notes"}]}"""u8.ToArray();
    private readonly string _dir = Directory.CreateTempSubdirectory().FullName;
    private readonly ECDsa _key = ECDsa.Create(ECCurve.NamedCurves.nistP256);

    private Task<CatalogResult> Load(byte[] json, byte[] signed) => new CatalogLoader(
        new HttpClient(new Handler(new() { ["/c.json"] = json, ["/c.json.sig"] = _key.SignData(signed, HashAlgorithmName.SHA256, DSASignatureFormat.Rfc3279DerSequence) })),
        "http://test/c.json", _dir, _key.ExportSubjectPublicKeyInfoPem()).LoadAsync();

    [Fact]
    public async Task VerifiedCatalogLoadsOnlineAndIsCached()
    {
        var result = await Load(Json, Json);
        Assert.False(result.IsOffline);
        Assert.Equal("notes", result.Catalog.Apps[0].Id);
        Assert.Equal(Json, File.ReadAllBytes(Path.Combine(_dir, "catalog.json")));
    }

    [Fact]
    public async Task BadSignatureFallsBackToCachedCopy()
    {
        await Load(Json, Json);
        var result = await Load("""{"apps":[]}"""u8.ToArray(), Json);
        Assert.True(result.IsOffline);
        Assert.Contains("signature", result.Warning);
        Assert.Equal("notes", result.Catalog.Apps[0].Id);
        Assert.Equal(2026, result.CatalogDate?.Year);
    }

    [Fact]
    public Task UnreachableServerWithoutCopyThrows() => Assert.ThrowsAsync<CatalogUnavailableException>(() =>
        new CatalogLoader(new HttpClient(new Handler([])), "http://test/c.json", _dir).LoadAsync());

    [Theory]
    [InlineData("v1.2.1", "1.2", true)]
    [InlineData("1.2", "1.2.0", false)]
    [InlineData("1.10", "1.9", true)]
    [InlineData("1.0", "1.0.1", false)]
    [InlineData("beta", "0.1", false)]
    public void IsNewerComparesNumericParts(string candidate, string current, bool newer) =>
        Assert.Equal(newer, VersionUtil.IsNewer(candidate, current));
}
