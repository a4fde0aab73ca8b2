/*
 * Appends a fit-in resize segment to an image URL, e.g. width 300 turns "a/b/" into
 * "a/b/fit-in:300x100000"; null or non-positive widths return the URL unchanged.
 */
using Cymevex.Alto.Plugins.Optimizely.Assets;

namespace Cymevex.Alto.Plugins.Optimizely.PicturePark;

public class PictureParkImageUrlResolver : IImageUrlResolver
{
    public string GetUrl(string url, int? preferredWidth = null)
    {
        if (preferredWidth is null or <= 0)
            return url;

        return $"{url.TrimEnd('/')}/fit-in:{preferredWidth}x100000";
    }
}
