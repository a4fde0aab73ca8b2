/*
 * Runs at CMS start-up after the core initialization module and registers the plugin's property
 * editors in the metadata handler registry. Each editor is registered for a property type and a UI
 * hint. A string editor for the "commercemedia" hint is registered unless commerce options exist
 * and set PreventCommerceEditorIntegration. The image, video and media-file editors for
 * ContentReference and Url properties are registered only when EnableOnAllMedia is on.
 */
using Cymevex.Alto.Plugins.Optimizely.Configuration;
using Cymevex.Alto.Plugins.Optimizely.Models;
using Cymevex.Alto.Plugins.Optimizely.Property;
using EPiServer;
using EPiServer.Core;
using EPiServer.Cms.Shell.UI.ObjectEditing.Internal;
using EPiServer.Framework;
using EPiServer.Framework.Initialization;
using EPiServer.ServiceLocation;
using EPiServer.Shell.ObjectEditing;
using EPiServer.Web;

namespace Cymevex.Alto.Plugins.Optimizely
{
    [InitializableModule]
    [ModuleDependency(typeof(InitializationModule))]
    public class CymevexInitializableModule : IInitializableModule
    {
        public void Initialize(InitializationEngine context)
        {
            // TryGetExistingInstance leaves commerceOptions null when no such options are
            // registered. The property pattern below then treats that case as not preventing the
            // commerce editor.
            ServiceLocator.Current.TryGetExistingInstance<CymevexCommerceOptions>(out var commerceOptions);
            ServiceLocator.Current.TryGetExistingInstance<ICymevexOptionsManager>(out var cymevexOptionsManager);
            var fileExtensionsResolver = ServiceLocator.Current.GetInstance<FileExtensionsResolver>();
            var metadataHandlerRegistry = ServiceLocator.Current.GetInstance<MetadataHandlerRegistry>();

            if (commerceOptions is not { PreventCommerceEditorIntegration: true })
            {
                metadataHandlerRegistry.RegisterMetadataHandler(typeof(string),
                    new CymevexImageUrlEditorDescriptor(cymevexOptionsManager, fileExtensionsResolver), "commercemedia");
            }

            var options = cymevexOptionsManager.GetRequiredOptions();

            // With EnableOnAllMedia off, the method stops here, and only the commerce media editor
            // from above stays registered.
            if (!options.EnableOnAllMedia)
            {
                return;
            }

            // Registering both ContentReference and Url for the same hint gives the image picker
            // to a property with that hint whether it stores a content reference or a URL.
            metadataHandlerRegistry.RegisterMetadataHandler(typeof(ContentReference),
                    new CymevexImageReferenceEditorDescriptor(cymevexOptionsManager, fileExtensionsResolver), AssetType.image.ToString());

            metadataHandlerRegistry.RegisterMetadataHandler(typeof(Url),
                    new CymevexImageUrlEditorDescriptor(cymevexOptionsManager, fileExtensionsResolver), AssetType.image.ToString());

            metadataHandlerRegistry.RegisterMetadataHandler(typeof(ContentReference),
                new CymevexVideoReferenceEditorDescriptor(cymevexOptionsManager), AssetType.video.ToString());

            metadataHandlerRegistry.RegisterMetadataHandler(typeof(Url),
                new CymevexVideoUrlEditorDescriptor(cymevexOptionsManager), AssetType.video.ToString());

            // For the "mediafile" hint, ContentReference properties reuse the image reference
            // editor, while Url properties get a separate media URL editor.
            metadataHandlerRegistry.RegisterMetadataHandler(typeof(ContentReference),
                    new CymevexImageReferenceEditorDescriptor(cymevexOptionsManager, fileExtensionsResolver), "mediafile");

            metadataHandlerRegistry.RegisterMetadataHandler(typeof(Url),
                    new CymevexMediaUrlEditorDescriptor(cymevexOptionsManager), "mediafile");
        }

        public void Uninitialize(InitializationEngine context)
        {
        }
    }
}
