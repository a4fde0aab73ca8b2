/*
 * Supplies Optimizely edit-mode pickers for image, media, PDF and video properties stored as
 * ContentReference or Url, each picked by its own UIHint. Every descriptor reads CymevexOptions
 * once when it is built. On each ModifyMetadata call it passes those options, the property
 * metadata and its attributes to EditorDescriptorHelper.ModifyMetadata, which returns true or
 * false. True chooses a cymevexintegration client editor and false the built-in one, then the
 * base descriptor finishes the metadata. CymevexConfigurationAttribute holds per-property
 * settings, and CymevexAttributeHelper finds that attribute on a content instance by property
 * name.
 */
using EPiServer;
using EPiServer.Applications;
using EPiServer.Cms.Shell;
using EPiServer.Cms.Shell.UI.ObjectEditing.EditorDescriptors;
using EPiServer.Cms.Shell.UI.ObjectEditing.Internal;
using EPiServer.Cms.Shell.UI.ObjectEditing.InternalMetadata;
using EPiServer.Cms.Shell.UI.ObjectEditing.PropertyBags.PropertyFinders;
using EPiServer.Core;
using EPiServer.Framework.Blobs;
using EPiServer.Logging;
using EPiServer.Security;
using EPiServer.ServiceLocation;
using EPiServer.Shell;
using EPiServer.Shell.ObjectEditing;
using EPiServer.Shell.ObjectEditing.EditorDescriptors;
using EPiServer.Web;
using Cymevex.Alto.Plugins.Optimizely.Configuration;
using Cymevex.Alto.Plugins.Optimizely.Property;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
namespace Cymevex.Alto.Plugins.Optimizely.Property
{
    /// <summary>
    /// Reads a property's CymevexConfigurationAttribute when the caller has only an IContent
    /// instance and a property name, not the compile-time type.
    /// </summary>
    public static class CymevexAttributeHelper
    {
        // Method to get the ConfigurationAttribute applied to a specific property
        public static CymevexConfigurationAttribute GetPropertyAttributes(this IContent media, string propertyName)
        {
            // Scans public instance members of the runtime type rather than the IContent
            // interface, so members of the concrete content class are found. GetMembers also
            // returns methods and fields, and a null media throws here before any member is
            // checked.
            foreach (var member in media.GetType().GetMembers(BindingFlags.Instance | BindingFlags.Public))
            {
                // The name comparison is ordinal and case-sensitive, so "mainImage" does not match
                // "MainImage". The first member with a matching name decides the result, even if
                // it carries no attribute.
                if (member.Name == propertyName)
                {
                    // FirstOrDefault gives null when the matching member exists but has no
                    // CymevexConfigurationAttribute, so a null result does not mean the property
                    // is missing.
                    return member.GetCustomAttributes<CymevexConfigurationAttribute>().FirstOrDefault();
                }
            }

            // Reached when no public instance member has that name, which includes a null or
            // misspelled propertyName, so callers must handle null here as well as from the line
            // above.
            return null; // No attribute found
        }
    }
    // Define a custom attribute
    [AttributeUsage(AttributeTargets.Property)]
    public class CymevexConfigurationAttribute : Attribute
    {
        /// <summary>
        /// If the attribute does not set it, this stays null rather than an empty string.
        /// </summary>
        [Description("Additional querystring appended to CDN imageurl import into XHtmlString (TinyMCE) eg width=100&height=300&format=webp&quality=75.")]
        public string QueryParameters { get; set; }
        /// <summary>
        /// If not set on the attribute, this is false, which keeps the default selector available.
        /// </summary>
        [Description("If you want to turn off default Optimizely Media Selector, default is false.")]
        public bool DisableDefaultMediaSelector { get; set; }
        /// <summary>
        /// If not set on the attribute, this is 0, like any unassigned int property.
        /// </summary>
        [Description("Default Imagewidth imported into XHtmlString (TinyMCE).")]
        public int ImageWidth { get; set; }
    }
    // Override image editor descriptor to point to the custom Alto implementation
    [EditorDescriptorRegistration(TargetType = typeof(ContentReference), UIHint = AltoUiHint.Image)]
    public class CymevexImageReferenceEditorDescriptor : ImageReferenceEditorDescriptor
    {
        /// <summary>
        /// Captured once in the constructor and reused for every ModifyMetadata call on this
        /// descriptor instance.
        /// </summary>
        private readonly CymevexOptions _cymevexOptions;

        /// <summary>
        /// fileExtensionsResolver goes only to the base ImageReferenceEditorDescriptor. The options
        /// are fetched at construction, so whatever GetRequiredOptions does with absent options
        /// happens when the descriptor is created, not when an editor opens.
        /// </summary>
        public CymevexImageReferenceEditorDescriptor(ICymevexOptionsManager cymevexOptionsManager, FileExtensionsResolver fileExtensionsResolver) : base(fileExtensionsResolver)
        {
            _cymevexOptions = cymevexOptionsManager.GetRequiredOptions();
        }

        public override void ModifyMetadata(ExtendedMetadata metadata, IEnumerable<Attribute> attributes)
        {
            // Built into a list once, so the helper and the base call both enumerate the same
            // attributes even if the incoming sequence is lazy or can only be read once.
            var attributeList = attributes.ToList();
            // When the helper returns true, the integration's thumbnail selector is used. When it
            // returns false, the standard ContentReferenceEditor is used, so a property with this
            // UIHint still gets a working picker.
            ClientEditingClass = EditorDescriptorHelper.ModifyMetadata(_cymevexOptions, metadata, attributeList) ? "cymevexintegration/editors/CymevexThumbnailSelector" : "epi-cms/contentediting/editors/ContentReferenceEditor";
            // Runs after ClientEditingClass is assigned so the base descriptor's metadata work
            // sees the editor chosen above, and it gets the same attribute list the helper saw.
            base.ModifyMetadata(metadata, attributeList);
        }
    }
    /// <summary>
    /// Url counterpart of the image reference descriptor. Because the stored value is a Url, it
    /// switches between the Url thumbnail selectors instead of the ContentReference editors.
    /// </summary>
    [EditorDescriptorRegistration(TargetType = typeof(Url), UIHint = AltoUiHint.ImageUrl)]
    public class CymevexImageUrlEditorDescriptor : ImageUrlEditorDescriptor
    {
        private readonly CymevexOptions _cymevexOptions;

        /// <summary>
        /// Used when only the options manager and the resolver are injected. Every other dependency
        /// is fetched from ServiceLocator.Current at construction and passed to the full
        /// constructor, which reads the options.
        /// </summary>
        public CymevexImageUrlEditorDescriptor(ICymevexOptionsManager cymevexOptionsManager, FileExtensionsResolver fileExtensionsResolver) : this(cymevexOptionsManager, ServiceLocator.Current.GetInstance<LinkableTypesAssembler>(), ServiceLocator.Current.GetInstance<IContentRepositoryDescriptorRegistry>(), ServiceLocator.Current.GetInstance<ListLengthSettingsProvider>(), fileExtensionsResolver, ServiceLocator.Current.GetInstance<IApplicationResolver>(), ServiceLocator.Current.GetInstance<ServiceAccessor<SystemDefinition>>())
        {
        }
        /// <summary>
        /// Full constructor: everything except the options manager goes to
        /// ImageUrlEditorDescriptor, in the order its constructor expects.
        /// </summary>
        public CymevexImageUrlEditorDescriptor(ICymevexOptionsManager cymevexOptionsManager, LinkableTypesAssembler linkableTypesAssembler, IContentRepositoryDescriptorRegistry contentRepositoryDescriptorRegistry, ListLengthSettingsProvider listLengthSettingsProvider, FileExtensionsResolver fileExtensionsResolver, IApplicationResolver appResolver, ServiceAccessor<SystemDefinition> systemDefinitionAccessor) : base(linkableTypesAssembler, contentRepositoryDescriptorRegistry, listLengthSettingsProvider, fileExtensionsResolver, appResolver, systemDefinitionAccessor)
        {
            _cymevexOptions = cymevexOptionsManager.GetRequiredOptions();

        }

        public override void ModifyMetadata(ExtendedMetadata metadata, IEnumerable<Attribute> attributes)
        {
            var attributeList = attributes.ToList();
            // If the helper returns true, CymevexUrlThumbnailSelector is used. If it returns
            // false, the built-in epi-cms UrlThumbnailSelector is used.
            ClientEditingClass = EditorDescriptorHelper.ModifyMetadata(_cymevexOptions, metadata, attributeList) ? "cymevexintegration/editors/CymevexUrlThumbnailSelector" : "epi-cms/widget/UrlThumbnailSelector";
            // The base call comes last, as in the reference descriptors, so the editor chosen
            // above is already in place.
            base.ModifyMetadata(metadata, attributeList);
        }
    }

    // Override media editor descriptor to point to the custom Alto implementation
    [EditorDescriptorRegistration(TargetType = typeof(ContentReference), UIHint = AltoUiHint.Media)]
    public class CymevexMediaReferenceEditorDescriptor : MediaReferenceEditorDescriptor
    {
        private readonly CymevexOptions _cymevexOptions;
        /// <summary>
        /// No base arguments are passed, so MediaReferenceEditorDescriptor is built with its
        /// parameterless constructor, and only the options are injected.
        /// </summary>
        public CymevexMediaReferenceEditorDescriptor(ICymevexOptionsManager cymevexOptionsManager) => _cymevexOptions = cymevexOptionsManager.GetRequiredOptions();

        public override void ModifyMetadata(ExtendedMetadata metadata, IEnumerable<Attribute> attributes)
        {
            var attributeList = attributes.ToList();
            // Uses the same pair of client editors as the image reference descriptor. Only the
            // base class and the registered UIHint differ.
            ClientEditingClass = EditorDescriptorHelper.ModifyMetadata(_cymevexOptions, metadata, attributeList) ? "cymevexintegration/editors/CymevexThumbnailSelector" : "epi-cms/contentediting/editors/ContentReferenceEditor";
            base.ModifyMetadata(metadata, attributeList);
        }
    }
    /// <summary>
    /// Url form of the media descriptor, built on MediaUrlEditorDescriptor.
    /// </summary>
    [EditorDescriptorRegistration(TargetType = typeof(Url), UIHint = AltoUiHint.MediaUrl)]
    public class CymevexMediaUrlEditorDescriptor : MediaUrlEditorDescriptor
    {
        private readonly CymevexOptions _cymevexOptions;

        /// <summary>
        /// No file extensions resolver is involved here: the MediaUrlEditorDescriptor base takes
        /// five dependencies, and each one is fetched from ServiceLocator.Current.
        /// </summary>
        public CymevexMediaUrlEditorDescriptor(ICymevexOptionsManager cymevexOptionsManager) : this(cymevexOptionsManager, ServiceLocator.Current.GetInstance<LinkableTypesAssembler>(), ServiceLocator.Current.GetInstance<IContentRepositoryDescriptorRegistry>(), ServiceLocator.Current.GetInstance<ListLengthSettingsProvider>(), ServiceLocator.Current.GetInstance<IApplicationResolver>(), ServiceLocator.Current.GetInstance<ServiceAccessor<SystemDefinition>>())
        {
        }

        /// <summary>
        /// Takes the five base dependencies directly, so they can be supplied without the service
        /// locator.
        /// </summary>
        public CymevexMediaUrlEditorDescriptor(ICymevexOptionsManager cymevexOptionsManager, LinkableTypesAssembler linkableTypesAssembler, IContentRepositoryDescriptorRegistry contentRepositoryDescriptorRegistry, ListLengthSettingsProvider listLengthSettingsProvider, IApplicationResolver appResolver, ServiceAccessor<SystemDefinition> systemDefinitionAccessor) : base(linkableTypesAssembler, contentRepositoryDescriptorRegistry, listLengthSettingsProvider, appResolver, systemDefinitionAccessor)
        {
            _cymevexOptions = cymevexOptionsManager.GetRequiredOptions();
        }

        public override void ModifyMetadata(ExtendedMetadata metadata, IEnumerable<Attribute> attributes)
        {
            var attributeList = attributes.ToList();
            // Same true or false switch between the two Url thumbnail selectors as the image Url
            // descriptor.
            ClientEditingClass = EditorDescriptorHelper.ModifyMetadata(_cymevexOptions, metadata, attributeList) ? "cymevexintegration/editors/CymevexUrlThumbnailSelector" : "epi-cms/widget/UrlThumbnailSelector";
            base.ModifyMetadata(metadata, attributeList);
        }
    }

    // Override pdf editor descriptor to point to the custom Alto implementation
    [EditorDescriptorRegistration(TargetType = typeof(ContentReference), UIHint = AltoUiHint.Pdf)]
    public class CymevexPdfReferenceEditorDescriptor : MediaReferenceEditorDescriptor
    {
        private readonly CymevexOptions _cymevexOptions;
        public CymevexPdfReferenceEditorDescriptor(ICymevexOptionsManager cymevexOptionsManager) => _cymevexOptions = cymevexOptionsManager.GetRequiredOptions();

        /// <summary>
        /// This class matches CymevexMediaReferenceEditorDescriptor line for line. Only the UIHint
        /// in its registration differs, and nothing passed here names a file type.
        /// </summary>
        public override void ModifyMetadata(ExtendedMetadata metadata, IEnumerable<Attribute> attributes)
        {
            var attributeList = attributes.ToList();
            ClientEditingClass = EditorDescriptorHelper.ModifyMetadata(_cymevexOptions, metadata, attributeList) ? "cymevexintegration/editors/CymevexThumbnailSelector" : "epi-cms/contentediting/editors/ContentReferenceEditor";
            base.ModifyMetadata(metadata, attributeList);
        }
    }

    /// <summary>
    /// Url form of the PDF descriptor, also based on MediaUrlEditorDescriptor. It matches
    /// CymevexMediaUrlEditorDescriptor apart from its UIHint.
    /// </summary>
    [EditorDescriptorRegistration(TargetType = typeof(Url), UIHint = AltoUiHint.PdfUrl)]
    public class CymevexPdfUrlEditorDescriptor : MediaUrlEditorDescriptor
    {
        private readonly CymevexOptions _cymevexOptions;
        /// <summary>
        /// Fetches the same five dependencies from ServiceLocator.Current as the media Url
        /// descriptor, then chains to the full constructor.
        /// </summary>
        public CymevexPdfUrlEditorDescriptor(ICymevexOptionsManager cymevexOptionsManager) : this(cymevexOptionsManager, ServiceLocator.Current.GetInstance<LinkableTypesAssembler>(), ServiceLocator.Current.GetInstance<IContentRepositoryDescriptorRegistry>(), ServiceLocator.Current.GetInstance<ListLengthSettingsProvider>(), ServiceLocator.Current.GetInstance<IApplicationResolver>(), ServiceLocator.Current.GetInstance<ServiceAccessor<SystemDefinition>>())
        {
        }

        public CymevexPdfUrlEditorDescriptor(ICymevexOptionsManager cymevexOptionsManager, LinkableTypesAssembler linkableTypesAssembler, IContentRepositoryDescriptorRegistry contentRepositoryDescriptorRegistry, ListLengthSettingsProvider listLengthSettingsProvider, IApplicationResolver appResolver, ServiceAccessor<SystemDefinition> systemDefinitionAccessor) : base(linkableTypesAssembler, contentRepositoryDescriptorRegistry, listLengthSettingsProvider, appResolver, systemDefinitionAccessor)
        {
            _cymevexOptions = cymevexOptionsManager.GetRequiredOptions();
        }

        public override void ModifyMetadata(ExtendedMetadata metadata, IEnumerable<Attribute> attributes)
        {
            var attributeList = attributes.ToList();
            // The options read at construction are passed on every call, so each PDF Url property
            // is judged with the same settings.
            ClientEditingClass = EditorDescriptorHelper.ModifyMetadata(_cymevexOptions, metadata, attributeList) ? "cymevexintegration/editors/CymevexUrlThumbnailSelector" : "epi-cms/widget/UrlThumbnailSelector";
            base.ModifyMetadata(metadata, attributeList);
        }
    }
    // Override video editor descriptor to point to the custom Alto implementation
    [EditorDescriptorRegistration(TargetType = typeof(ContentReference), UIHint = AltoUiHint.Video)]
    public class CymevexVideoReferenceEditorDescriptor : VideoReferenceEditorDescriptor
    {
        private readonly CymevexOptions _cymevexOptions;
        /// <summary>
        /// VideoReferenceEditorDescriptor is built with its parameterless constructor, and only the
        /// options are injected.
        /// </summary>
        public CymevexVideoReferenceEditorDescriptor(ICymevexOptionsManager cymevexOptionsManager) => _cymevexOptions = cymevexOptionsManager.GetRequiredOptions();

        public override void ModifyMetadata(ExtendedMetadata metadata, IEnumerable<Attribute> attributes)
        {
            var attributeList = attributes.ToList();
            // Video references share CymevexThumbnailSelector with image and media references,
            // and the false branch keeps the standard ContentReferenceEditor.
            ClientEditingClass = EditorDescriptorHelper.ModifyMetadata(_cymevexOptions, metadata, attributeList) ? "cymevexintegration/editors/CymevexThumbnailSelector" : "epi-cms/contentediting/editors/ContentReferenceEditor";
            base.ModifyMetadata(metadata, attributeList);
        }
    }
    /// <summary>
    /// Url form of the video descriptor, built on VideoUrlEditorDescriptor.
    /// </summary>
    [EditorDescriptorRegistration(TargetType = typeof(Url), UIHint = AltoUiHint.VideoUrl)]
    public class CymevexVideoUrlEditorDescriptor : VideoUrlEditorDescriptor
    {
        private readonly CymevexOptions _cymevexOptions;

        /// <summary>
        /// Fetches the five base dependencies from ServiceLocator.Current and chains to the full
        /// constructor, as the other media-style Url descriptors do.
        /// </summary>
        public CymevexVideoUrlEditorDescriptor(ICymevexOptionsManager cymevexOptionsManager) : this(cymevexOptionsManager, ServiceLocator.Current.GetInstance<LinkableTypesAssembler>(), ServiceLocator.Current.GetInstance<IContentRepositoryDescriptorRegistry>(), ServiceLocator.Current.GetInstance<ListLengthSettingsProvider>(), ServiceLocator.Current.GetInstance<IApplicationResolver>(), ServiceLocator.Current.GetInstance<ServiceAccessor<SystemDefinition>>())
        {
        }

        public CymevexVideoUrlEditorDescriptor(ICymevexOptionsManager cymevexOptionsManager, LinkableTypesAssembler linkableTypesAssembler, IContentRepositoryDescriptorRegistry contentRepositoryDescriptorRegistry, ListLengthSettingsProvider listLengthSettingsProvider, IApplicationResolver appResolver, ServiceAccessor<SystemDefinition> systemDefinitionAccessor) : base(linkableTypesAssembler, contentRepositoryDescriptorRegistry, listLengthSettingsProvider, appResolver, systemDefinitionAccessor)
        {
            // Options are read here only, so both constructors end up with the same captured
            // settings.
            _cymevexOptions = cymevexOptionsManager.GetRequiredOptions();
        }
        public override void ModifyMetadata(ExtendedMetadata metadata, IEnumerable<Attribute> attributes)
        {
            var attributeList = attributes.ToList();
            // Falls back to the built-in UrlThumbnailSelector when the helper returns false, in
            // line with every other Url descriptor here.
            ClientEditingClass = EditorDescriptorHelper.ModifyMetadata(_cymevexOptions, metadata, attributeList) ? "cymevexintegration/editors/CymevexUrlThumbnailSelector" : "epi-cms/widget/UrlThumbnailSelector";
            // The base call comes last here too, after the client editor is chosen.
            base.ModifyMetadata(metadata, attributeList);
        }
    }

}
