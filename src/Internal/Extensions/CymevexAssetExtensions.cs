/*
 * Builds the external identifier URIs used for identity mapping. Both overloads use the same
 * provider name, so a given ID yields the same URI whichever overload is called.
 */
using EPiServer.DataAbstraction;
using Cymevex.Alto.Plugins.Optimizely.Models;
using Cymevex.Alto.Plugins.Optimizely.PicturePark;
using System;

namespace Cymevex.Alto.Plugins.Optimizely.Internal.Extensions
{
    internal static class CymevexAssetExtensions
    {
        internal static Uri ConstructExternalIdentifier(this ICymevexAsset asset)
        {
            // Takes the ID from the asset itself and throws ArgumentNullException for a null
            // asset.
            ArgumentNullException.ThrowIfNull(asset);

            return MappedIdentity.ConstructExternalIdentifier("Cymevex.ContentPlatform", asset.ContentId);
        }

        internal static Uri ConstructExternalIdentifier(this PictureParkAsset asset, string assetid)
        {
            ArgumentNullException.ThrowIfNull(asset);

            // Uses the given ID instead of an ID from the asset; the job passes the content ID
            // read from the stored selection.
            return MappedIdentity.ConstructExternalIdentifier("Cymevex.ContentPlatform", assetid);
        }
    }
}
