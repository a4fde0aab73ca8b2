/*
 * Records that System.Text.Json fills from the asset library's JSON for one rendition of a file
 * and its file details. The parameterless constructor runs before the properties are set, so an
 * absent contentId, outputFormatId or detail leaves an empty string or an empty detail record
 * rather than null.
 */
using System.Text.Json.Serialization;

namespace Cymevex.Alto.Plugins.Optimizely.PicturePark;

public record PictureParkOutput
{
    public PictureParkOutput()
    {
        ContentId = string.Empty;
        OutputFormatId = string.Empty;
        Detail = new PictureParkDetail();
    }

    [JsonPropertyName("contentId")]
    public string ContentId { get; init; }

    /// <summary>
    /// The content resolver compares this value with the media handler's format names to pick the
    /// download and preview renditions.
    /// </summary>
    [JsonPropertyName("outputFormatId")]
    public string OutputFormatId { get; init; }

    [JsonPropertyName("viewUrl")]
    public string ViewUrl { get; init; }

    [JsonPropertyName("downloadUrl")]
    public string DownloadUrl { get; init; }

    [JsonPropertyName("detail")]
    public PictureParkDetail Detail { get; init; }

    [JsonPropertyName("dynamicRendering")]
    public bool DynamicRendering { get; init; }

    /// <summary>
    /// Read from the enum member's name as a JSON string rather than from a number.
    /// </summary>
    [JsonPropertyName("renderingState")]
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public OutputRenderingState RenderingState { get; init; }
}

public record PictureParkDetail
{
    [JsonPropertyName("fileExtension")]
    public string? FileExtension { get; init; }

    [JsonPropertyName("filePath")]
    public string? FilePath { get; init; }

    /// <summary>
    /// Nullable, so an absent size stays null instead of becoming 0.
    /// </summary>
    [JsonPropertyName("fileSizeInBytes")]
    public long? FileSizeInBytes { get; init; }

    [JsonPropertyName("sha1Hash")]
    public string? Sha1Hash { get; init; }

    [JsonPropertyName("originalFileName")]
    public string? OriginalFileName { get; init; }

    /// <summary>
    /// Width and Height are non-nullable and read as 0 when absent.
    /// </summary>
    [JsonPropertyName("width")]
    public int Width { get; init; }

    [JsonPropertyName("height")]
    public int Height { get; init; }
}
