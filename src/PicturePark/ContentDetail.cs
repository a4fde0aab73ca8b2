/*
 * Maps a file's name, extension and byte size from JSON; an absent size reads as 0.
 */
using System.Text.Json.Serialization;

namespace Cymevex.Alto.Plugins.Optimizely.PicturePark;

public record ContentDetail
{
    [JsonPropertyName("fileName")]
    public string FileName { get; init; }

    [JsonPropertyName("fileExtension")]
    public string FileExtension { get; init; }

    [JsonPropertyName("fileSizeInBytes")]
    public long FileSizeInBytes { get; init; }
}
