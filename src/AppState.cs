namespace AgoraCenter.ViewModels;

/// <summary>État affiché pour une application.</summary>
public enum AppState { Soon, UnavailableOnWindows, NotInstalled, UpToDate, UpdateAvailable }
