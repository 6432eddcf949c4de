using AgoraCenter.Core.Models;

namespace AgoraCenter.Core;

/// <summary>Warning says why the cached copy is shown.</summary>
public sealed record CatalogResult(Catalog Catalog, bool IsOffline, string? Warning = null)
{
    public DateTimeOffset? CatalogDate => Catalog.Date;
}
