/*
 * Turns a media item's stored Cymevex JSON back into an asset object using default serializer
 * settings, so property names must match case-sensitively.
 */
using Cymevex.Alto.Plugins.Optimizely.Media;
using System.Text.Json;

namespace Cymevex.Alto.Plugins.Optimizely.Extensions
{
    public static class CymevexMediaExtensions
    {
        public static TAsset ToAsset<TAsset>(this ICymevexMedia cymevexMedia)
        {
            return JsonSerializer.Deserialize<TAsset>(cymevexMedia.CymevexJson);
        }
    }
}
