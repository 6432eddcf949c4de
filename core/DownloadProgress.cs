namespace AgoraCenter.Core;

/// <summary>Fraction from 0 to 1; null when the size is unknown.</summary>
public readonly record struct DownloadProgress(double? Fraction);
