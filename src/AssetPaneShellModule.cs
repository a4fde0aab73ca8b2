/*
 * Adds the asset pane to the CMS shell. When the shell asks the module for its view model, it gets
 * a custom model whose constructor reads the current plugin options and the plugin version. The
 * model exposes these as public properties for the client side. Its module path is the module's
 * resource root followed by the version and a slash, so client resources are addressed per
 * version.
 */
using EPiServer.Framework.Web.Resources;
using EPiServer.Shell.Modules;
using Cymevex.Alto.Plugins.Optimizely.Configuration;
using EPiServer.ServiceLocation;
using EPiServer.Shell;
using EPiServer.Shell.Web.UI;
using Microsoft.Extensions.Logging;

namespace Cymevex.Alto.Plugins.Optimizely
{
    public class AssetPaneShellModule : ShellModule
    {
        public AssetPaneShellModule(ILogger<ShellModule> logger) : base(logger)
        {
        }

        /// <summary>
        /// The shell calls this to build the model it sends to the client; moduleTable is not read,
        /// and every call returns the custom model.
        /// </summary>
        public override ModuleViewModel CreateViewModel(ModuleTable moduleTable, IClientResourceService clientResourceService)
        {
            return new ImageDownloadModuleViewModel(this, clientResourceService);
        }
    }

    public class ImageDownloadModuleViewModel : ModuleViewModel
    {
        public ImageDownloadModuleViewModel(ShellModule shellModule, IClientResourceService clientResourceService) : base(shellModule, clientResourceService)
        {
            CymevexOptions options = ServiceLocator.Current.GetInstance<ICymevexOptionsManager>().GetCurrentOptions();
            // The version includes the revision part, and the same string becomes a folder segment
            // of pluginmodulepath below.
            pluginversion = VersionResolver.Resolve(includeRevision: true);
            plugindisableassetpane = options.DisableAssetPane;
            instanceUrl = options.InstanceUrl;
            pluginpath = Paths.ToResource(typeof(ImageDownloadModuleViewModel), "");
            pluginmodulepath = pluginpath + pluginversion + "/";
        }

        public string instanceUrl { get; set; }
        public string pluginversion { get; set; }
        public bool plugindisableassetpane { get; set; }
        public string pluginpath { get; set; }
        public string pluginmodulepath { get; set; }
    }
}
