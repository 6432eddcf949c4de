namespace AgoraCenter.Core.Models;

public sealed class AppEntry
{
    public string Id { get; init; } = "";
    public string Name { get; init; } = "";
    public string Description { get; init; } = "";
    public string? Icon { get; init; }
    public bool IsSoon { get; init; }
    public PlatformEntry? Windows { get; init; }
}
