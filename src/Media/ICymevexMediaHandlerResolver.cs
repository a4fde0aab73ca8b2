/*
 * Picks a media handler by file extension, by asset, or by a media type name such as those in
 * CymevexMediaType.
 */
using Cymevex.Alto.Plugins.Optimizely.Models;

namespace Cymevex.Alto.Plugins.Optimizely.Media;

public interface ICymevexMediaHandlerResolver
{
    ICymevexMediaHandler Resolve(string fileExtension);
    ICymevexMediaHandler Resolve(ICymevexAsset cymevexAsset);
    ICymevexMediaHandler ResolveByMediaType(string mediaType);
}
