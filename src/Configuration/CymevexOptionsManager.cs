/*
 * Picks the settings for the site that is serving the current request. The constructor builds a
 * table from the Sites list, keyed by SiteId. When that table is empty, every lookup returns the
 * top-level options. Otherwise the current site's Id selects the entry; when that Id is empty, the
 * Id of the first site from the site definition repository is used instead. GetRequiredOptions
 * turns a missing entry into a MissingConfigurationException.
 */
using EPiServer.ServiceLocation;
using EPiServer.Shell.Configuration;
using EPiServer.Web;

using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;

namespace Cymevex.Alto.Plugins.Optimizely.Configuration;

public class CymevexOptionsManager : ICymevexOptionsManager
{
    private readonly CymevexOptions _cymevexOptions;
    private readonly Dictionary<Guid, CymevexOptions> _options = new();

    public CymevexOptionsManager(IOptions<CymevexOptions> cymevexOptions)
    {
        _cymevexOptions = cymevexOptions.Value;

        if (_cymevexOptions.Sites != null)
            foreach (var siteSettings in _cymevexOptions.Sites)
                _options.TryAdd(siteSettings.SiteId, _cymevexOptions.FromSiteOptions(siteSettings));
    }

    public CymevexOptions GetRequiredOptions()
    {
        return GetCurrentOptions() ?? throw new MissingConfigurationException("Cymevex - Could not find any options for the current site. Please check appsettings.");
    }

    public CymevexOptions? GetCurrentOptions()
    {
        if (!_options.Any()) return _cymevexOptions;

        var siteDefinition = SiteDefinition.Current;
        var siteId = siteDefinition.Id;

        if (siteId == Guid.Empty)
        {
            var siteDefinitionRepository = ServiceLocator.Current.GetRequiredService<ISiteDefinitionRepository>();
            var firstSiteDefinition = siteDefinitionRepository.List().FirstOrDefault();

            if (firstSiteDefinition != null) siteId = firstSiteDefinition.Id;
        }

        // Returns null when no entry matches, for example a site that is defined in the CMS but
        // missing from Sites.
        return GetSiteOptions(siteId);
    }

    public CymevexOptions? GetSiteOptions(Guid siteId)
    {
        _options.TryGetValue(siteId, out var cymevexOptions);

        return cymevexOptions;
    }
}
