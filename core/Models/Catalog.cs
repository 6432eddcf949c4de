namespace AgoraCenter.Core.Models;

public sealed class Catalog
{
    public DateTimeOffset? Date { get; init; }
    /// <summary>The program's own entry, for its self-update.</summary>
    public AppEntry? Center { get; init; }
    public List<AppEntry> Apps { get; init; } = [];
}
