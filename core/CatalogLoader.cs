using System.Security.Cryptography;
using System.Text.Json;
using AgoraCenter.Core.Models;

namespace AgoraCenter.Core;

/// <summary>Downloads the signed catalogue, verifies it and keeps a copy to fall back on.</summary>
public sealed class CatalogLoader
{
    // Stand-in publisher key: its private half is stubs/catalog-key.pem.
    private const string PublisherKey = """
        -----BEGIN PUBLIC KEY-----
        MFkwEwYHKoZIzj0CAQYIKoZIzj0DAQcDQgAEV2zfhbfCCMaMGXLe1IAvF+WNZ6Mk
        M6CYBdyk7HPURyo60u1NNU0grI+aJNu9RCuGBH3G1V7BCW6ILzrXACkwYw==
        -----END PUBLIC KEY-----
        """;

    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);

    private readonly HttpClient _http;
    private readonly string _url;
    private readonly string _folder;
    private readonly string _publicKey;

    public CatalogLoader(HttpClient http, string url, string folder, string publicKey = PublisherKey)
    {
        _http = http;
        _url = url;
        _folder = folder;
        _publicKey = publicKey;
    }

    public async Task<CatalogResult> LoadAsync()
    {
        var cache = Path.Combine(_folder, "catalog.json");
        string warning;
        try
        {
            var bytes = await _http.GetByteArrayAsync(_url);
            var signature = await _http.GetByteArrayAsync(_url + ".sig");
            using var key = ECDsa.Create();
            key.ImportFromPem(_publicKey);
            if (key.VerifyData(bytes, signature, HashAlgorithmName.SHA256, DSASignatureFormat.Rfc3279DerSequence))
            {
                var catalog = Parse(bytes);
                Directory.CreateDirectory(_folder);
                await File.WriteAllBytesAsync(cache, bytes);
                return new CatalogResult(catalog, false);
            }
            warning = "signature du catalogue invalide";
        }
        catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException)
        {
            warning = "serveur injoignable (" + ex.Message + ")";
        }
        if (!File.Exists(cache))
            throw new CatalogUnavailableException("Catalogue indisponible : " + warning + ", et aucune copie locale.");
        return new CatalogResult(Parse(await File.ReadAllBytesAsync(cache)), true, warning);
    }

    private static Catalog Parse(byte[] bytes) =>
        JsonSerializer.Deserialize<Catalog>(bytes, Json) ?? throw new JsonException("Catalogue vide.");
}
