/*
 * Handles the Pdf media type, returning the asset's own URL unchanged as its download address.
 */
using Cymevex.Alto.Plugins.Optimizely.Metadata;
using Cymevex.Alto.Plugins.Optimizely.Models;

namespace Cymevex.Alto.Plugins.Optimizely.Media;

public class PdfMediaHandler(IMetadataSynchronizer metadataSynchronizer) : MediaHandlerBase(metadataSynchronizer)
{
    public override string MediaType => CymevexMediaType.Pdf;
    public override string GetAssetUrl(ICymevexAsset asset)
    {
        return asset.Url;
    }
}
