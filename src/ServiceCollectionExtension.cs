/*
 * Wires the plugin into the host at startup: it binds CymevexOptions from the "Cymevex"
 * configuration section, layers an optional code delegate on top, and registers the plugin's
 * scoped services and its protected module entry. Unless disabled, it also hooks the default
 * TinyMCE profile through a PostConfigure delegate, so AddCymevexAltoToTinyMCE runs only when
 * TinyMceConfiguration options are first built. At that point it reads ProtectedModuleOptions and
 * CymevexOptions through ServiceLocator.Current. It then builds the client script URL from the
 * module root path, assembly name and version, and passes editor settings with it.
 */
using EPiServer.Cms.Shell.UI.Rest.Capabilities;
using EPiServer.Cms.Shell.UI.Rest.Models.Transforms;
using EPiServer.Cms.TinyMce.Core;
using EPiServer.Logging;
using EPiServer.ServiceLocation;
using EPiServer.Shell.Modules;
using EPiServer.Shell.Modules.Internal;
using Cymevex.Alto.Plugins.Optimizely.Configuration;
using Cymevex.Alto.Plugins.Optimizely.Interfaces;
using Cymevex.Alto.Plugins.Optimizely.Media;
using Cymevex.Alto.Plugins.Optimizely.Metadata;
using Cymevex.Alto.Plugins.Optimizely.PicturePark;
using Cymevex.Alto.Plugins.Optimizely.PicturePark.Apis.Contents;
using Cymevex.Alto.Plugins.Optimizely.PicturePark.Metadata;
using Cymevex.Alto.Plugins.Optimizely.Services;
using Cymevex.Alto.Plugins.Optimizely.TinyMce;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;

namespace Cymevex.Alto.Plugins.Optimizely;

public static class ServiceCollectionExtension
{
    public static void AddCymevexAltoPlugin(this IServiceCollection services, Action<CymevexOptions>? configureAction = null, bool addToDefaultTinyMCE = true)
    {
        var logger = LogManager.GetLogger();
        services.AddOptions<CymevexOptions>().BindConfiguration("Cymevex");

        if (configureAction is not null)
        {
            // Registered after BindConfiguration, and options delegates run in registration order,
            // so any value this delegate sets overrides the value bound from the "Cymevex"
            // section.
            services.Configure(configureAction);
        }

        services.AddCymevexServices();
        services.AddPictureParkServices();

        // Same as the .Config() within the modulemodule.config we are adding to "modules".
        services.Configure<ProtectedModuleOptions>(pm =>
        {
            // Adds the module entry only when no item has this name, compared case-insensitively,
            // so an entry already present from module configuration or from a repeated call is not
            // duplicated.
            if (!pm.Items.Any(i => i.Name.Equals("Cymevex.Alto.Plugins.Optimizely", StringComparison.OrdinalIgnoreCase)))
            {
                pm.Items.Add(new ModuleDetails { Name = "Cymevex.Alto.Plugins.Optimizely", ResourcePath = "{rootpath}{modulename}" });
            }
        });
        logger.Log(Level.Information, "Cymevex.Alto.Plugins.Optimizely was configured with ProtectedModuleOptions");

        if (addToDefaultTinyMCE)
        {
            // PostConfigure delegates run after every Configure delegate for TinyMceConfiguration,
            // and only when those options are resolved, so the service locator used inside can
            // serve instances by then. Only the Default() settings are changed here.
            services.PostConfigure<TinyMceConfiguration>(config =>
            {
                config.Default().AddCymevexAltoToTinyMCE(services);
            });
            logger.Log(Level.Information, "Added Cymevex to TinyMceConfiguration");
        }
    }

    private static void AddCymevexServices(this IServiceCollection services)
    {
        // Three handlers share ICymevexMediaHandler, so a constructor asking for
        // IEnumerable<ICymevexMediaHandler> receives all of them in registration order.
        services.AddScoped<ICymevexMediaHandler, ImageMediaHandler>();
        services.AddScoped<ICymevexMediaHandler, VideoMediaHandler>();
        services.AddScoped<ICymevexMediaHandler, PdfMediaHandler>();
        services.AddScoped<ICymevexMediaHandlerResolver, CymevexMediaHandlerResolver>();
        services.AddScoped<ICymevexOptionsManager, CymevexOptionsManager>();
        services.AddScoped<ICymevexOptionsValidator, CymevexOptionsValidator>();
        services.AddScoped<ICymevexAssetService, CymevexAssetService>();
        // Three templates share ICymevexTinyMceTemplate, and CymevexTinyMceTemplateResolver
        // picks among them by MediaType, so a new media type needs both a template class and a
        // registration here.
        services.AddScoped<ICymevexTinyMceTemplate, CymevexImageTinyMceTemplate>();
        services.AddScoped<ICymevexTinyMceTemplate, CymevexVideoTinyMceTemplate>();
        services.AddScoped<ICymevexTinyMceTemplate, CymevexPdfTinyMceTemplate>();
        services.AddScoped<ICymevexTinyMceTemplateResolver, CymevexTinyMceTemplateResolver>();

        // Add this class to create specific subfolders that will be used when we upload from tinymce
        // Note it is IFolderResolver
        services.AddScoped<IFolderResolver, DateTimeFolderResolver>();

        services.AddScoped<IContentCapability, GenerateThumbnailCapability>();
        services.AddScoped<StructureStoreModelTransform, ThumbnailStructureStoreModelTransform>();
        services.AddHttpClient();
    }

    private static void AddPictureParkServices(this IServiceCollection services)
    {
        services.AddScoped<IPictureParkContentResolver, PictureParkContentResolver>();
        
        // replaces default services
        services.AddScoped<Assets.IImageUrlResolver, PictureParkImageUrlResolver>();
        services.AddScoped<IMetadataSynchronizer, PictureParkMetadataSynchronizer>();
        
        services.AddScoped<IPictureParkContentClient, PictureParkContentClient>();
    }

    /// <summary>
    /// Computes URLs from ProtectedModuleOptions.RootPath and the plugin assembly's name and
    /// version, then registers the client script as the external plugin "cymevexAlto" with its
    /// settings.
    /// </summary>
    public static void AddCymevexAltoToTinyMCE(this TinyMceSettings tinySettings, IServiceCollection services)
    {
        // Add to settings
        var locator = ServiceLocator.Current;
        var pmOptions = locator.GetInstance<ProtectedModuleOptions>();
        var rootPath = pmOptions.RootPath;
        var cymevexOptions = locator.GetInstance<IOptions<CymevexOptions>>().Value;

        var assemblyName = typeof(CymevexOptions).Assembly.GetName().Name;
        // Convert to absolute virtual path for Optimizely (adds '/' prefix if missing)
        var absoluteRootPath = NormalizeModulePath(rootPath);
        // With a root path of "~/modules" this becomes "/modules/{assembly name}/", and the script
        // path then appends the four-part assembly version folder and
        // ClientResources/plugin/plugin-tinymce.js.
        var pluginPath = absoluteRootPath + $"{assemblyName}/";
        var scriptPath = pluginPath + $"{VersionResolver.Resolve(false)}/ClientResources/plugin/plugin-tinymce.js";

        // The imageWidth setting is DefaultTinyMceImageWidth as a string when it is positive,
        // otherwise the integer 1000.
        tinySettings.AddExternalPlugin(CymevexConstants.PluginName, scriptPath, (settings, content, propertyName) =>
        {
            // Runs per editor instance; these keys share names with the PropertyName and
            // ContentReferenceId of FrontEndProperties that the templates read to find the owning
            // property's attribute.
            settings["PropertyName"] = propertyName;
            // Falls back to an empty string when the editor has no content or the content has no
            // link.
            settings["ContentReferenceId"] = content?.ContentLink?.ToString() ?? string.Empty;
        })
            .AddSetting(CymevexConstants.Plugin.InstanceUrl, cymevexOptions.InstanceUrl)
            .AddSetting(CymevexConstants.Plugin.Path, pluginPath)
            .AddSetting(CymevexConstants.Plugin.Version, VersionResolver.Resolve(true))
            .AddSetting(CymevexConstants.Plugin.ImageWidth, cymevexOptions.DefaultTinyMceImageWidth > 0 ? cymevexOptions.DefaultTinyMceImageWidth.ToString() : (object)CymevexConstants.DefaultTinyMceImageWidth);
    }

    /// <summary>
    /// Turns any root path into an absolute path with a leading and a trailing slash: null or blank
    /// gives "/", "~/modules" gives "/modules/", and " modules " gives "/modules/".
    /// </summary>
    private static string NormalizeModulePath(string? rootPath)
    {
        if (string.IsNullOrWhiteSpace(rootPath))
        {
            return "/";
        }

        var normalized = rootPath.Trim().Replace("~/", "/", StringComparison.Ordinal);

        if (!normalized.StartsWith('/'))
        {
            normalized = "/" + normalized;
        }

        if (!normalized.EndsWith('/'))
        {
            normalized += "/";
        }

        return normalized;
    }
}
