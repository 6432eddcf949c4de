namespace AgoraCenter.Core.Models;

public sealed class PlatformEntry
{
    public string Version { get; init; } = "";
    public string Url { get; init; } = "";
    public string Sha256 { get; init; } = "";
    public string? SilentArgs { get; init; }
    /// <summary>Key of the installed application in Windows' uninstall list.</summary>
    public string UninstallKey { get; init; } = "";
}
