/*
 * Holds request values naming a content reference and property, plus an optional image width and a
 * TinyMCE flag.
 */
namespace Cymevex.Alto.Plugins.Optimizely.Models.Requests;

public record FrontEndProperties
{
    public string ContentReferenceId { get; init; } = string.Empty;
    public string PropertyName { get; init; } = string.Empty;
    public int? ImageWidth { get; init; }
    public bool IsTinyMce { get; init; }
}
