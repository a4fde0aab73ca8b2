/*
 * Copies the URL, preview URL, JSON and content hash from an asset onto a media item, overwriting
 * earlier values; it does not save, so the caller must persist the media.
 */
using EPiServer.Core;
using Cymevex.Alto.Plugins.Optimizely.Media;
using Cymevex.Alto.Plugins.Optimizely.Models;

namespace Cymevex.Alto.Plugins.Optimizely.Internal.Extensions
{
    internal static class CymevexMediaExtensions
    {
        internal static void AssignDataFromAsset(this ICymevexMedia media, ICymevexAsset asset)
        {
            media.CymevexUrl = asset.Url;
            media.CymevexPreviewUrl = asset.PreviewUrl;
            media.CymevexJson = asset.Json;
            media.CymevexContentHash = asset.Hash;
        }
    }
}
