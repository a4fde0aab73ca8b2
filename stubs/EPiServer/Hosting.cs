/*
 * Stand-in for the host's start-up: registers the stand-in services, does what the host does with
 * an add-on's attributes ([ServiceConfiguration], [EditorDescriptorRegistration],
 * [InitializableModule], [ScheduledPlugIn]), a plain header sign-in and a way to start a job once.
 * Not the host itself.
 */
using System.Reflection;
using System.Security.Claims;
using System.Text.Encodings.Web;
using EPiServer;
using EPiServer.Applications;
using EPiServer.Cms.Shell;
using EPiServer.Cms.Shell.UI.ObjectEditing.Internal;
using EPiServer.Cms.Shell.UI.ObjectEditing.InternalMetadata;
using EPiServer.Cms.Shell.UI.ObjectEditing.PropertyBags.PropertyFinders;
using EPiServer.Cms.Shell.UI.Rest.Models.Transforms;
using EPiServer.Cms.TinyMce.Core;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.Framework;
using EPiServer.Framework.Blobs;
using EPiServer.Framework.Initialization;
using EPiServer.Framework.Web.Resources;
using EPiServer.ImageLibrary;
using EPiServer.Logging;
using EPiServer.PlugIn;
using EPiServer.Scheduler;
using EPiServer.ServiceLocation;
using EPiServer.Shell.Modules;
using EPiServer.Shell.ObjectEditing;
using EPiServer.Shell.ObjectEditing.EditorDescriptors;
using EPiServer.Web;
using EPiServer.Web.Routing;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace EPiServer.Framework.Web.Resources
{
    internal class ClientResourceService : IClientResourceService { }
}

namespace Microsoft.Extensions.DependencyInjection
{
    public static class CmsServiceCollectionExtensions
    {
        /// <summary>Name of the sign-in scheme that takes the user's roles from the X-Roles header.</summary>
        public const string HeaderRolesScheme = "HeaderRoles";

        public static IServiceCollection AddCms(this IServiceCollection services)
        {
            services.AddHttpContextAccessor();
            services.AddSingleton<IContentTypeRepository, InMemoryContentTypeRepository>();
            services.AddSingleton<InMemoryContentRepository>();
            services.AddSingleton<IContentRepository>(sp => sp.GetRequiredService<InMemoryContentRepository>());
            services.AddSingleton<IContentLoader>(sp => sp.GetRequiredService<InMemoryContentRepository>());
            services.AddSingleton<ContentAssetHelper>();
            services.AddSingleton<IdentityMappingService>();
            services.AddSingleton<IBlobFactory>(sp => new FileBlobFactory(Path.Combine(sp.GetRequiredService<IHostEnvironment>().ContentRootPath, "App_Data", "blobs")));
            services.AddSingleton<IImageService, CopyImageService>();
            services.AddSingleton<IMimeTypeResolver, MimeTypeResolver>();
            services.AddSingleton<IUrlSegmentCreator, UrlSegmentCreator>();
            services.AddSingleton<ContentMediaResolver>();
            services.AddSingleton<UrlResolver>();
            services.AddSingleton<IUrlResolver>(sp => sp.GetRequiredService<UrlResolver>());
            services.AddSingleton<ITemplateResolver, TemplateResolver>();
            services.AddSingleton<ISiteDefinitionRepository, SiteDefinitionRepository>();
            services.AddSingleton<IContentProviderManager, ContentProviderManager>();
            services.AddSingleton<IContentLanguageAccessor, ContentLanguageAccessor>();
            services.AddSingleton<ILanguageBranchRepository, LanguageBranchRepository>();
            services.AddSingleton<IContentLanguageSettingsHandler, ContentLanguageSettingsHandler>();
            services.AddSingleton<IClientResourceService, ClientResourceService>();
            services.AddSingleton<UIOptions>();
            services.AddSingleton<MetadataHandlerRegistry>();
            services.AddSingleton<FileExtensionsResolver>();
            services.AddSingleton<LinkableTypesAssembler>();
            services.AddSingleton<ListLengthSettingsProvider>();
            services.AddSingleton<IContentRepositoryDescriptorRegistry, ContentRepositoryDescriptorRegistry>();
            services.AddSingleton<IApplicationResolver, ApplicationResolver>();
            services.AddSingleton<ServiceAccessor<SystemDefinition>>(_ => () => new SystemDefinition());
            services.AddSingleton(sp => sp.GetRequiredService<IOptions<ProtectedModuleOptions>>().Value);
            services.AddSingleton(sp => sp.GetRequiredService<IOptions<TinyMceConfiguration>>().Value);
            services.AddSingleton<ServiceAccessor<TinyMceConfiguration>>(sp => () => sp.GetRequiredService<TinyMceConfiguration>());
            services.AddScoped<StructureStoreModelTransform>();

            foreach (var type in CmsAssemblies.Types())
            foreach (var configuration in type.GetCustomAttributes<ServiceConfigurationAttribute>())
                services.Add(Describe(type, configuration));

            services.AddAuthentication(HeaderRolesScheme).AddScheme<AuthenticationSchemeOptions, HeaderRolesHandler>(HeaderRolesScheme, null);
            services.AddAuthorization();
            services.AddHostedService<CmsInitialization>();
            return services;
        }

        private static ServiceDescriptor Describe(Type type, ServiceConfigurationAttribute configuration)
        {
            var serviceType = configuration.ServiceType ?? type;
            var lifetime = configuration.Lifecycle switch
            {
                ServiceInstanceScope.Singleton => ServiceLifetime.Singleton,
                ServiceInstanceScope.Scoped => ServiceLifetime.Scoped,
                _ => ServiceLifetime.Transient
            };
            if (string.IsNullOrEmpty(configuration.FactoryMember))
                return new ServiceDescriptor(serviceType, type, lifetime);

            // The factory member owns what it hands out; asked once, so no request scope disposes it.
            var member = type.GetMember(configuration.FactoryMember, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static).Single();
            return new ServiceDescriptor(serviceType, _ => member switch
            {
                PropertyInfo property => property.GetValue(null),
                FieldInfo field => field.GetValue(null),
                MethodInfo method => method.Invoke(null, null),
                _ => throw new InvalidOperationException($"{type} has no factory member {configuration.FactoryMember}.")
            }, ServiceLifetime.Singleton);
        }

        /// <summary>Starts a [ScheduledPlugIn] job once, by its display name (?name=…), and answers with the message Execute returned.</summary>
        public static IEndpointConventionBuilder MapScheduledJobs(this IEndpointRouteBuilder endpoints, string pattern = "/admin/scheduledjobs") =>
            endpoints.MapPost(pattern, (string name, HttpContext context) =>
            {
                var jobType = CmsAssemblies.Types().FirstOrDefault(t => typeof(ScheduledJobBase).IsAssignableFrom(t) && t.GetCustomAttribute<ScheduledPlugInAttribute>()?.DisplayName == name);
                if (jobType is null) return Results.NotFound();
                var job = (ScheduledJobBase)ActivatorUtilities.CreateInstance(context.RequestServices, jobType);
                return Results.Text(job.Execute());
            }).RequireAuthorization(policy => policy.RequireRole("WebAdmins", "CmsAdmins", "Administrators"));
    }

    /// <summary>The assemblies beside the app that build on the host, as the host scans its bin folder.</summary>
    internal static class CmsAssemblies
    {
        private static readonly Lazy<List<Type>> AllTypes = new(() => Directory.GetFiles(AppContext.BaseDirectory, "*.dll")
            .Select(Load)
            .Where(a => a is not null && (a == typeof(ServiceLocator).Assembly || a.GetReferencedAssemblies().Any(r => r.Name == typeof(ServiceLocator).Assembly.GetName().Name)))
            .SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t is not null); } })
            .Where(t => t.IsClass && !t.IsAbstract)
            .ToList());

        public static IEnumerable<Type> Types() => AllTypes.Value;

        private static Assembly Load(string path)
        {
            try { return Assembly.Load(AssemblyName.GetAssemblyName(path)); }
            catch (Exception) { return null; }
        }
    }

    /// <summary>At start: sets the service locator and logging, registers editor descriptors, runs the initializable modules in dependency order.</summary>
    internal class CmsInitialization(IServiceProvider services) : IHostedService
    {
        public Task StartAsync(CancellationToken cancellationToken)
        {
            ServiceLocator.SetServiceProvider(services);
            LogManager.LoggerFactory = services.GetRequiredService<ILoggerFactory>();
            using var scope = services.CreateScope();
            using var ambient = ServiceLocator.BeginScope(scope.ServiceProvider);

            var registry = services.GetRequiredService<MetadataHandlerRegistry>();
            foreach (var type in CmsAssemblies.Types())
            foreach (var registration in type.GetCustomAttributes<EditorDescriptorRegistrationAttribute>())
                registry.RegisterMetadataHandler(registration.TargetType, ActivatorUtilities.CreateInstance(scope.ServiceProvider, type), registration.UIHint);

            var engine = new InitializationEngine { Locate = scope.ServiceProvider };
            foreach (var module in OrderByDependency(CmsAssemblies.Types().Where(t => t.IsDefined(typeof(InitializableModuleAttribute)) && typeof(IInitializableModule).IsAssignableFrom(t)).ToList()))
                ((IInitializableModule)Activator.CreateInstance(module)).Initialize(engine);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Modules are not uninitialized here when the app stops, unlike the host, whose engine
        /// calls Uninitialize on each module at shutdown.
        /// </summary>
        public Task StopAsync(CancellationToken cancellationToken) => Task.CompletedTask;

        private static IEnumerable<Type> OrderByDependency(List<Type> modules)
        {
            var done = new List<Type>();
            void Visit(Type module)
            {
                if (done.Contains(module)) return;
                foreach (var dependency in module.GetCustomAttributes<ModuleDependencyAttribute>().SelectMany(d => d.Dependencies))
                    if (modules.Contains(dependency)) Visit(dependency);
                done.Add(module);
            }
            modules.ForEach(Visit);
            return done;
        }
    }

    /// <summary>Plain sign-in stand-in: a request with an X-Roles header (comma separated) is a user in those roles.</summary>
    internal class HeaderRolesHandler(IOptionsMonitor<AuthenticationSchemeOptions> options, ILoggerFactory logger, UrlEncoder encoder)
        : AuthenticationHandler<AuthenticationSchemeOptions>(options, logger, encoder)
    {
        protected override Task<AuthenticateResult> HandleAuthenticateAsync()
        {
            var roles = Request.Headers["X-Roles"].ToString().Split(',', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries);
            if (roles.Length == 0) return Task.FromResult(AuthenticateResult.NoResult());
            var claims = roles.Select(r => new Claim(ClaimTypes.Role, r)).Append(new Claim(ClaimTypes.Name, "editor"));
            var principal = new ClaimsPrincipal(new ClaimsIdentity(claims, Scheme.Name));
            return Task.FromResult(AuthenticateResult.Success(new AuthenticationTicket(principal, Scheme.Name)));
        }
    }
}
