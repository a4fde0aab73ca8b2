/*
 * Contract for copying an asset's metadata onto CMS media, guided by a dictionary of property
 * mappings.
 */
using EPiServer.Core;

using Cymevex.Alto.Plugins.Optimizely.Models;

namespace Cymevex.Alto.Plugins.Optimizely.Metadata;

public interface IMetadataSynchronizer
{
    Task SyncMetadataAsync(MediaData mediaData, ICymevexAsset asset, Dictionary<string, string> metadataPropertyMappings);
}
