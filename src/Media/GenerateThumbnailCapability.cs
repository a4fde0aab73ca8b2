/*
 * Decides which content gets the generateThumbnail capability. An image qualifies when it has
 * binary data, does not come from an external provider and is not named with an .svg extension in
 * any case. Other media of this plugin qualify only when they already have a thumbnail and their
 * extension resolves to a handler; anything else is refused.
 */
using EPiServer.Cms.Shell.UI.Rest.Capabilities;
using EPiServer.Core;

namespace Cymevex.Alto.Plugins.Optimizely.Media;

public class GenerateThumbnailCapability(ICymevexMediaHandlerResolver cymevexMediaHandlerResolver)
    : IContentCapability
{
    public string Key => "generateThumbnail";

    public int SortOrder => 10;

    private readonly string[] _ignoredExtensions = [".svg"];
    public bool IsCapable(IContent content)
    {
        if (content is ImageData imageData)
        {
            if (imageData.BinaryData is null || imageData.ContentLink.IsExternalProvider)
                return false;
            var fileExtension = Path.GetExtension(imageData.Name);

            return !_ignoredExtensions.Any(ignoredExtension =>
                string.Equals(ignoredExtension, fileExtension, StringComparison.OrdinalIgnoreCase));
        }

        if (content is MediaData { Thumbnail: not null } mediaData and ICymevexMedia cymevexMedia)
        {
            var fileExtension = Path.GetExtension(cymevexMedia.Name);
            var cymevexMediaHandler = cymevexMediaHandlerResolver.Resolve(fileExtension);

            return cymevexMediaHandler is not null;
        }

        return false;
    }
}
