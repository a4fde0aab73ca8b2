/*
 * Contract implemented by CymevexOptionsManager for finding the settings of the current site or
 * of a site id.
 */
namespace Cymevex.Alto.Plugins.Optimizely.Configuration;

public interface ICymevexOptionsManager
{
    CymevexOptions GetRequiredOptions();
    
    CymevexOptions? GetCurrentOptions();
    CymevexOptions? GetSiteOptions(Guid siteId);
}
