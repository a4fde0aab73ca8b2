/*
 * Chooses the TinyMCE template whose MediaType equals the requested type, compared
 * case-sensitively; with no match it returns null, and with duplicates the first in the injected
 * sequence wins.
 */
namespace Cymevex.Alto.Plugins.Optimizely.TinyMce;

public class CymevexTinyMceTemplateResolver: ICymevexTinyMceTemplateResolver
{
    private readonly IEnumerable<ICymevexTinyMceTemplate> _cymevexTinyMceTemplates;

    public CymevexTinyMceTemplateResolver(IEnumerable<ICymevexTinyMceTemplate> cymevexTinyMceTemplates)
    {
        _cymevexTinyMceTemplates = cymevexTinyMceTemplates;
    }

    public ICymevexTinyMceTemplate? Resolve(string mediaType)
    {
        return _cymevexTinyMceTemplates.FirstOrDefault(x => x.MediaType == mediaType);
    }
}
