/*
 * Base for media handlers: subclasses give the media type name and asset URL, while metadata
 * syncing passes the configured property mappings, or null before options arrive, to the
 * synchronizer.
 */
using EPiServer.Core;
using Cymevex.Alto.Plugins.Optimizely.Configuration;
using Cymevex.Alto.Plugins.Optimizely.Metadata;
using Cymevex.Alto.Plugins.Optimizely.Models;

namespace Cymevex.Alto.Plugins.Optimizely.Media;

public abstract class MediaHandlerBase : ICymevexMediaHandler
{
    protected readonly IMetadataSynchronizer MetadataSynchronizer;

    public abstract string MediaType { get; }

    public abstract string GetAssetUrl(ICymevexAsset asset);

    public CymevexMediaTypeOptions? MediaTypeOptions { get; private set; }

    protected MediaHandlerBase(IMetadataSynchronizer metadataSynchronizer)
    {
        MetadataSynchronizer = metadataSynchronizer;
    }

    public Task SyncMetadataAsync(MediaData mediaData, ICymevexAsset asset)
    {
        return MetadataSynchronizer.SyncMetadataAsync(mediaData, asset, MediaTypeOptions?.MetadataPropertyMappings);
    }

    public void SetMediaTypeOptionsIfNull(CymevexMediaTypeOptions cymevexMediaTypeOptions)
    {
        // Later calls are ignored, so options set once are never replaced.
        MediaTypeOptions ??= cymevexMediaTypeOptions;
    }
}
