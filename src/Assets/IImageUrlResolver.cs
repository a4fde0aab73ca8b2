/*
 * Contract for producing an image URL from a given URL, optionally for a preferred width.
 */
namespace Cymevex.Alto.Plugins.Optimizely.Assets;

public interface IImageUrlResolver
{
    string GetUrl(string url, int? preferredWidth = null);
}
