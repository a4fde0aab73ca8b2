/*
 * Commerce-specific settings extending the base Cymevex options.
 */
namespace Cymevex.Alto.Plugins.Optimizely.Configuration;

public record CymevexCommerceOptions : CymevexOptions
{
    public bool PreventCommerceEditorIntegration { get; init; }
}
