/*
 * Finds the editor template for a media type, or null when none matches.
 */
namespace Cymevex.Alto.Plugins.Optimizely.TinyMce;

public interface ICymevexTinyMceTemplateResolver
{
    ICymevexTinyMceTemplate? Resolve(string mediaType);
}
