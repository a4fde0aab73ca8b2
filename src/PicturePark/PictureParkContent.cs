/*
 * Maps one content item from JSON with its kind, identifier, rendition format identifiers and
 * optional conversion presets; Kind and ContentId start empty so absent properties stay non-null.
 */
using System.Text.Json.Serialization;

namespace Cymevex.Alto.Plugins.Optimizely.PicturePark;

public record PictureParkContent
{
    public PictureParkContent()
    {
        Kind = string.Empty;
        ContentId = string.Empty;
    }

    [JsonPropertyName("conversionPresets")]
    public ICollection<PictureParkConversionPreset>? ConversionPresets { get; init; }

    [JsonPropertyName("kind")]
    public string Kind { get; init; }

    [JsonPropertyName("contentId")]
    public string ContentId { get; init; }

    [JsonPropertyName("outputFormatIds")]
    public ICollection<string> OutputFormatIds { get; init; }
}
