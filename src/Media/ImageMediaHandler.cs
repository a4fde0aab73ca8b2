/*
 * Handles the Image media type, building the download address from the asset URL and the
 * configured preferred download width, or a null width when no options were set.
 */
using Cymevex.Alto.Plugins.Optimizely.Assets;
using Cymevex.Alto.Plugins.Optimizely.Metadata;
using Cymevex.Alto.Plugins.Optimizely.Models;

namespace Cymevex.Alto.Plugins.Optimizely.Media;

public class ImageMediaHandler(
    IImageUrlResolver imageUrlResolver,
    IMetadataSynchronizer metadataSynchronizer) : MediaHandlerBase(metadataSynchronizer)
{
    public override string MediaType => CymevexMediaType.Image;
    public override string GetAssetUrl(ICymevexAsset asset)
    {
        return imageUrlResolver.GetUrl(asset.Url, MediaTypeOptions?.PreferredDownloadWidth);
    }
}
