/*
 * Picks an asset's download rendition and preview rendition. The first content selection's file
 * extension chooses a media handler, whose options name the download and preview output formats. A
 * passed output wins when its format id matches a name; otherwise the last matching output of the
 * first content selection is used. Nothing is returned when the asset has no name or no download
 * rendition is found.
 */
using Cymevex.Alto.Plugins.Optimizely.Media;

namespace Cymevex.Alto.Plugins.Optimizely.PicturePark;

public class PictureParkContentResolver : IPictureParkContentResolver
{
    private readonly ICymevexMediaHandlerResolver _cymevexMediaHandlerResolver;

    public PictureParkContentResolver(ICymevexMediaHandlerResolver cymevexMediaHandlerResolver)
    {
        _cymevexMediaHandlerResolver = cymevexMediaHandlerResolver;
    }

    public PictureParkOutputContent? Resolve(PictureParkAsset asset, PictureParkOutput? output = null)
    {
        if (string.IsNullOrEmpty(asset.Name))
            return null;

        // Only the first content selection is consulted, both here and for the file extension.
        var originalContentOutputs = asset.ContentSelections.FirstOrDefault()?.Outputs;

        var contentSelectionNames = GetContentSelectionNames(asset);
        var downloadContentSelectionName = contentSelectionNames.downloadContentSelectionName;
        var previewContentSelectionName = contentSelectionNames.previewContentSelectionName;

        var selectedContent = output is not null && output.OutputFormatId == downloadContentSelectionName
            ? output
            : originalContentOutputs?.LastOrDefault(x => x.OutputFormatId == downloadContentSelectionName);

        if (selectedContent is null)
            return null;

        // A missing preview leaves PreviewContent null while the download rendition is still
        // returned.
        return new PictureParkOutputContent(selectedContent)
        {
            PreviewContent = output is not null && output.OutputFormatId == previewContentSelectionName
                ? output
                : originalContentOutputs?.LastOrDefault(x => x.OutputFormatId == previewContentSelectionName)
        };
    }

    private (string? downloadContentSelectionName, string? previewContentSelectionName) GetContentSelectionNames(PictureParkAsset asset)
    {
        var fileType = asset.ContentSelections.FirstOrDefault()?.Content.FileExtension;

        // Without an extension or a handler both names are null, so usually no output matches and
        // Resolve returns null.
        if (fileType is null)
            return (null, null);

        var handler = _cymevexMediaHandlerResolver.Resolve(fileType);

        if (handler is null)
            return (null, null);

        return (handler.MediaTypeOptions?.DownloadContentSelectionName, handler.MediaTypeOptions?.PreviewContentSelectionName);
    }
}
