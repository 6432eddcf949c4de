namespace AgoraCenter.Core;

public static class VersionUtil
{
    public static string Normalize(string version)
    {
        version = version.Trim();
        return version.StartsWith('v') ? version[1..] : version;
    }

    /// <summary>Numeric parts compared one by one, missing ones as 0; an unparsable candidate is never newer.</summary>
    public static bool IsNewer(string candidate, string current)
    {
        var a = Parse(candidate);
        if (a is null) return false;
        var b = Parse(current) ?? [];
        for (int i = 0; i < Math.Max(a.Length, b.Length); i++)
        {
            int x = i < a.Length ? a[i] : 0, y = i < b.Length ? b[i] : 0;
            if (x != y) return x > y;
        }
        return false;
    }

    private static int[]? Parse(string version)
    {
        var parts = Normalize(version).Split('.');
        var numbers = new int[parts.Length];
        for (int i = 0; i < parts.Length; i++)
            if (!int.TryParse(parts[i], out numbers[i])) return null;
        return numbers;
    }
}
