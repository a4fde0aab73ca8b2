using Cymevex.Alto.Plugins.Optimizely.Configuration;

namespace Cymevex.Alto.Plugins.Optimizely;

public static class VersionResolver
{
    public static string Resolve(bool includeRevision = true)
    {
        return GetVersion();
    }

    private static string GetVersion()
    {
        return typeof(CymevexOptions).Assembly.GetName().Version?.ToString(4) ?? "1.0.0.0";
    }
}
