/*
 * Behavior for one media type: building an asset's URL and copying its metadata onto CMS media.
 * SetMediaTypeOptionsIfNull is internal, so only code in this assembly can call it.
 */
using EPiServer.Core;

using Cymevex.Alto.Plugins.Optimizely.Configuration;
using Cymevex.Alto.Plugins.Optimizely.Models;

namespace Cymevex.Alto.Plugins.Optimizely.Media;

public interface ICymevexMediaHandler
{
    string MediaType { get; }
    CymevexMediaTypeOptions? MediaTypeOptions { get; }

    string GetAssetUrl(ICymevexAsset asset);
    Task SyncMetadataAsync(MediaData mediaData, ICymevexAsset asset);

    internal void SetMediaTypeOptionsIfNull(CymevexMediaTypeOptions cymevexMediaTypeOptions);
}
