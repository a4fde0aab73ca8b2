/*
 * Holds a single URL read from JSON, empty when the property is absent.
 */
using System.Text.Json.Serialization;

namespace Cymevex.Alto.Plugins.Optimizely.PicturePark;

public record PictureParkData
{
    public PictureParkData()
    {
        Url = string.Empty;
    }

    [JsonPropertyName("url")]
    public string Url { get; init; }
}
