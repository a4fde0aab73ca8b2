/*
 * Read-only view of a library asset as the plugin uses it: ids, original and preview URLs, sizes
 * and extensions, file size, hash, modified date and raw JSON.
 */
namespace Cymevex.Alto.Plugins.Optimizely.Models;

public interface ICymevexAsset
{
    string Id { get; }
    string? ContentId { get; }
    string Url { get; }
    string PreviewUrl { get; }
    string FileName { get; }
    int Width { get; }
    int Height { get; }

    string FileExtension { get; }
    string PreviewFileExtension { get; }
    int PreviewWidth { get; }
    int PreviewHeight { get; }

    long? FileSize { get; }
    string Hash { get; }
    DateTime? ModifiedDate { get; }

    string Json { get; }
}
