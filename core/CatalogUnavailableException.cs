namespace AgoraCenter.Core;

/// <summary>No catalogue online nor cached; the message is shown as it is.</summary>
public sealed class CatalogUnavailableException(string message) : Exception(message);
