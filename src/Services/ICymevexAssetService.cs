/*
 * Contract for importing assets into the CMS. AddOrUpdateAssetAsync creates or updates the media
 * for an asset. CheckAndUpdate compares an asset with existing media and returns a flag. Both take
 * front-end properties and a forceOverride switch.
 */
using Cymevex.Alto.Plugins.Optimizely.Media;
using Cymevex.Alto.Plugins.Optimizely.Models;
using Cymevex.Alto.Plugins.Optimizely.Models.Requests;
using Cymevex.Alto.Plugins.Optimizely.Models.Responses;

namespace Cymevex.Alto.Plugins.Optimizely.Services;

public interface ICymevexAssetService
{
    Task<CymevexAssetResponse> AddOrUpdateAssetAsync(ICymevexAsset asset, FrontEndProperties frontEndProperties, bool forceOverride = false);
    Task<bool> CheckAndUpdate(ICymevexAsset asset, ICymevexMedia cymevexMedia, FrontEndProperties frontEndProperties = null, bool forceOverride = false);
}
