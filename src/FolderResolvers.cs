/*
 * Two strategies choose the content folder that stores an imported asset. Both first try to read
 * the given id as an existing content folder and return it. Otherwise the date-based resolver
 * finds or creates a year folder under the configured root, then a month folder inside it. The
 * page-based resolver instead returns the asset folder that belongs to the given content, creating
 * it if needed. When that fails, it falls back to the configured root or to the site's global
 * assets root.
 */
using Cymevex.Alto.Plugins.Optimizely.Models;
using EPiServer;
using EPiServer.Core;
using EPiServer.Web;
using System;
using System.Collections.Generic;
using System.Linq;
using Cymevex.Alto.Plugins.Optimizely.Interfaces;
using Cymevex.Alto.Plugins.Optimizely.Configuration;

namespace Cymevex.Alto.Plugins.Optimizely
{
    public class DateTimeFolderResolver : IFolderResolver
    {
        private readonly CymevexOptions _cymevexOptions;
        private readonly IContentRepository _contentRepository;

        public DateTimeFolderResolver(ICymevexOptionsManager cymevexOptionsManager, IContentRepository contentRepository)
        {
            _cymevexOptions = cymevexOptionsManager.GetRequiredOptions();
            _contentRepository = contentRepository;
        }

        /// <summary>
        /// The asset argument is not read; only contentid and the current date decide the folder.
        /// </summary>
        public ContentReference GetAssetFolder(ICymevexAsset asset, string contentid=null)
        {
            if (!String.IsNullOrEmpty(contentid))
            {
                // The id is taken as an existing folder only if TryGet can load it as a
                // ContentFolder; any other content type falls through to the dated folders.
                ContentReference contentReference = new ContentReference(contentid);
                if(_contentRepository.TryGet(contentReference, out ContentFolder folder))
                {
                    return folder.ContentLink;
                }
                
            }
            ContentReference rootFolder = _cymevexOptions.GetRootFolderContentReference();
            IEnumerable<ContentFolder> years = _contentRepository.GetChildren<ContentFolder>(rootFolder);
            // Names come from the server's local clock without zero padding, so the third month
            // gives a folder named "3", not "03". Lookups ignore case, and the first child with a
            // matching name wins.
            string currentYear = DateTime.Now.Year.ToString();
            string currentMonth = DateTime.Now.Month.ToString();

            ContentFolder contentYearFolder = years.FirstOrDefault(f => String.Equals(f.Name, currentYear, StringComparison.OrdinalIgnoreCase)) ?? CreateFolder(currentYear, rootFolder);
            return (_contentRepository.GetChildren<ContentFolder>(contentYearFolder.ContentLink)
                .FirstOrDefault(f => String.Equals(f.Name, currentMonth, StringComparison.OrdinalIgnoreCase)) ?? CreateFolder(currentMonth, contentYearFolder.ContentLink)).ContentLink;
        }
        /// <summary>
        /// Saves a new folder under parentFolder and loads it back, so the caller gets a folder
        /// whose ContentLink is set and can be used as the parent for the next level.
        /// </summary>
        private ContentFolder CreateFolder(string folderName, ContentReference parentFolder)
        {
            ContentFolder folder = _contentRepository.GetDefault<ContentFolder>(parentFolder);
            folder.Name = folderName;
            ContentReference folderReference = _contentRepository.Save(folder);
            return _contentRepository.Get<ContentFolder>(folderReference);
        }
    }

    public class ForThisPageFolderResolver : IFolderResolver
    {
        private readonly CymevexOptions _cymevexOptions;

        private readonly IContentLoader loader;

        private readonly ContentAssetHelper contentAssetHelper;
        public ForThisPageFolderResolver(ICymevexOptionsManager cymevexOptionsManager, IContentLoader loader, ContentAssetHelper contentAssetHelper)
        {
            _cymevexOptions = cymevexOptionsManager.GetRequiredOptions();
            this.loader = loader;
            this.contentAssetHelper = contentAssetHelper;

        }

        /// <summary>
        /// The asset argument is not read; only currentPageId decides the folder.
        /// </summary>
        public ContentReference GetAssetFolder(ICymevexAsset asset, string currentPageId = null)
        {
            if(!String.IsNullOrEmpty(currentPageId))
            {
                ContentReference contentReference = new ContentReference(currentPageId);
                if (loader.TryGet(contentReference, out ContentFolder contentFolder))
                {
                    return contentFolder.ContentLink;
                }
                // This is reached when the id loads as something other than a folder, such as a
                // page. The helper returns that content's own asset folder and creates it if it is
                // absent. A null result falls through to the root fallback.
                var folder = contentAssetHelper.GetOrCreateAssetFolder(new ContentReference(currentPageId))?.ContentLink;
                if(folder != null)
                {
                    return folder;
                }
            }
            // If the configured root reference is empty, the site's global assets root is used.
            var rootFolder = _cymevexOptions.GetRootFolderContentReference();
            return ContentReference.IsNullOrEmpty(rootFolder) ? SiteDefinition.Current.GlobalAssetsRoot : rootFolder;

        }
    }
}
