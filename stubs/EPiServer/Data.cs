/*
 * Stand-in for the host's content types, identity mapping, blobs, image service and URL
 * resolution: only what the add-on calls, done in memory or on local disk. Not the host itself.
 */
using System.Collections.Concurrent;
using System.Reflection;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.Framework.DataAnnotations;
using EPiServer.ServiceLocation;
using EPiServer.Web;
using EPiServer.Web.Routing;
using Microsoft.AspNetCore.StaticFiles;

namespace EPiServer.DataAbstraction
{
    public class ContentType
    {
        public int ID { get; init; }
        public string Name { get; init; }
        public Type ModelType { get; init; }
    }

    public interface IContentTypeRepository
    {
        ContentType Load(Type modelType);
        ContentType Load(int id);
    }

    /// <summary>Gives every model type that is asked for a content type id of its own.</summary>
    public class InMemoryContentTypeRepository : IContentTypeRepository
    {
        private readonly ConcurrentDictionary<Type, ContentType> _byType = new();
        private int _nextId;

        /// <summary>
        /// Ids follow the order in which types are first asked for, e.g. PageData gets 1 if the
        /// repository seeds Root before any other type is loaded, so ids can change between runs,
        /// unlike the host, which keeps content types in its database.
        /// </summary>
        public ContentType Load(Type modelType) =>
            modelType.IsAbstract || !typeof(IContent).IsAssignableFrom(modelType) ? null
            : _byType.GetOrAdd(modelType, t => new ContentType { ID = Interlocked.Increment(ref _nextId), Name = t.Name, ModelType = t });

        public ContentType Load(int id) => _byType.Values.FirstOrDefault(c => c.ID == id);
    }

    public class MappedIdentity
    {
        public Uri ExternalIdentifier { get; init; }
        public ContentReference ContentLink { get; init; }

        public static Uri ConstructExternalIdentifier(string providerName, string path) =>
            new($"epi.cms.identity://{providerName}/{path}");
    }

    /// <summary>Maps external identifiers to content, in memory.</summary>
    public class IdentityMappingService
    {
        private readonly ConcurrentDictionary<Uri, MappedIdentity> _mappings = new();

        public virtual MappedIdentity Get(Uri externalIdentifier) =>
            _mappings.TryGetValue(externalIdentifier, out var mapped) ? mapped : null;

        public virtual MappedIdentity MapContent(Uri externalIdentifier, IContent content) =>
            _mappings[externalIdentifier] = new MappedIdentity { ExternalIdentifier = externalIdentifier, ContentLink = content.ContentLink };
    }

    public interface ILanguageBranchRepository { }
    public interface IContentLanguageSettingsHandler { }
    internal class LanguageBranchRepository : ILanguageBranchRepository { }
    internal class ContentLanguageSettingsHandler : IContentLanguageSettingsHandler { }
}

namespace EPiServer.DataAnnotations
{
    [AttributeUsage(AttributeTargets.Class)]
    public class GroupDefinitionsAttribute : Attribute { }
}

namespace EPiServer.Framework.DataAnnotations
{
    /// <summary>Names the file extensions a media type takes, comma separated.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class MediaDescriptorAttribute : Attribute
    {
        public string ExtensionString { get; set; } = string.Empty;
        public string[] Extensions => ExtensionString.Split(',', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries);
    }
}

namespace EPiServer.Framework.Blobs
{
    /// <summary>A binary stored as one file under the blob folder.</summary>
    public class Blob
    {
        public Blob(Uri id, string path) { ID = id; FilePath = path; }
        public Uri ID { get; }
        public string FilePath { get; }

        public virtual Stream OpenWrite()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath)!);
            return File.Create(FilePath);
        }

        public virtual Stream OpenRead() => File.OpenRead(FilePath);

        public virtual void Write(Stream data)
        {
            using var output = OpenWrite();
            data.CopyTo(output);
        }
    }

    public interface IBlobFactory
    {
        Blob CreateBlob(Uri container, string extension);
        Blob GetBlob(Uri id);
        void Delete(Uri id);
    }

    /// <summary>Keeps blobs as files below one folder, e.g. the site's App_Data/blobs.</summary>
    public class FileBlobFactory : IBlobFactory
    {
        private readonly string _root;
        public FileBlobFactory(string root) => _root = root;

        public Blob CreateBlob(Uri container, string extension) =>
            GetBlob(new Uri($"{container.ToString().TrimEnd('/')}/{Guid.NewGuid():N}{extension}"));

        public Blob GetBlob(Uri id) => new(id, Path.Combine(_root, id.Host, id.AbsolutePath.TrimStart('/')));

        public void Delete(Uri id)
        {
            var path = GetBlob(id).FilePath;
            if (File.Exists(path)) File.Delete(path);
        }
    }
}

namespace EPiServer.Core.Internal
{
    public static class ThumbnailManager
    {
        /// <summary>The thumbnail of a blob sits beside it: name_propertyName.extension.</summary>
        public static Uri CreateThumbnailUri(EPiServer.Framework.Blobs.Blob blob, string propertyName)
        {
            var id = blob.ID.ToString();
            var extension = Path.GetExtension(id);
            return new Uri(id[..^extension.Length] + "_" + propertyName + extension);
        }
    }
}

namespace EPiServer.ImageLibrary
{
    public enum ImageEditorCommand { ResizeKeepScale, Resize, Widen, Crop }

    public class ImageOperation
    {
        public ImageOperation(ImageEditorCommand command, int width, int height) { Command = command; Width = width; Height = height; }
        public ImageEditorCommand Command { get; }
        public int Width { get; }
        public int Height { get; }
    }

    public class RenderRequest
    {
        public IEnumerable<ImageOperation> Operations { get; set; }
        public string MimeType { get; set; }
        public float ZoomFactor { get; set; }
        public int Quality { get; set; }
    }

    public interface IImageService
    {
        void RenderImage(Stream input, Stream output, RenderRequest request);
    }

    /// <summary>Rendering is a renderer's work; this stand-in copies the bytes unchanged.</summary>
    public class CopyImageService : IImageService
    {
        public void RenderImage(Stream input, Stream output, RenderRequest request) => input.CopyTo(output);
    }
}

namespace EPiServer.Web
{
    public enum ContextMode { Undefined, Default, Edit, Preview }

    public class VirtualPathArguments
    {
        public ContextMode ContextMode { get; set; }
    }

    public class SiteDefinition
    {
        public static SiteDefinition Current { get; set; } = new();
        public Guid Id { get; set; }
        public string Name { get; set; }
        public ContentReference StartPage { get; set; } = ContentReference.EmptyReference;
        public ContentReference GlobalAssetsRoot { get; set; } = ContentReference.EmptyReference;
        public ContentReference SiteAssetsRoot { get; set; } = ContentReference.EmptyReference;
    }

    public interface ISiteDefinitionRepository
    {
        IEnumerable<SiteDefinition> List();
    }

    internal class SiteDefinitionRepository : ISiteDefinitionRepository
    {
        public IEnumerable<SiteDefinition> List() => [SiteDefinition.Current];
    }

    public class SystemDefinition
    {
        public ContentReference RootPage => ContentReference.RootPage;
    }

    public interface IUrlSegmentCreator
    {
        string Create(IContent content);
    }

    /// <summary>Lower-case name, with anything but letters, digits, '.', '-' and '_' turned into '-'.</summary>
    internal class UrlSegmentCreator : IUrlSegmentCreator
    {
        public string Create(IContent content) =>
            new((content.Name ?? string.Empty).ToLowerInvariant().Select(c => char.IsAsciiLetterOrDigit(c) || c is '.' or '-' or '_' ? c : '-').ToArray());
    }

    public interface IMimeTypeResolver
    {
        string GetMimeMapping(string fileName);
    }

    internal class MimeTypeResolver : IMimeTypeResolver
    {
        private readonly FileExtensionContentTypeProvider _provider = new();
        public string GetMimeMapping(string fileName) => _provider.TryGetContentType(fileName, out var mime) ? mime : "application/octet-stream";
    }

    /// <summary>Lists the loaded media types whose MediaDescriptor names an extension.</summary>
    public class ContentMediaResolver
    {
        public virtual IEnumerable<Type> ListAllMatching(string extension)
        {
            var wanted = extension.TrimStart('.');
            return AppDomain.CurrentDomain.GetAssemblies()
                .SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException) { return []; } })
                .Where(t => typeof(MediaData).IsAssignableFrom(t) && !t.IsAbstract)
                .Where(t => t.GetCustomAttribute<MediaDescriptorAttribute>()?.Extensions.Contains(wanted, StringComparer.OrdinalIgnoreCase) == true)
                .ToList();
        }
    }

    public interface ITemplateResolver { }
    internal class TemplateResolver : ITemplateResolver { }

    public class UIOptions
    {
        public bool AutoPublishMediaOnUpload { get; set; } = true;
    }

    /// <summary>The host's own first module; other modules depend on it.</summary>
    [EPiServer.Framework.InitializableModule]
    public class InitializationModule : EPiServer.Framework.Initialization.IInitializableModule
    {
        public void Initialize(EPiServer.Framework.Initialization.InitializationEngine context) { }
        public void Uninitialize(EPiServer.Framework.Initialization.InitializationEngine context) { }
    }
}

namespace EPiServer.Web.Routing
{
    public class UrlResolverArguments : VirtualPathArguments { }

    public interface IUrlResolver
    {
        string GetUrl(ContentReference contentLink, string language, UrlResolverArguments arguments);
    }

    /// <summary>Builds a content's URL from its route segments, e.g. /globalassets/2026/12/name.jpg.</summary>
    public class UrlResolver : IUrlResolver
    {
        private readonly IContentLoader _loader;
        public UrlResolver(IContentLoader loader) => _loader = loader;

        public static UrlResolver Current => ServiceLocator.Current.GetInstance<UrlResolver>();

        public string GetUrl(ContentReference contentLink, string language, UrlResolverArguments arguments) =>
            GetUrl(contentLink, language, (VirtualPathArguments)arguments);

        /// <summary>
        /// Walks up the ParentLink chain to the root page, using "globalassets" for the global
        /// assets folder, a media item's RouteSegment, or else the Name unchanged: media with
        /// segment a.jpg in folder photos under global assets gives /globalassets/photos/a.jpg.
        /// Language and arguments are ignored in this stub, unlike the host, which also builds
        /// language and edit-mode URLs.
        /// </summary>
        public virtual string GetUrl(ContentReference contentLink, string language, VirtualPathArguments arguments)
        {
            var segments = new List<string>();
            while (_loader.TryGet(contentLink, out IContent content) && !content.ContentLink.CompareToIgnoreWorkID(ContentReference.RootPage))
            {
                segments.Insert(0, content.ContentLink.CompareToIgnoreWorkID(SiteDefinition.Current.GlobalAssetsRoot) ? "globalassets"
                    : content is MediaData media && !string.IsNullOrEmpty(media.RouteSegment) ? media.RouteSegment : content.Name);
                contentLink = content.ParentLink;
            }
            return segments.Count == 0 ? null : "/" + string.Join('/', segments);
        }

        public virtual IContent Route(UrlBuilder url) =>
            _loader.GetItems(_loader.GetDescendents(ContentReference.RootPage), LanguageSelector.AutoDetect())
                .FirstOrDefault(c => string.Equals(GetUrl(c.ContentLink, null, new VirtualPathArguments()), url.Path, StringComparison.OrdinalIgnoreCase));
    }
}
