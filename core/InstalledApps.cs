using System.Runtime.Versioning;
using Microsoft.Win32;

namespace AgoraCenter.Core;

[SupportedOSPlatform("windows")]
public static class InstalledApps
{
    /// <summary>DisplayVersion of the uninstall key, for the user then the machine (64 and 32 bits); null when absent.</summary>
    public static string? GetVersion(string uninstallKey)
    {
        var path = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\" + uninstallKey;
        foreach (var (hive, view) in new[] { (RegistryHive.CurrentUser, RegistryView.Default),
                     (RegistryHive.LocalMachine, RegistryView.Registry64), (RegistryHive.LocalMachine, RegistryView.Registry32) })
        {
            using var key = RegistryKey.OpenBaseKey(hive, view).OpenSubKey(path);
            if (key?.GetValue("DisplayVersion") is string version) return version;
        }
        return null;
    }
}
