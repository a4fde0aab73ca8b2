/*
 * Stand-in for the host's shell, editing UI, TinyMCE settings, logging, scheduler and
 * initialization types: only what the add-on calls. Not the host itself.
 */
using EPiServer.Cms.Shell.UI.Rest.Models;
using EPiServer.Cms.Shell.UI.Rest.Models.Transforms;
using EPiServer.Cms.Shell.UI.Rest.Models.Transforms.Internal;
using EPiServer.Cms.TinyMce.Core;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.Framework.Web.Resources;
using EPiServer.ServiceLocation;
using EPiServer.Shell.Modules;
using EPiServer.Shell.ObjectEditing;
using EPiServer.Shell.ObjectEditing.EditorDescriptors;
using EPiServer.Web;
using EPiServer.Web.Routing;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace EPiServer.Logging
{
    public enum Level { Trace, Debug, Information, Warning, Error, Critical }

    public interface ILogger
    {
        void Log(Level level, string message, Exception exception = null);
    }

    /// <summary>Hands log calls on to Microsoft.Extensions.Logging once the host has set a factory.</summary>
    public static class LogManager
    {
        public static ILoggerFactory LoggerFactory { get; set; } = NullLoggerFactory.Instance;

        public static ILogger GetLogger(Type type = null) => new ForwardingLogger(type?.FullName ?? "EPiServer");

        private sealed class ForwardingLogger(string category) : ILogger
        {
            public void Log(Level level, string message, Exception exception = null) =>
                LoggerFactory.CreateLogger(category).Log((LogLevel)level, exception, "{Message}", message);
        }
    }

    public static class LoggerExtensions
    {
        public static void Information(this ILogger logger, string message) => logger.Log(Level.Information, message);
        public static void Error(this ILogger logger, string message, Exception exception = null) => logger.Log(Level.Error, message, exception);
    }
}

namespace EPiServer.ServiceLocation
{
    public delegate T ServiceAccessor<out T>();

    public enum ServiceInstanceScope { Default, Transient, Singleton, Scoped }

    /// <summary>Marks a class the host registers itself, optionally through a static factory member.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class ServiceConfigurationAttribute : Attribute
    {
        public ServiceConfigurationAttribute(Type serviceType = null) => ServiceType = serviceType;
        public Type ServiceType { get; }
        public string FactoryMember { get; set; }
        public ServiceInstanceScope Lifecycle { get; set; }
    }

    /// <summary>The request's services inside a request, else the ambient scope, else the app's root services.</summary>
    public static class ServiceLocator
    {
        private static readonly AsyncLocal<IServiceProvider> Ambient = new();
        private static IServiceProvider _root;

        public static IServiceProvider Current =>
            _root?.GetService<Microsoft.AspNetCore.Http.IHttpContextAccessor>()?.HttpContext?.RequestServices ?? Ambient.Value ?? _root;

        public static void SetServiceProvider(IServiceProvider root) => _root = root;

        internal static IDisposable BeginScope(IServiceProvider provider)
        {
            var previous = Ambient.Value;
            Ambient.Value = provider;
            return new Restore(() => Ambient.Value = previous);
        }

        private sealed class Restore(Action action) : IDisposable { public void Dispose() => action(); }
    }

    public static class ServiceProviderExtensions
    {
        public static T GetInstance<T>(this IServiceProvider provider) => provider.GetRequiredService<T>();

        public static bool TryGetExistingInstance<T>(this IServiceProvider provider, out T instance)
        {
            instance = provider.GetService<T>();
            return instance is not null;
        }
    }
}

namespace EPiServer.Framework
{
    [AttributeUsage(AttributeTargets.Class)]
    public class InitializableModuleAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class ModuleDependencyAttribute(params Type[] dependencies) : Attribute
    {
        public Type[] Dependencies { get; } = dependencies;
    }
}

namespace EPiServer.Framework.Initialization
{
    public interface IInitializableModule
    {
        void Initialize(InitializationEngine context);
        void Uninitialize(InitializationEngine context);
    }

    public class InitializationEngine
    {
        public IServiceProvider Locate { get; init; }
    }
}

namespace EPiServer.Framework.Web.Resources
{
    public interface IClientResourceService { }
}

namespace EPiServer.Shell.Configuration
{
    public class MissingConfigurationException(string message) : Exception(message);
}

namespace EPiServer.Shell.Modules
{
    public class ProtectedModuleOptions
    {
        public string RootPath { get; set; } = "~/EPiServer/";
        public List<EPiServer.Shell.Modules.Internal.ModuleDetails> Items { get; } = [];
    }

    public class ShellModule
    {
        public ShellModule(ILogger<ShellModule> logger) => Logger = logger;
        protected ILogger<ShellModule> Logger { get; }

        public virtual ModuleViewModel CreateViewModel(EPiServer.Shell.Web.UI.ModuleTable moduleTable, IClientResourceService clientResourceService) =>
            new(this, clientResourceService);
    }

    public class ModuleViewModel
    {
        public ModuleViewModel(ShellModule shellModule, IClientResourceService clientResourceService) => Module = shellModule;
        public ShellModule Module { get; }
    }
}

namespace EPiServer.Shell.Modules.Internal
{
    public class ModuleDetails
    {
        public string Name { get; set; }
        public string ResourcePath { get; set; }
    }
}

namespace EPiServer.Shell.Web.UI
{
    public class ModuleTable { }
}

namespace EPiServer.Shell
{
    public static class Paths
    {
        /// <summary>The module's resource path: the protected root, then the assembly name, then the path.</summary>
        public static string ToResource(Type moduleType, string path)
        {
            var root = ServiceLocator.Current.GetInstance<ProtectedModuleOptions>().RootPath.Replace("~/", "/").TrimEnd('/');
            return $"{root}/{moduleType.Assembly.GetName().Name}/{path}";
        }
    }
}

namespace EPiServer.Shell.ObjectEditing
{
    public class ExtendedMetadata
    {
        public string DisplayName { get; set; }
        public string PropertyName { get; set; }
        public IContent OwnerContent { get; set; }
        public string ClientEditingClass { get; set; }
        public IDictionary<string, object> EditorConfiguration { get; } = new Dictionary<string, object>();
    }

    /// <summary>Editor descriptors registered per property type and UI hint.</summary>
    public class MetadataHandlerRegistry
    {
        private readonly List<(Type Type, string UiHint, object Handler)> _handlers = [];

        public virtual void RegisterMetadataHandler(Type type, object handler, string uiHint = null)
        {
            lock (_handlers) _handlers.Add((type, uiHint, handler));
        }

        public virtual IEnumerable<object> GetMetadataHandlers(Type type, string uiHint = null)
        {
            lock (_handlers) return _handlers.Where(h => h.Type == type && h.UiHint == uiHint).Select(h => h.Handler).ToList();
        }
    }
}

namespace EPiServer.Shell.ObjectEditing.EditorDescriptors
{
    public enum EditorDescriptorBehavior { Default, OverrideDefault, ExtendBase, PlaceLast }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class EditorDescriptorRegistrationAttribute : Attribute
    {
        public Type TargetType { get; set; }
        public string UIHint { get; set; }
        public EditorDescriptorBehavior EditorDescriptorBehavior { get; set; }
    }

    public class EditorDescriptor
    {
        public string ClientEditingClass { get; set; }

        public virtual void ModifyMetadata(ExtendedMetadata metadata, IEnumerable<Attribute> attributes)
        {
            if (ClientEditingClass is not null) metadata.ClientEditingClass = ClientEditingClass;
        }
    }
}

namespace EPiServer.Applications
{
    public interface IApplicationResolver { }
    internal class ApplicationResolver : IApplicationResolver { }
}

namespace EPiServer.Cms.Shell
{
    public class LinkableTypesAssembler { }

    public static class ContentPreviewExtensions
    {
        public static string PreviewUrl(this IContent content, IUrlResolver urlResolver, ITemplateResolver templateResolver) =>
            urlResolver.GetUrl(content.ContentLink, null, new UrlResolverArguments { ContextMode = ContextMode.Preview });

        public static string PreviewUrl(this IContent content) =>
            PreviewUrl(content, ServiceLocator.Current.GetInstance<IUrlResolver>(), null);
    }
}

namespace EPiServer.Cms.Shell.UI.ObjectEditing.Internal
{
    public class FileExtensionsResolver { }
}

namespace EPiServer.Cms.Shell.UI.ObjectEditing.InternalMetadata
{
    public class ListLengthSettingsProvider { }
}

namespace EPiServer.Cms.Shell.UI.ObjectEditing.PropertyBags.PropertyFinders
{
    public interface IContentRepositoryDescriptorRegistry { }
    internal class ContentRepositoryDescriptorRegistry : IContentRepositoryDescriptorRegistry { }
}

namespace EPiServer.Cms.Shell.UI.ObjectEditing.EditorDescriptors
{
    using EPiServer.Applications;
    using EPiServer.Cms.Shell;
    using EPiServer.Cms.Shell.UI.ObjectEditing.Internal;
    using EPiServer.Cms.Shell.UI.ObjectEditing.InternalMetadata;
    using EPiServer.Cms.Shell.UI.ObjectEditing.PropertyBags.PropertyFinders;

    public class ImageReferenceEditorDescriptor(FileExtensionsResolver fileExtensionsResolver) : EditorDescriptor;
    public class MediaReferenceEditorDescriptor : EditorDescriptor;
    public class VideoReferenceEditorDescriptor : EditorDescriptor;

    public class MediaUrlEditorDescriptor(LinkableTypesAssembler linkableTypesAssembler, IContentRepositoryDescriptorRegistry registry, ListLengthSettingsProvider listLengthSettingsProvider, IApplicationResolver appResolver, ServiceAccessor<SystemDefinition> systemDefinitionAccessor) : EditorDescriptor;
    public class VideoUrlEditorDescriptor(LinkableTypesAssembler linkableTypesAssembler, IContentRepositoryDescriptorRegistry registry, ListLengthSettingsProvider listLengthSettingsProvider, IApplicationResolver appResolver, ServiceAccessor<SystemDefinition> systemDefinitionAccessor)
        : MediaUrlEditorDescriptor(linkableTypesAssembler, registry, listLengthSettingsProvider, appResolver, systemDefinitionAccessor);
    public class ImageUrlEditorDescriptor(LinkableTypesAssembler linkableTypesAssembler, IContentRepositoryDescriptorRegistry registry, ListLengthSettingsProvider listLengthSettingsProvider, FileExtensionsResolver fileExtensionsResolver, IApplicationResolver appResolver, ServiceAccessor<SystemDefinition> systemDefinitionAccessor)
        : MediaUrlEditorDescriptor(linkableTypesAssembler, registry, listLengthSettingsProvider, appResolver, systemDefinitionAccessor);
}

namespace EPiServer.Cms.TinyMce.Core
{
    public class TinyMceSettings
    {
        private readonly List<Action<Dictionary<string, object>, IContent, string>> _editorCallbacks = [];
        public Dictionary<string, object> Settings { get; } = new();
        public Dictionary<string, string> ExternalPlugins { get; } = new();

        public TinyMceSettings AddExternalPlugin(string name, string scriptPath, Action<Dictionary<string, object>, IContent, string> configure = null)
        {
            ExternalPlugins[name] = scriptPath;
            if (configure is not null) _editorCallbacks.Add(configure);
            return this;
        }

        public TinyMceSettings AddSetting(string key, object value)
        {
            Settings[key] = value;
            return this;
        }

        /// <summary>The settings one editor gets: the shared ones, then each plugin's per-editor values.</summary>
        public Dictionary<string, object> ForEditor(IContent content, string propertyName)
        {
            var settings = new Dictionary<string, object>(Settings) { ["external_plugins"] = new Dictionary<string, string>(ExternalPlugins) };
            foreach (var callback in _editorCallbacks) callback(settings, content, propertyName);
            return settings;
        }
    }

    public class TinyMceConfiguration
    {
        private readonly TinyMceSettings _default = new();
        public TinyMceSettings Default() => _default;
    }

    public class XhtmlStringEditorDescriptor(ServiceAccessor<TinyMceConfiguration> configuration) : EditorDescriptor
    {
        public override void ModifyMetadata(ExtendedMetadata metadata, IEnumerable<Attribute> attributes)
        {
            base.ModifyMetadata(metadata, attributes);
            metadata.EditorConfiguration["settings"] = configuration().Default().ForEditor(metadata.OwnerContent, metadata.PropertyName);
        }
    }
}

namespace EPiServer.Cms.Shell.UI.Rest.Capabilities
{
    public interface IContentCapability
    {
        string Key { get; }
        int SortOrder { get; }
        bool IsCapable(IContent content);
    }
}

namespace EPiServer.Cms.Shell.UI.Rest.Models
{
    public class StructureStoreContentDataModel
    {
        public string Name { get; set; }
        public ContentReference ContentLink { get; set; }
        public string ThumbnailUrl { get; set; }
    }
}

namespace EPiServer.Cms.Shell.UI.Rest.Models.Transforms
{
    using EPiServer.Cms.Shell;

    public interface IModelTransformContext { }

    /// <summary>Fills the tree model of a content item; images get their binary's thumbnail URL.</summary>
    public class StructureStoreModelTransform
    {
        private readonly IUrlResolver _urlResolver;
        private readonly ITemplateResolver _templateResolver;

        public StructureStoreModelTransform(IContentProviderManager contentProviderManager, ILanguageBranchRepository languageBranchRepository, IContentLanguageSettingsHandler contentLanguageSettingsHandler, ISiteDefinitionRepository siteDefinitionRepository, IEnumerable<IHasChildrenEvaluator> hasChildrenEvaluators, IContentLanguageAccessor languageResolver, IUrlResolver urlResolver, ITemplateResolver templateResolver)
        {
            _urlResolver = urlResolver;
            _templateResolver = templateResolver;
        }

        public virtual void TransformInstance(IContent source, StructureStoreContentDataModel target, IModelTransformContext context)
        {
            target.Name = source.Name;
            target.ContentLink = source.ContentLink;
            if (source is ImageData { BinaryData: not null })
                target.ThumbnailUrl = source.PreviewUrl(_urlResolver, _templateResolver) + "/Thumbnail";
        }
    }
}

namespace EPiServer.Cms.Shell.UI.Rest.Models.Transforms.Internal
{
    public interface IHasChildrenEvaluator { }
}

namespace EPiServer.PlugIn
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ScheduledPlugInAttribute : Attribute
    {
        public string DisplayName { get; set; }
        public string Description { get; set; }
    }
}

namespace EPiServer.Scheduler
{
    public abstract class ScheduledJobBase
    {
        public bool IsStoppable { get; protected set; }
        public event Action<string> StatusChanged;
        public abstract string Execute();
        public virtual void Stop() { }
        protected void OnStatusChanged(string statusMessage) => StatusChanged?.Invoke(statusMessage);
    }
}
