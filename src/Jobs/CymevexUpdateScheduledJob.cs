/*
 * Scheduled job that finds media imported from Cymevex in the global and site block folders and
 * in the asset folders of pages below the root page. For each item it fetches the current content
 * from the PicturePark client and hands the result to the asset service to update it. Execute
 * first validates settings and merges the two discovery sequences. It then processes items one at
 * a time, blocking on each async call and building a running status text. Items whose external
 * identifier already maps to other content are treated as duplicates and are only checked and
 * updated in place.
 */
using EPiServer;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.Logging;
using EPiServer.PlugIn;
using EPiServer.Scheduler;
using EPiServer.ServiceLocation;
using Cymevex.Alto.Plugins.Optimizely.Apis;
using Cymevex.Alto.Plugins.Optimizely.Configuration;
using Cymevex.Alto.Plugins.Optimizely.Extensions;
using Cymevex.Alto.Plugins.Optimizely.Internal.Extensions;
using Cymevex.Alto.Plugins.Optimizely.Media;
using Cymevex.Alto.Plugins.Optimizely.PicturePark;
using Cymevex.Alto.Plugins.Optimizely.PicturePark.Apis.Contents;
using Cymevex.Alto.Plugins.Optimizely.PicturePark.Extensions;
using Cymevex.Alto.Plugins.Optimizely.Services;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Options;
using System.Text.Json;

namespace Cymevex.Alto.Plugins.Optimizely.Jobs
{
    /// <summary>
    /// Periodic Job for updating assets imported from Cymevex
    /// </summary>
    [ScheduledPlugIn(DisplayName = "Cymevex - Synchronize assets", Description = "Synchronizes previously imported assets from Cymevex")]
    public class CymevexUpdateScheduledJob : ScheduledJobBase
    {
        private static readonly ILogger Logger = LogManager.GetLogger();
        private readonly IContentLoader _contentLoader;
        /// <summary>
        /// Set by Stop and read by Execute before each item that has both a URL and JSON, so an
        /// item already in progress still finishes.
        /// </summary>
        private bool _stopSignaled;
        private readonly IContentRepository _contentRepository;
        private readonly IPictureParkContentClient contentClient;
        private readonly IConfiguration configuration;
        private readonly IPictureParkContentResolver pictureParkContentResolver;
        private readonly JsonSerializerOptions jsonSerializerOptions;
        /// <summary>
        /// Read once in the constructor, so option changes made later are not seen by this job
        /// instance; ValidateJobSettings checks its API key.
        /// </summary>
        private readonly CymevexOptions options;

        /// <summary>
        /// Flag to indicate if force update is needed
        /// </summary>
        protected bool ForceUpdate = false;
        private readonly ContentAssetHelper contentAssetHelper;
        /// <summary>
        /// Maps external identifiers to content items; Execute uses it to tell whether another
        /// content item already owns an asset's identifier.
        /// </summary>
        private readonly IdentityMappingService identityMappingService;
        private readonly ICymevexAssetService cymevexAssetService;

        /// <summary>
        /// Default Constructor
        /// </summary>
        public CymevexUpdateScheduledJob()
            : this(              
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
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="contentLoader"></param>
        /// <param name="contentRepository"></param>
        /// <param name="cymevexOptionsManager"></param>
        /// <param name="contentClient"></param>
        /// <param name="configuration"></param>
        /// <param name="pictureParkContentResolver"></param>
        /// <param name="jsonSerializerOptions"></param>
        /// <param name="contentAssetHelper"></param>
        /// <param name="identityMappingService"></param>
        /// <param name="cymevexAssetService"></param>
        public CymevexUpdateScheduledJob(
            IContentLoader contentLoader
            , IContentRepository contentRepository
            , ICymevexOptionsManager cymevexOptionsManager
            , IPictureParkContentClient contentClient
            , IConfiguration configuration
            , IPictureParkContentResolver pictureParkContentResolver
            , IOptions<JsonSerializerOptions> jsonSerializerOptions
            , ContentAssetHelper contentAssetHelper
            , IdentityMappingService identityMappingService
            , ICymevexAssetService cymevexAssetService
            )
        {
            // Lets the scheduler offer stopping the job, which calls Stop.
            IsStoppable = true;
            _contentLoader = contentLoader;
            _contentRepository = contentRepository;
            this.contentClient = contentClient;
            this.configuration = configuration;
            this.pictureParkContentResolver = pictureParkContentResolver;
            this.jsonSerializerOptions = jsonSerializerOptions.Value;
            this.options = cymevexOptionsManager.GetCurrentOptions();
            this.contentAssetHelper = contentAssetHelper;
            this.identityMappingService = identityMappingService;
            this.cymevexAssetService = cymevexAssetService;
        }

        /// <summary>
        /// When there is a shutdown signal, just update the stopped flag to true
        /// </summary>
        public override void Stop()
        {
            _stopSignaled = true;
        }

        /// <summary>
        /// Gets all media from the global and site block folders.
        /// </summary>
        /// <returns></returns>
        public IEnumerable<ICymevexMedia> GetAllMedia()
        {
            // Distinct keeps one entry when the global and site block folders are the same
            // reference, and empty references are dropped so GetDescendents is not called on them.
            var containers = new[] { ContentReference.GlobalBlockFolder, ContentReference.SiteBlockFolder }.Distinct().Where(r => !ContentReference.IsNullOrEmpty(r));
            foreach (var container in containers)
            {
                foreach (var child in _contentLoader.GetDescendents(container))
                {
                    // TryGet fails for content that is not ICymevexMedia, so other blocks and
                    // files are skipped.
                    if (_contentLoader.TryGet<ICymevexMedia>(child, out var content))
                    {
                        // Only media with stored Cymevex JSON is yielded; media from page folders
                        // gets no such filter and is sorted out later in Execute.
                        if (!string.IsNullOrEmpty(content?.CymevexJson))
                            yield return content;
                    }
                }
            }
        }

        /// <summary>
        /// This is where we do the job
        /// </summary>
        public override string Execute()
        {
            // Throws before any content is read if the API key is empty or no concrete media type
            // exists, so the run ends with the exception instead of a status message.
            ValidateJobSettings();
            //Call OnStatusChanged to periodically notify progress of job for manually started jobs
            OnStatusChanged($"Starting execution of {GetType()}");

            int totalAssetCount = 0;
            int updatedAssetCount = 0;
            int failedAssetCount = 0;
            // totalCount is the running position in the merged list, while nonCymevexCount counts
            // items lacking a URL or JSON; both appear in the progress and final messages.
            int totalCount = 0;
            int nonCymevexCount = 0;
            // Collects duplicate notes, updated content IDs in parentheses and error notes, and is
            // appended to the final result text.
            string assetErrorText = "";

            // Get all Cymevex media, also from block folder
            IEnumerable<ICymevexMedia> allMedia = GetAllMedia();
            // Get all Cymevex media under page assets
            IEnumerable<ICymevexMedia> pageMedia = GetAllAssetsAcrossSite(ContentReference.RootPage);
            // Merge lists and remove any dublicates
            var assetList = allMedia.Union(pageMedia);

            //If there are not anything to do, exit and inform
            if (!assetList.Any())
            {
                return "No files from Cymevex found";
            }
            
            string fileName = null;
            
            // Count walks the merged sequence to get the total shown as "N of total" in progress
            // messages.
            totalAssetCount = assetList.Count();
            foreach (var cymevexMedia in assetList)
            {
                totalCount++;
                // Only items with both a Cymevex URL and JSON are synchronized; any other item
                // just increments nonCymevexCount and gets no progress update.
                if (!string.IsNullOrEmpty(cymevexMedia.CymevexUrl) && !string.IsNullOrEmpty(cymevexMedia.CymevexJson))
                {
                    // Reset for each item, so a failure before the name is read reports a blank
                    // file name in the error text.
                    fileName = "";
                    // A stop takes effect between items; the remaining items are not processed,
                    // and the summary text is replaced by the stop message.
                    if (_stopSignaled)
                    {
                        return "Stop of job was called";
                    }
                    try
                    {
                        if (cymevexMedia is not null)
                        {                            
                            // The writable clone is used here only to read the file's name and
                            // content ID for the status text.
                            var editableFile = ((MediaData)cymevexMedia).CreateWritableClone() as MediaData;
                            // Store filename
                            fileName = editableFile.Name;

                            // Get asset from Cymevex json
                            var asset = cymevexMedia.ToAsset<PictureParkAsset>();
                            // Get contentId from asset
                            var contentId = asset.ContentSelections.FirstOrDefault()?.Outputs.FirstOrDefault()?.ContentId;
                            // An item without an ID is skipped without being counted as updated or
                            // failed and without a progress update.
                            if (contentId is null)
                                continue;

                            // Get Picturepark content from clients
                            PictureParkContentSelection pictureParkContent;
                            try
                            {
                                // Blocks on the async client call; the fetched content becomes the
                                // source for the refreshed asset.
                                pictureParkContent = contentClient.GetContentAsync(contentId).Result;
                            }
                            catch (ApiException ex)
                            {
                                Logger.Error(ex.Message, ex);
                                failedAssetCount++;
                                continue;
                            }

                            // Built from the fetched content ID, so the mapping lookup finds the
                            // content item already mapped to this asset, if any.
                            var externalIdentifier = asset.ConstructExternalIdentifier(contentId);
                            var existingItem = identityMappingService.Get(externalIdentifier);
                            // The resolver picks the download variant from the stored asset;
                            // without one the item counts as failed.
                            var variant = pictureParkContentResolver.Resolve(asset);

                            if (variant is null)
                            {
                                Logger.Error("No suitable content variant has been found. Please check if file extension exists in Optimizely and check the DownloadContentSelectionName in appsettings.");
                                failedAssetCount++;
                                continue;
                            }

                            // Combines the fetched content and the chosen variant into the asset
                            // form the asset service consumes, using the configured serializer
                            // options.
                            var cymevexAsset = pictureParkContent.ToCymevexAsset(variant, jsonSerializerOptions);

                            // A mapping to a different content ID means this media is a second
                            // copy of the same asset: if the mapping points at 120 and this file
                            // is 345, then 345 is a duplicate of 120.
                            if (existingItem is not null && existingItem.ContentLink.ID != editableFile.ContentLink.ID)
                            {
                                // Duplicates are passed only to CheckAndUpdate, which gets no
                                // ForceUpdate flag; on true the duplicate note and the ID are
                                // recorded and the item counts as updated. In either case the loop
                                // continues and AddOrUpdateAssetAsync is not called.
                                if (cymevexAssetService.CheckAndUpdate(cymevexAsset, cymevexMedia).Result)
                                {
                                    assetErrorText = assetErrorText + $" - {fileName} {editableFile.ContentLink.ID} is a duplicate of {existingItem.ContentLink.ID}. ";
                                    updatedAssetCount++;
                                    assetErrorText = assetErrorText + $" ({editableFile.ContentLink.ID})";                                    
                                }
                                continue;
                            }                                

                            // Non-duplicates go through AddOrUpdateAssetAsync with ForceUpdate;
                            // only a result flagged Updated raises the count and records the
                            // content ID.
                            if (cymevexAssetService.AddOrUpdateAssetAsync(cymevexAsset, null, ForceUpdate).Result.Updated)
                            {
                                updatedAssetCount++;
                                assetErrorText = assetErrorText + $" ({editableFile.ContentLink.ID})";
                            }                            
                                
                        }
                    }

                    catch (Exception ex)
                    {
                        // Any other exception while processing the item is counted as a failure
                        // and recorded with the file name, so one bad item does not end the run.
                        failedAssetCount++;
                        assetErrorText = assetErrorText + " Error 1 - " + fileName + " " + ex.Message;
                        Logger.Error("Error during Cymevex asset synchronization " + cymevexMedia.CymevexUrl, ex);
                    }

                    // Sent after each item that has a URL and JSON, including after caught errors,
                    // so a manually started job shows live counts.
                    OnStatusChanged("Job in progress: Working on " + totalCount.ToString() + " of " + totalAssetCount.ToString() + " assets from Cymevex, updated " +  updatedAssetCount.ToString() + " of these with " + failedAssetCount.ToString() + " failed assets. " + nonCymevexCount.ToString() +  " is not from Cymevex.");
                }
                else
                {
                    nonCymevexCount++;
                }
            }
            // Falls back to "no errors" when nothing was appended, although the text also lists
            // updated IDs when there were any.
            return "Job Complete. Found a total of " + totalAssetCount.ToString() + " assets from Cymevex, updated " + updatedAssetCount.ToString() + ", " + failedAssetCount.ToString() + " failed assets. " + nonCymevexCount.ToString() + " is not from Cymevex. Displaying updated assets and errors if any: " + (!string.IsNullOrEmpty(assetErrorText) ? assetErrorText : "no errors");
        }

        /// <summary>
        /// Gets assets in a specific page assets folder.
        /// </summary>
        /// <param name="pageLink">The pagelink of the page you wish to get assets from.</param>
        /// <returns>All Cymevex assets in page.</returns>
        public IEnumerable<ICymevexMedia> GetAssets(ContentReference pageLink)
        {
            // Yields nothing when the page has no asset folder.
            var folder = contentAssetHelper.GetAssetFolder(pageLink);
            if (folder == null)
            {
                yield break;
            }

            // Lists only direct children of the folder, unlike GetAssetsRecursive.
            foreach (var asset in _contentLoader.GetChildren<ICymevexMedia>(folder.ContentLink))
            {
                yield return asset;
            }
        }

        /// <summary>
        /// Gets all assets in a specific page asset folder and traverses all child-folders for assets.
        /// </summary>
        /// <param name="pageLink">The pagelink of the page you wish to get assets from.</param>
        /// <returns>All assets in page and sub-folders.</returns>
        public IEnumerable<ICymevexMedia> GetAssetsRecursive(ContentReference pageLink)
        {
            var folder = contentAssetHelper.GetAssetFolder(pageLink);
            if (folder == null)
            {
                yield break;
            }

            // Descendants include nested subfolders; GetItems loads them in the auto-detected
            // language, and the type check drops folders and other media.
            var descendants = _contentLoader.GetDescendents(folder.ContentLink);

            foreach (var content in _contentLoader.GetItems(descendants, LanguageSelector.AutoDetect()))
            {
                if (content is ICymevexMedia asset)
                {
                    yield return asset;
                }
            }
        }

        /// <summary>
        /// Gets all assets in all page asset folder across the entire site.
        /// </summary>
        /// <param name="startRoot"></param>
        /// <returns></returns>
        public IEnumerable<ICymevexMedia> GetAllAssetsAcrossSite(ContentReference startRoot)
        {
            // ToList loads every page reference below the start root up front; references that
            // fail to load or are not pages are dropped.
            var allPages = _contentLoader.GetDescendents(startRoot).Where(r => _contentLoader.TryGet(r, out IContent c) && c is PageData).ToList();

            foreach (var pageRef in allPages)
            {
                var assetFolder = contentAssetHelper.GetAssetFolder(pageRef);
                // Pages without an asset folder contribute nothing.
                if (assetFolder == null) continue;

                var assetRefs = _contentLoader.GetDescendents(assetFolder.ContentLink);

                // Same as GetAssetsRecursive: every descendant of the page's asset folder is
                // loaded and only ICymevexMedia is yielded.
                foreach (var content in _contentLoader.GetItems(assetRefs, LanguageSelector.AutoDetect()))
                {
                    if (content is ICymevexMedia asset)
                    {
                        yield return asset;
                    }
                }
            }
        }

        private void ValidateJobSettings()
        {
            if (string.IsNullOrEmpty(options?.Api?.ApiKey))
            {
                throw new ArgumentException($"ApiKey is not set. Please give it a value in AppSettings.");
            }

            var implementationType = typeof(ICymevexMedia);
            // Searches all loaded assemblies for a concrete class implementing ICymevexMedia
            // whose name does not end in "Proxy", so generated proxy types alone do not pass the
            // check.
            if (AppDomain.CurrentDomain.GetAssemblies().SelectMany(s => s.GetTypes()).FirstOrDefault(x => (implementationType.IsAssignableFrom(x) & !x.IsInterface) && !x.Name.EndsWith("Proxy")) == null)
            {
                throw new ArgumentException("A content type which implements the interface " + typeof(ICymevexMedia).Name + " could not be found.");
            }
        }
    }
}
