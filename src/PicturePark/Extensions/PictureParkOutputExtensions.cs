/*
 * Builds CymevexAsset records from a fetched asset plus its output content. File name, extension,
 * size, dimensions and hash come from the download output, while the preview URL, extension and
 * dimensions come from the optional preview output. The source asset itself is serialized into
 * Json with the caller's options. Both overloads map the same fields and differ only in the source
 * type.
 */
using System.Text.Json;
using Cymevex.Alto.Plugins.Optimizely.Models;

namespace Cymevex.Alto.Plugins.Optimizely.PicturePark.Extensions;

internal static class PictureParkOutputExtensions
{
    /// <summary>
    /// DownloadContent and its Detail are read without null checks and must be present. A missing
    /// PreviewContent yields empty preview strings and zero preview dimensions.
    /// </summary>
    public static ICymevexAsset ToCymevexAsset(this PictureParkContentSelection contentSelection,
        PictureParkOutputContent outputContent, JsonSerializerOptions jsonSerializerOptions)
    {
        // ModifiedDate is always assigned here, so an asset without an audit gets null instead of
        // the record's default of the current time.
        return new CymevexAsset
        {
            Id = contentSelection.Id,
            ContentId = outputContent.DownloadContent.ContentId,
            Url = outputContent.DownloadContent.ViewUrl ?? string.Empty,
            PreviewUrl = outputContent.PreviewContent?.ViewUrl ?? string.Empty,
            FileName = outputContent.DownloadContent.Detail.OriginalFileName ?? string.Empty,
            FileExtension = outputContent.DownloadContent.Detail.FileExtension ?? string.Empty,
            PreviewFileExtension = outputContent.PreviewContent?.Detail.FileExtension ?? string.Empty,
            FileSize = outputContent.DownloadContent.Detail.FileSizeInBytes,
            Width = outputContent.DownloadContent.Detail.Width,
            Height = outputContent.DownloadContent.Detail.Height,
            PreviewWidth = outputContent.PreviewContent?.Detail.Width ?? 0,
            PreviewHeight = outputContent.PreviewContent?.Detail.Height ?? 0,
            Hash = outputContent.DownloadContent.Detail.Sha1Hash,
            ModifiedDate = contentSelection?.Audit?.ModificationDate,
            Json = JsonSerializer.Serialize(contentSelection, jsonSerializerOptions)
        };
    }

    /// <summary>
    /// Same mapping as the overload above, for a PictureParkAsset source; keep the two in step when
    /// adding or changing fields.
    /// </summary>
    public static ICymevexAsset ToCymevexAsset(this PictureParkAsset pictureParkAsset,
        PictureParkOutputContent outputContent, JsonSerializerOptions jsonSerializerOptions)
    {
        return new CymevexAsset
        {
            Id = pictureParkAsset.Id,
            ContentId = outputContent.DownloadContent.ContentId,
            Url = outputContent.DownloadContent.ViewUrl ?? string.Empty,
            PreviewUrl = outputContent.PreviewContent?.ViewUrl ?? string.Empty,
            FileName = outputContent.DownloadContent.Detail.OriginalFileName ?? string.Empty,
            FileExtension = outputContent.DownloadContent.Detail.FileExtension ?? string.Empty,
            PreviewFileExtension = outputContent.PreviewContent?.Detail.FileExtension ?? string.Empty,
            FileSize = outputContent.DownloadContent.Detail.FileSizeInBytes,
            Width = outputContent.DownloadContent.Detail.Width,
            Height = outputContent.DownloadContent.Detail.Height,
            PreviewWidth = outputContent.PreviewContent?.Detail.Width ?? 0,
            PreviewHeight = outputContent.PreviewContent?.Detail.Height ?? 0,
            Hash = outputContent.DownloadContent.Detail.Sha1Hash,
            ModifiedDate = pictureParkAsset?.Audit?.ModificationDate,
            Json = JsonSerializer.Serialize(pictureParkAsset, jsonSerializerOptions)
        };
    }
}
