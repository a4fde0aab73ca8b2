/*
 * Second scheduled job, listed under its own name in the scheduler, that runs the base
 * synchronization with ForceUpdate set. It resolves the same services from the service locator,
 * passes them to the base constructor and then sets the flag. Execute passes the flag to
 * AddOrUpdateAssetAsync for every non-duplicate item. Duplicates still go through CheckAndUpdate,
 * which does not receive it.
 */
using EPiServer;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.PlugIn;
using EPiServer.ServiceLocation;
using Cymevex.Alto.Plugins.Optimizely.Configuration;
using Cymevex.Alto.Plugins.Optimizely.PicturePark;
using Cymevex.Alto.Plugins.Optimizely.PicturePark.Apis.Contents;
using Cymevex.Alto.Plugins.Optimizely.Services;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Options;
using System.Text.Json;

namespace Cymevex.Alto.Plugins.Optimizely.Jobs
{
    /// <summary>
    /// The attribute registers this class as a separate job entry, and its description marks it for
    /// manual runs.
    /// </summary>
    [ScheduledPlugIn(DisplayName = "Cymevex - Synchronize assets - Force", Description = "Synchronizes previously imported assets from Cymevex. Force download of assets. Force update metadata. Only to be run manually if needed")]
    public class CymevexUpdateScheduledJobForce : CymevexUpdateScheduledJob
    {
        public CymevexUpdateScheduledJobForce() : base(
                  ServiceLocator.Current.GetInstance<IContentLoader>()
                  , ServiceLocator.Current.GetInstance<IContentRepository>()
                  , ServiceLocator.Current.GetInstance<ICymevexOptionsManager>()
                  , ServiceLocator.Current.GetInstance<IPictureParkContentClient>()
                  , ServiceLocator.Current.GetInstance<IConfiguration>()
                  , ServiceLocator.Current.GetInstance<IPictureParkContentResolver>()
                  , ServiceLocator.Current.GetInstance<IOptions<JsonSerializerOptions>>()
                  , ServiceLocator.Current.GetInstance<ContentAssetHelper>()
                  , ServiceLocator.Current.GetInstance<IdentityMappingService>()
                  , ServiceLocator.Current.GetInstance<ICymevexAssetService>()        
        )
        {
            // Set after the base constructor has run; it is only read when Execute runs, so this
            // order is enough.
            ForceUpdate = true;
        }
    }
}
