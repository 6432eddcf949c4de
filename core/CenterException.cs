namespace AgoraCenter.Core;

/// <summary>Its message is user-ready French, shown as it is.</summary>
public sealed class CenterException(string message) : Exception(message);
