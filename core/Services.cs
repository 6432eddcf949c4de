using System.Reflection;

namespace AgoraCenter.Core;

public sealed class Services
{
    public static string CurrentVersion { get; } = Assembly.GetEntryAssembly()?.GetName().Version?.ToString(3) ?? "0.0.0";

    public Services()
    {
        var data = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "AgoraCenter");
        var url = Environment.GetEnvironmentVariable("AGORA_CATALOG_URL") ?? "http://localhost:8000/catalog.json";
        Catalog = new CatalogLoader(Http, url, data);
        Downloader = new Downloader(Http, Path.Combine(data, "downloads"));
    }

    /// <summary>Shared by the catalogue, the downloads and the icons.</summary>
    public HttpClient Http { get; } = new();
    public CatalogLoader Catalog { get; }
    public Downloader Downloader { get; }
    public InstallerRunner Runner { get; } = new();
}
