/*
 * Immutable asset record set once through init accessors; string fields default to empty and
 * FileSize may stay null.
 */
namespace Cymevex.Alto.Plugins.Optimizely.Models;

public record CymevexAsset : ICymevexAsset
{
    public string Id { get; init; } = string.Empty;
    public string ContentId { get; init; } = string.Empty;
    public string Url { get; init; } = string.Empty;
    public string PreviewUrl { get; init; } = string.Empty;
    public string FileName { get; init; } = string.Empty;
    public string FileExtension { get; init; } = string.Empty;
    public string PreviewFileExtension { get; init; } = string.Empty;
    public long? FileSize { get; init; }
    public int Width { get; init; }
    public int Height { get; init; }
    public int PreviewWidth { get; init; }
    public int PreviewHeight { get; init; }
    public string Hash { get; init; }
    public string Json { get; init; } = string.Empty;
    /// <summary>
    /// Defaults to the local time at creation, but both output extensions set it explicitly,
    /// possibly to null.
    /// </summary>
    public DateTime? ModifiedDate { get; init; } = DateTime.Now;
}
