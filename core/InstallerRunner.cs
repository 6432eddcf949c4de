using System.Diagnostics;

namespace AgoraCenter.Core;

/// <summary>Starts installers with shell execute, so that Windows can ask for elevation.</summary>
public sealed class InstallerRunner
{
    public void Start(string exe, string args) => Launch(exe, args).Dispose();

    public async Task<int> RunAsync(string exe, string args, CancellationToken ct)
    {
        using var process = Launch(exe, args);
        await process.WaitForExitAsync(ct);
        return process.ExitCode;
    }

    private static Process Launch(string exe, string args) =>
        Process.Start(new ProcessStartInfo(exe, args) { UseShellExecute = true })
        ?? throw new CenterException("L'installeur n'a pas pu être lancé.");
}
