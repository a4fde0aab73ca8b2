/*
 * Maps one conversion preset from JSON: the rendition format it produces, an optional conversion
 * string and a locked flag; OutputFormatId defaults to empty.
 */
using System.Text.Json.Serialization;

namespace Cymevex.Alto.Plugins.Optimizely.PicturePark;

public record PictureParkConversionPreset
{
    public PictureParkConversionPreset()
    {
        OutputFormatId = string.Empty;
    }

    [JsonPropertyName("outputFormatId")]
    public string OutputFormatId { get; init; }

    [JsonPropertyName("conversion")]
    public string? Conversion { get; init; }

    [JsonPropertyName("locked")]
    public bool Locked { get; init; }
}
