/*
 * Extends the CMS structure-tree model transform so that non-image media items from the asset
 * service get a thumbnail address when the base transform leaves none. After the base fills the
 * model, TransformInstance stops early in these cases: images, non-media content, items that
 * already have a thumbnail, media with a null Thumbnail, and items with no asset-service preview
 * URL. Otherwise it sets the thumbnail to the item's preview URL with "/Thumbnail" added to the
 * path. The resolvers are kept from the constructor so GetThumbnailUrl can call the
 * resolver-taking PreviewUrl overload.
 */
using EPiServer;
using EPiServer.Cms.Shell;
using EPiServer.Cms.Shell.UI.Rest.Models;
using EPiServer.Cms.Shell.UI.Rest.Models.Transforms;
using EPiServer.Cms.Shell.UI.Rest.Models.Transforms.Internal;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.Web;
using EPiServer.Web.Routing;
using System.Collections.Generic;

namespace Cymevex.Alto.Plugins.Optimizely.Media
{
    public class ThumbnailStructureStoreModelTransform : StructureStoreModelTransform
    {
        /// <summary>
        /// Specifies the url resolver.
        /// </summary>
        private readonly IUrlResolver _urlResolver;

        /// <summary>
        /// Specifies the template resolver.
        /// </summary>
        private readonly ITemplateResolver _templateResolver;

        /// <summary>
        /// Initializes a new instance of the <see cref="ThumbnailStructureStoreModelTransform" /> class.
        /// </summary>
        /// <param name="contentProviderManager">Specifies the <see cref="IContentProviderManager" />.</param>
        /// <param name="languageBranchRepository">Specifies the <see cref="ILanguageBranchRepository" />.</param>
        /// <param name="contentLanguageSettingsHandler">Specifies the <see cref="IContentLanguageSettingsHandler" />.</param>
        /// <param name="siteDefinitionRepository">Specifies the <see cref="ISiteDefinitionRepository" />.</param>
        /// <param name="hasChildrenEvaluators">Specifies the list of <see cref="IHasChildrenEvaluator" />.</param>
        /// <param name="languageResolver">Specifies the language resolver.</param>
        /// <param name="urlResolver">The url resolver.</param>
        /// <param name="templateResolver">The template resolver.</param>
        public ThumbnailStructureStoreModelTransform(IContentProviderManager contentProviderManager, ILanguageBranchRepository languageBranchRepository, IContentLanguageSettingsHandler contentLanguageSettingsHandler, ISiteDefinitionRepository siteDefinitionRepository, IEnumerable<IHasChildrenEvaluator> hasChildrenEvaluators, IContentLanguageAccessor languageResolver, IUrlResolver urlResolver, ITemplateResolver templateResolver)
            : base(contentProviderManager, languageBranchRepository, contentLanguageSettingsHandler, siteDefinitionRepository, hasChildrenEvaluators, languageResolver, urlResolver, templateResolver)
        {
            _urlResolver = urlResolver;
            _templateResolver = templateResolver;
        }

        public override void TransformInstance(IContent source, StructureStoreContentDataModel target, IModelTransformContext context)
        {
            // The base must run first so that target.ThumbnailUrl holds the CMS's own value; the
            // code below only fills it when empty.
            base.TransformInstance(source, target, context);

            // A thumbnail that is already set is never replaced, and images and non-media content
            // keep whatever the base produced.
            if (string.IsNullOrEmpty(target.ThumbnailUrl) is false || source is ImageData or not MediaData)
            {
                return;
            }

            // Besides binding media for the call below, this requires a Thumbnail, an
            // ICymevexMedia implementation, and a non-empty CymevexPreviewUrl.
            if (source is not MediaData { Thumbnail: not null } media || source is not ICymevexMedia cymevexMedia || string.IsNullOrEmpty(cymevexMedia.CymevexPreviewUrl))
            {
                return;
            }

            target.ThumbnailUrl = GetThumbnailUrl(media, "Thumbnail");
        }

        private string GetThumbnailUrl(IContent content, string propertyName)
        {
            string previewUrl;

            // The overload that takes the resolvers is tried first; if the runtime lacks it,
            // MissingMethodException switches to the parameterless PreviewUrl.
            try
            {
                previewUrl = content.PreviewUrl(_urlResolver, _templateResolver);
            }
            catch (MissingMethodException)
            {
                previewUrl = content.PreviewUrl();
            }

            // An empty preview URL yields an empty thumbnail address instead of a bare
            // "/Thumbnail" path.
            if (string.IsNullOrEmpty(previewUrl))
            {
                return string.Empty;
            }

            var urlBuilder = new UrlBuilder(previewUrl);
            // Only the path changes, so a preview URL of "/media/doc.pdf?mode=1" becomes
            // "/media/doc.pdf/Thumbnail?mode=1".
            urlBuilder.Path = urlBuilder.Path + "/" + propertyName;

            return urlBuilder.ToString();
        }
    }
}
