namespace Cymevex.Alto.Plugins.Optimizely.Models;

/// <summary>
/// Kinds of asset whose names are the UI hints the property editors are registered for.
/// </summary>
public enum AssetType
{
    image,
    video
}
