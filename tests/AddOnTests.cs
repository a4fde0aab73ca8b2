/*
 * Tests for the add-on, run in the shared "host" collection against the test site started by
 * HostFixture, with one DAM asset imported per test where media is needed. Most tests read
 * services from host.Services. The start-up test builds a second, throw-away provider through
 * StartAsync, and StartAsync then points ServiceLocator back at the fixture's services, so later
 * code that goes through ServiceLocator.Current still reaches the test site. Tests that change
 * shared state, such as the current site id, put it back in a finally block.
 */
using System.Text.Json;
using Cymevex.Alto.Plugins.Optimizely.Configuration;
using Cymevex.Alto.Plugins.Optimizely.Media;
using Cymevex.Alto.Plugins.Optimizely.Property;
using EPiServer;
using EPiServer.Cms.Shell;
using EPiServer.Cms.Shell.UI.Rest.Capabilities;
using EPiServer.Cms.Shell.UI.Rest.Models;
using EPiServer.Cms.Shell.UI.Rest.Models.Transforms;
using EPiServer.Cms.TinyMce.Core;
using EPiServer.Core;
using EPiServer.ServiceLocation;
using EPiServer.Shell.Configuration;
using EPiServer.Shell.Modules;
using EPiServer.Shell.Modules.Internal;
using EPiServer.Shell.ObjectEditing;
using EPiServer.Shell.ObjectEditing.EditorDescriptors;
using EPiServer.Web;
using EPiServer.Web.Routing;
using Example.Models;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;
using Xunit;

namespace Cymevex.Alto.Plugins.Optimizely.Tests;

/// <summary>The add-on's start-up, editor wiring, helpers, thumbnails and folder resolvers.</summary>
[Collection("host")]
public class AddOnTests(HostFixture host)
{
    /// <summary>
    /// The versioned and unversioned module paths are built from this. Paths.ToResource turns the
    /// default root "~/EPiServer/" into "/EPiServer", then adds the add-on's assembly name and the
    /// path.
    /// </summary>
    private const string ModuleRoot = "/EPiServer/Cymevex.Alto.Plugins.Optimizely/";
    /// <summary>
    /// Ids of content the fixture's site holds. 5 is the folder used as the DAM root (the validator
    /// accepts it), and 6 is the ArticlePage the editors are tested on.
    /// </summary>
    private static readonly ContentReference Root = new(5), Article = new(6);

    /// <summary>A second host start over the given settings; the service locator is handed back to the test site afterwards.</summary>
    private async Task<ServiceProvider> StartAsync(Dictionary<string, string> settings, Action<CymevexOptions> configure = null)
    {
        // The settings go into an in-memory IConfiguration, so AddCymevexAltoPlugin binds the
        // "Cymevex" keys given by each test.
        var services = new ServiceCollection().AddLogging().AddSingleton<IConfiguration>(new ConfigurationBuilder().AddInMemoryCollection(settings).Build());
        services.AddCms();
        // A module entry whose name is in lower case exists before the add-on registers. The first
        // test's single-item check on Items therefore shows that the add-on matches the name
        // without regard to case and does not add it twice.
        services.Configure<ProtectedModuleOptions>(modules => modules.Items.Add(new() { Name = "cymevex.alto.plugins.optimizely" }));
        services.AddCymevexAltoPlugin(configure);
        var provider = services.BuildServiceProvider();
        // Hosted services are started one after another with no cancellation. The finally block
        // restores the locator even when one of them throws.
        try { foreach (var started in provider.GetServices<IHostedService>()) await started.StartAsync(default); }
        finally { ServiceLocator.SetServiceProvider(host.Services); }
        return provider;
    }

    /// <summary>
    /// Passes the property's attributes, inherited ones included, to ModifyMetadata in the form the
    /// host would. A property name that does not exist ends in a NullReferenceException.
    /// </summary>
    private static IEnumerable<Attribute> AttributesOf(string property) => typeof(ArticlePage).GetProperty(property)!.GetCustomAttributes(true).Cast<Attribute>();

    /// <summary>
    /// Single() fails the test unless exactly one handler of type T is registered on the fixture
    /// for that exact property type and UI hint.
    /// </summary>
    private T Descriptor<T>(Type type, string uiHint) => host.Services.GetRequiredService<MetadataHandlerRegistry>().GetMetadataHandlers(type, uiHint).OfType<T>().Single();

    [Fact]
    public async Task AddCymevexAltoPlugin_BindsSectionThenDelegate_AddsModuleOnce_AndModuleRegistersEditorsOnlyOnAllMedia()
    {
        // The setting maps CymevexAltText to "from-settings" and the delegate overwrites it with
        // "from-code". Getting "from-code" back proves that the delegate runs after the section is
        // bound.
        using var provider = await StartAsync(new() { ["Cymevex:RootFolderId"] = "7", ["Cymevex:EnableOnAllMedia"] = "false", ["Cymevex:MediaTypes:0:Name"] = "Image", ["Cymevex:MediaTypes:0:MetadataPropertyMappings:CymevexAltText"] = "from-settings" },
            options => options.MediaTypes.Single().MetadataPropertyMappings["CymevexAltText"] = "from-code");
        var options = provider.GetRequiredService<IOptions<CymevexOptions>>().Value;
        Assert.Equal((7, false, "from-code"), (options.RootFolderId, options.EnableOnAllMedia, options.MediaTypes.Single().MetadataPropertyMappings["CymevexAltText"]));
        Assert.Single(provider.GetRequiredService<ProtectedModuleOptions>().Items);
        Assert.Single(host.Services.GetRequiredService<ProtectedModuleOptions>().Items, i => i.Name == "Cymevex.Alto.Plugins.Optimizely");

        // With EnableOnAllMedia false, the string "commercemedia" editor is still registered, but
        // no ContentReference "image" editor is.
        var without = provider.GetRequiredService<MetadataHandlerRegistry>();
        Assert.IsType<CymevexImageUrlEditorDescriptor>(without.GetMetadataHandlers(typeof(string), "commercemedia").Single());
        Assert.Empty(without.GetMetadataHandlers(typeof(ContentReference), "image"));

        // The fixture's own registry, by contrast, holds the reference and URL descriptors for
        // images, videos and media files.
        var with = host.Services.GetRequiredService<MetadataHandlerRegistry>();
        Assert.IsType<CymevexImageReferenceEditorDescriptor>(with.GetMetadataHandlers(typeof(ContentReference), "image").Single());
        Assert.IsType<CymevexVideoUrlEditorDescriptor>(with.GetMetadataHandlers(typeof(Url), "video").Single());
        Assert.IsType<CymevexMediaUrlEditorDescriptor>(with.GetMetadataHandlers(typeof(Url), "mediafile").Single());
    }

    [Fact]
    public void DefaultTinyMceProfile_HasPluginWithSettings_AndPerEditorValues()
    {
        var settings = host.Services.GetRequiredService<IOptions<TinyMceConfiguration>>().Value.Default();
        Assert.Equal(ModuleRoot + "1.0.0.0/ClientResources/plugin/plugin-tinymce.js", settings.ExternalPlugins["cymevexAlto"]);
        Assert.Equal((host.DamUrl, ModuleRoot, "1.0.0.0", 1000), (settings.Settings["InstanceUrl"], settings.Settings["pluginPath"], settings.Settings["pluginVersion"], settings.Settings["imageWidth"]));

        // ForEditor runs the plugin's per-editor callback. ContentReferenceId is the content link
        // id as a string, so page 6 gives "6".
        var editor = settings.ForEditor(host.Get<ArticlePage>(6), "MainBody");
        Assert.Equal(("MainBody", "6"), (editor["PropertyName"], editor["ContentReferenceId"]));
        // With no owner content, the id is the empty string rather than missing.
        Assert.Equal("", settings.ForEditor(null, "MainBody")["ContentReferenceId"]);
    }

    [Fact]
    public void OptionsManagerPicksSiteOptions_ValidatorChecksRootFolder()
    {
        var siteId = Guid.NewGuid();
        // The top level has RootFolderId 5, and one site entry has RootFolderId 9. While the
        // current site id is not in Sites, GetRequiredOptions throws.
        var manager = new CymevexOptionsManager(Options.Create(new CymevexOptions { InstanceUrl = "http://dam", RootFolderId = 5, EnableMetadataSynchronization = true, Api = new() { BaseUrl = "http://api" }, Sites = [new() { SiteId = siteId, RootFolderId = 9 }] }));
        Assert.Throws<MissingConfigurationException>(manager.GetRequiredOptions);
        var current = SiteDefinition.Current.Id;
        // The current site id is switched to the listed one and restored in finally, so the other
        // tests in the collection keep the site they expect.
        SiteDefinition.Current.Id = siteId;
        try
        {
            var site = manager.GetRequiredOptions();
            // With the site matched, RootFolderId is 9 from the entry. InstanceUrl,
            // EnableMetadataSynchronization and Api are the top-level values.
            Assert.Equal((9, "http://dam", true, "http://api"), (site.RootFolderId, site.InstanceUrl, site.EnableMetadataSynchronization, site.Api?.BaseUrl));
        }
        finally { SiteDefinition.Current.Id = current; }
        // With no Sites list at all, the top-level RootFolderId of 5 is returned without any site
        // lookup.
        Assert.Equal(5, new CymevexOptionsManager(Options.Create(new CymevexOptions { RootFolderId = 5 })).GetRequiredOptions().RootFolderId);

        var loader = host.Services.GetRequiredService<IContentLoader>();
        CymevexOptionsValidator Validator(int root) => new(loader, new CymevexOptionsManager(Options.Create(new CymevexOptions { RootFolderId = root })));
        // Root id 0 gives false and the folder id 5 gives true. Id 6, the article page, throws
        // MissingConfigurationException instead of returning false.
        Assert.False(Validator(0).IsValid());
        Assert.True(Validator(5).IsValid());
        Assert.Throws<MissingConfigurationException>(() => Validator(6).IsValid());
    }

    [Fact]
    public void ReferenceDescriptor_UsesAddOnEditorWithItsKeys_OnlyForConfiguredPropertiesWhenNotOnAllMedia()
    {
        var metadata = new ExtendedMetadata();
        Descriptor<CymevexImageReferenceEditorDescriptor>(typeof(ContentReference), AltoUiHint.Image).ModifyMetadata(metadata, AttributesOf(nameof(ArticlePage.MainImage)));
        // MainImage gets the add-on's thumbnail selector. Its configuration values are strings:
        // "True" for DisableDefaultMediaSelector and "0" for imageWidth.
        Assert.Equal("cymevexintegration/editors/CymevexThumbnailSelector", metadata.ClientEditingClass);
        Assert.Equal((host.DamUrl, ModuleRoot + "1.0.0.0/ClientResources/plugin/favicon.ico", "True", "0"),
            (metadata.EditorConfiguration["InstanceUrl"], metadata.EditorConfiguration["pluginIconPath"], metadata.EditorConfiguration["DisableDefaultMediaSelector"], metadata.EditorConfiguration["imageWidth"]));

        // With EnableOnAllMedia off, the Video property falls back to the CMS
        // ContentReferenceEditor and no add-on keys are added.
        var manager = new CymevexOptionsManager(Options.Create(new CymevexOptions { EnableOnAllMedia = false }));
        var plain = new ExtendedMetadata();
        new CymevexVideoReferenceEditorDescriptor(manager).ModifyMetadata(plain, AttributesOf(nameof(ArticlePage.Video)));
        Assert.Equal("epi-cms/contentediting/editors/ContentReferenceEditor", plain.ClientEditingClass);
        Assert.Empty(plain.EditorConfiguration);
    }

    [Fact]
    public void XhtmlStringDescriptor_SetsInstanceUrlAndPropertyImageWidth()
    {
        // OwnerContent and PropertyName are set because the per-editor TinyMCE callback reads them
        // when the settings are built.
        var metadata = new ExtendedMetadata { OwnerContent = host.Get<ArticlePage>(6), PropertyName = "MainBody" };
        Descriptor<CymevexXhtmlStringEditorDescriptor>(typeof(XhtmlString), AltoUiHint.XhtmlString).ModifyMetadata(metadata, AttributesOf(nameof(ArticlePage.MainBody)));
        var settings = (Dictionary<string, object>)metadata.EditorConfiguration["settings"];
        // The width here is "640", a string set for MainBody, not the profile-wide int 1000.
        Assert.Equal((host.DamUrl, "640", "MainBody"), (settings["InstanceUrl"], settings["imageWidth"], settings["PropertyName"]));
    }

    [Fact]
    public void AssetPaneViewModel_CarriesOptionsAndVersionedModulePath()
    {
        // Both arguments are null, since building this view model needs neither the module table
        // nor client resources.
        var model = (ImageDownloadModuleViewModel)new AssetPaneShellModule(NullLogger<ShellModule>.Instance).CreateViewModel(null, null);
        Assert.Equal((host.DamUrl, "1.0.0.0", false, ModuleRoot + "1.0.0.0/"), (model.instanceUrl, model.pluginversion, model.plugindisableassetpane, model.pluginmodulepath));
    }

    [Fact]
    public async Task HtmlHelpers_RenderByUrlReferenceAndMedia_WithWidthCdnAndQueryStrings()
    {
        var image = await host.ImportNewAsync<ImageFile>("image-001");
        var video = await host.ImportNewAsync<VideoFile>("video-001");
        var url = host.Services.GetRequiredService<IUrlResolver>().GetUrl(image.ContentLink, null, new UrlResolverArguments());
        // No helper instance is set up, because these extension calls need none.
        IHtmlHelper html = null;

        // The alt text comes from the imported asset's metadata, and src is the local URL.
        Assert.Equal($"<img alt=\"Mountain lake\" src=\"{url}\" />", html.CymevexImage(new Url(url)).ToString());
        // With UseCdnUrl, src is the DAM URL. Width 300 is added as "/fit-in:300x100000", with the
        // given width first and 100000 in the height slot.
        Assert.Equal($"<img alt=\"Mountain lake\" src=\"{image.CymevexUrl}/fit-in:300x100000\" />", html.CymevexImage(image.ContentLink, new { MediaOptions = new { UseCdnUrl = true, Width = 300 } }).ToString());
        // A URL that resolves to no media, and a page that is not a video, both render the empty
        // string.
        Assert.Equal("", html.CymevexImage(new Url("/globalassets/none.png")).ToString());
        Assert.Equal("", html.CymevexVideo(Article).ToString());
        // QueryStrings members are appended to the source URL, so v = 2 becomes "?v=2".
        Assert.Contains($"<source src=\"{video.CymevexUrl}?v=2\" />", html.CymevexVideo(video, new { MediaOptions = new { UseCdnUrl = true }, QueryStrings = new { v = 2 } }).ToString());
        Assert.Equal($"<a class=\"file\" href=\"{url}\">{image.Name}</a>", html.CymevexMedia(image, new { Attributes = new { @class = "file" } }).ToString());
    }

    [Fact]
    public async Task ThumbnailCapabilityAndTreeThumbnail_ForImportedMedia()
    {
        var video = await host.ImportNewAsync<VideoFile>("video-001");
        var image = await host.ImportNewAsync<ImageFile>("image-001");
        var pdf = await host.ImportNewAsync<IContent>("pdf-001");
        using var scope = host.Services.CreateScope();
        var capability = scope.ServiceProvider.GetServices<IContentCapability>().OfType<GenerateThumbnailCapability>().Single();
        // The rename happens on a writable clone, so the imported image keeps its name. In 684,
        // "logo.SVG" is refused although the extension is in upper case.
        var svg = (ImageFile)image.CreateWritableClone();
        svg.Name = "logo.SVG";
        Assert.Equal((true, true, false, false, false), (capability.IsCapable(video), capability.IsCapable(image), capability.IsCapable(svg), capability.IsCapable(pdf), capability.IsCapable(host.Get<IContent>(6))));

        var transform = scope.ServiceProvider.GetRequiredService<StructureStoreModelTransform>();
        var model = new StructureStoreContentDataModel();
        transform.TransformInstance(video, model, null);
        Assert.Equal(video.PreviewUrl() + "/Thumbnail", model.ThumbnailUrl);
        var pdfModel = new StructureStoreContentDataModel();
        // A PDF gets no tree thumbnail. Null and empty are both accepted.
        transform.TransformInstance(pdf, pdfModel, null);
        Assert.True(string.IsNullOrEmpty(pdfModel.ThumbnailUrl));
    }

    [Fact]
    public void FolderResolvers_KeepGivenFolder_PageAssetFolderElseRoot()
    {
        using var scope = host.Services.CreateScope();
        var byDate = ActivatorUtilities.CreateInstance<DateTimeFolderResolver>(scope.ServiceProvider);
        // The date resolver returns the given folder "5" as it is. Given "6", the article page, it
        // behaves as if no folder had been given.
        Assert.Equal(Root, byDate.GetAssetFolder(null, "5"));
        Assert.Equal(byDate.GetAssetFolder(null), byDate.GetAssetFolder(null, "6"));

        var forPage = ActivatorUtilities.CreateInstance<ForThisPageFolderResolver>(scope.ServiceProvider);
        // For a page id, the page's own asset folder from ContentAssetHelper is returned. A folder
        // id and a null id both give the root folder 5.
        var assets = forPage.GetAssetFolder(null, "6");
        Assert.Equal(scope.ServiceProvider.GetRequiredService<ContentAssetHelper>().GetAssetFolder(Article).ContentLink, assets);
        Assert.Equal(Root, forPage.GetAssetFolder(null, "5"));
        Assert.Equal(Root, forPage.GetAssetFolder(null));
    }
}
