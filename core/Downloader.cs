using System.Security.Cryptography;

namespace AgoraCenter.Core;

/// <summary>Téléchargements d'installeurs vérifiés par SHA-256.</summary>
public sealed class Downloader
{
    private readonly HttpClient _http;
    private readonly string _folder;

    public Downloader(HttpClient http, string folder)
    {
        _http = http;
        _folder = folder;
    }

    /// <summary>Returns the file's path; a cancel leaves the partial file to CleanupStale.</summary>
    public async Task<string> DownloadVerifiedAsync(string url, string sha256, IProgress<DownloadProgress>? progress, CancellationToken ct)
    {
        Directory.CreateDirectory(_folder);
        var path = Path.Combine(_folder, Guid.NewGuid() + Path.GetExtension(new Uri(url).LocalPath));
        using var response = await _http.GetAsync(url, HttpCompletionOption.ResponseHeadersRead, ct);
        response.EnsureSuccessStatusCode();
        long? length = response.Content.Headers.ContentLength;
        using var hash = IncrementalHash.CreateHash(HashAlgorithmName.SHA256);
        await using (var input = await response.Content.ReadAsStreamAsync(ct))
        await using (var output = File.Create(path))
        {
            var buffer = new byte[81920];
            long done = 0;
            int read;
            while ((read = await input.ReadAsync(buffer, ct)) > 0)
            {
                await output.WriteAsync(buffer.AsMemory(0, read), ct);
                hash.AppendData(buffer, 0, read);
                done += read;
                progress?.Report(new DownloadProgress(length > 0 ? (double)done / length : null));
            }
        }
        if (Convert.ToHexString(hash.GetHashAndReset()).Equals(sha256, StringComparison.OrdinalIgnoreCase)) return path;
        File.Delete(path);
        throw new CenterException("Le fichier téléchargé est corrompu (empreinte SHA-256 différente).");
    }

    public void CleanupStale(TimeSpan maxAge)
    {
        if (!Directory.Exists(_folder)) return;
        foreach (var file in Directory.GetFiles(_folder))
        {
            // A file still in use is left for a later clean-up.
            try { if (DateTime.UtcNow - File.GetLastWriteTimeUtc(file) > maxAge) File.Delete(file); }
            catch (IOException) { }
            catch (UnauthorizedAccessException) { }
        }
    }
}
