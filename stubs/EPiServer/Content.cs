/*
 * Stand-in for the host's content model and in-memory content store: only the types and members
 * the add-on calls. Not the host itself.
 */
using System.Reflection;
using EPiServer.Core;
using EPiServer.DataAccess;
using EPiServer.DataAbstraction;
using EPiServer.Framework.Blobs;
using EPiServer.Security;
using EPiServer.Web;

namespace EPiServer.Core
{
    public class ContentReference : IEquatable<ContentReference>
    {
        public static readonly ContentReference EmptyReference = new(0);
        public static ContentReference RootPage { get; set; } = EmptyReference;
        public static ContentReference WasteBasket { get; set; } = EmptyReference;
        public static ContentReference ContentAssetsRoot { get; set; } = EmptyReference;
        public static ContentReference GlobalBlockFolder => SiteDefinition.Current.GlobalAssetsRoot;
        public static ContentReference SiteBlockFolder => SiteDefinition.Current.SiteAssetsRoot;

        public ContentReference(int id, int workId = 0) { ID = id; WorkID = workId; }

        public ContentReference(string complexReference)
        {
            if (!TryParse(complexReference, out var parsed)) throw new FormatException($"'{complexReference}' is not a content reference.");
            ID = parsed.ID;
            WorkID = parsed.WorkID;
        }

        public int ID { get; }
        public int WorkID { get; }
        public string ProviderName { get; init; }
        public bool IsExternalProvider => !string.IsNullOrEmpty(ProviderName);

        public static bool TryParse(string complexReference, out ContentReference result)
        {
            result = EmptyReference;
            var parts = (complexReference ?? string.Empty).Split('_');
            // Takes only "id" or "id_workId", e.g. "12_3" gives ID 12 and WorkID 3; a third,
            // provider-name part makes parsing fail in this stub, unlike the host, which reads it
            // into ProviderName.
            if (parts.Length > 2 || !int.TryParse(parts[0], out var id)) return false;
            var workId = 0;
            if (parts.Length == 2 && !int.TryParse(parts[1], out workId)) return false;
            result = new ContentReference(id, workId);
            return true;
        }

        public static bool IsNullOrEmpty(ContentReference reference) => reference is null || reference.ID == 0;
        public bool CompareToIgnoreWorkID(ContentReference other) => other is not null && other.ID == ID && other.ProviderName == ProviderName;
        public ContentReference ToReferenceWithoutVersion() => new(ID) { ProviderName = ProviderName };
        public bool Equals(ContentReference other) => other is not null && other.ID == ID && other.WorkID == WorkID && other.ProviderName == ProviderName;
        public override bool Equals(object obj) => Equals(obj as ContentReference);
        public override int GetHashCode() => HashCode.Combine(ID, WorkID, ProviderName);
        public override string ToString() => WorkID == 0 ? ID.ToString() : $"{ID}_{WorkID}";
    }

    public interface IContentData
    {
        PropertyDataCollection Property { get; }
    }

    public interface IContent : IContentData
    {
        string Name { get; set; }
        ContentReference ContentLink { get; set; }
        ContentReference ParentLink { get; set; }
        Guid ContentGuid { get; set; }
        int ContentTypeID { get; set; }
    }

    public enum PropertyDataType { Boolean, Number, FloatNumber, ContentReference, Date, String, LongString }

    /// <summary>One property of a content model, read and written through the model's CLR property.</summary>
    public class PropertyData
    {
        private readonly object _owner;
        private readonly PropertyInfo _property;

        public PropertyData(object owner, PropertyInfo property) { _owner = owner; _property = property; }

        public string Name => _property.Name;
        public bool IsReadOnly => !_property.CanWrite;
        /// <summary>Properties that the host's own base classes declare, such as Name.</summary>
        public bool IsMetaData => _property.DeclaringType!.Assembly == typeof(PropertyData).Assembly;
        public bool IsPropertyData => true;
        public PropertyDataType Type => Type_(Nullable.GetUnderlyingType(_property.PropertyType) ?? _property.PropertyType);
        public object Value { get => _property.GetValue(_owner); set => _property.SetValue(_owner, value); }

        private static PropertyDataType Type_(Type t) =>
            t == typeof(bool) ? PropertyDataType.Boolean : t == typeof(int) ? PropertyDataType.Number
            : t == typeof(double) ? PropertyDataType.FloatNumber : t == typeof(DateTime) ? PropertyDataType.Date
            : t == typeof(ContentReference) ? PropertyDataType.ContentReference
            : t == typeof(string) ? PropertyDataType.LongString : PropertyDataType.String;
    }

    public class PropertyDataCollection
    {
        private readonly object _owner;
        public PropertyDataCollection(object owner) => _owner = owner;

        public PropertyData this[string name]
        {
            get
            {
                var property = _owner.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance);
                return property is null || property.GetIndexParameters().Length > 0 || property.PropertyType == typeof(PropertyDataCollection)
                    ? null : new PropertyData(_owner, property);
            }
        }
    }

    public abstract class ContentData : IContentData
    {
        public PropertyDataCollection Property => new(this);
    }

    public class BasicContent : ContentData, IContent
    {
        public virtual string Name { get; set; }
        public virtual ContentReference ContentLink { get; set; } = ContentReference.EmptyReference;
        public virtual ContentReference ParentLink { get; set; } = ContentReference.EmptyReference;
        public virtual Guid ContentGuid { get; set; }
        public virtual int ContentTypeID { get; set; }

        /// <summary>
        /// Returns a shallow MemberwiseClone, and content from this store is never read-only,
        /// unlike the host, which hands out read-only instances that throw on change until cloned.
        /// </summary>
        public virtual IContentData CreateWritableClone() => (IContentData)MemberwiseClone();
    }

    public class ContentFolder : BasicContent { }

    /// <summary>Folder holding the assets that belong to one content item.</summary>
    public class ContentAssetFolder : ContentFolder
    {
        public Guid ContentOwnerID { get; set; }
    }

    public class PageData : BasicContent { }

    public class MediaData : BasicContent
    {
        public virtual Blob BinaryData { get; set; }
        public virtual Blob Thumbnail { get; set; }
        public virtual string RouteSegment { get; set; }
        public virtual Uri BinaryDataContainer => new($"epi.fx.blob://default/{ContentGuid:N}");
    }

    public class ImageData : MediaData { }

    public class XhtmlString
    {
        public XhtmlString(string html) => Html = html;
        public string Html { get; }
        public override string ToString() => Html;
    }

    public class LanguageSelector
    {
        public static LanguageSelector AutoDetect() => new();
    }

    public interface IContentProviderManager { }
    public interface IContentLanguageAccessor { }

    internal class ContentProviderManager : IContentProviderManager { }
    internal class ContentLanguageAccessor : IContentLanguageAccessor { }

    /// <summary>Finds or creates the "For this page" asset folder of a content item.</summary>
    public class ContentAssetHelper
    {
        private readonly IContentRepository _repository;
        public ContentAssetHelper(IContentRepository repository) => _repository = repository;

        public virtual ContentAssetFolder GetAssetFolder(ContentReference contentLink)
        {
            if (!_repository.TryGet(contentLink, out IContent owner)) return null;
            return _repository.GetChildren<ContentAssetFolder>(ContentReference.ContentAssetsRoot)
                .FirstOrDefault(f => f.ContentOwnerID == owner.ContentGuid);
        }

        public virtual ContentAssetFolder GetOrCreateAssetFolder(ContentReference contentLink)
        {
            var folder = GetAssetFolder(contentLink);
            if (folder is not null || !_repository.TryGet(contentLink, out IContent owner)) return folder;
            folder = _repository.GetDefault<ContentAssetFolder>(ContentReference.ContentAssetsRoot);
            folder.Name = owner.ContentGuid.ToString("N");
            folder.ContentOwnerID = owner.ContentGuid;
            return _repository.Get<ContentAssetFolder>(_repository.Save(folder));
        }
    }
}

namespace EPiServer
{
    public interface IContentLoader
    {
        T Get<T>(ContentReference contentLink) where T : IContentData;
        bool TryGet<T>(ContentReference contentLink, out T content) where T : IContentData;
        IEnumerable<T> GetChildren<T>(ContentReference contentLink) where T : IContentData;
        IEnumerable<ContentReference> GetDescendents(ContentReference contentLink);
        IEnumerable<IContent> GetItems(IEnumerable<ContentReference> contentLinks, LanguageSelector selector);
    }

    public interface IContentRepository : IContentLoader
    {
        T GetDefault<T>(ContentReference parentLink) where T : IContentData;
        T GetDefault<T>(ContentReference parentLink, int contentTypeID) where T : IContentData;
        ContentReference Save(IContent content, SaveAction action = SaveAction.Save, AccessLevel access = AccessLevel.Read);
        ContentReference Move(ContentReference contentLink, ContentReference destination, AccessLevel requiredSourceAccess, AccessLevel requiredDestinationAccess);
    }

    /// <summary>Keeps all content in memory, seeded with a root page, a waste basket and the site's asset folders.</summary>
    public class InMemoryContentRepository : IContentRepository
    {
        private readonly Dictionary<int, IContent> _items = new();
        private readonly IContentTypeRepository _contentTypes;
        private readonly object _lock = new();
        private int _nextId;

        public InMemoryContentRepository(IContentTypeRepository contentTypes)
        {
            _contentTypes = contentTypes;
            ContentReference.RootPage = Seed<PageData>("Root", ContentReference.EmptyReference);
            ContentReference.WasteBasket = Seed<ContentFolder>("Recycle Bin", ContentReference.RootPage);
            ContentReference.ContentAssetsRoot = Seed<ContentFolder>("Content Assets", ContentReference.RootPage);
            var globalAssets = Seed<ContentFolder>("Global Assets", ContentReference.RootPage);
            SiteDefinition.Current = new SiteDefinition { Name = "Site", GlobalAssetsRoot = globalAssets, SiteAssetsRoot = globalAssets, StartPage = ContentReference.RootPage };
        }

        private ContentReference Seed<T>(string name, ContentReference parent) where T : IContentData
        {
            var content = (IContent)GetDefault<T>(parent);
            content.Name = name;
            return Save(content);
        }

        /// <summary>
        /// A missing item and one of another type both throw InvalidOperationException in this
        /// stub, where the host throws ContentNotFoundException or TypeMismatchException.
        /// </summary>
        public T Get<T>(ContentReference contentLink) where T : IContentData =>
            TryGet(contentLink, out T content) ? content : throw new InvalidOperationException($"Content {contentLink} not found as {typeof(T).Name}.");

        public bool TryGet<T>(ContentReference contentLink, out T content) where T : IContentData
        {
            content = default;
            lock (_lock)
            {
                if (contentLink is null || !_items.TryGetValue(contentLink.ID, out var item) || item is not T typed) return false;
                content = typed;
                return true;
            }
        }

        public IEnumerable<T> GetChildren<T>(ContentReference contentLink) where T : IContentData
        {
            lock (_lock) return _items.Values.Where(c => c.ParentLink.CompareToIgnoreWorkID(contentLink)).OfType<T>().ToList();
        }

        public IEnumerable<ContentReference> GetDescendents(ContentReference contentLink)
        {
            var result = new List<ContentReference>();
            foreach (var child in GetChildren<IContent>(contentLink))
            {
                result.Add(child.ContentLink);
                result.AddRange(GetDescendents(child.ContentLink));
            }
            return result;
        }

        /// <summary>
        /// The language selector is ignored here, as each item has one version; the host loads the
        /// language branch the selector picks.
        /// </summary>
        public IEnumerable<IContent> GetItems(IEnumerable<ContentReference> contentLinks, LanguageSelector selector) =>
            contentLinks.Select(l => TryGet(l, out IContent c) ? c : null).Where(c => c is not null).ToList();

        public T GetDefault<T>(ContentReference parentLink) where T : IContentData =>
            GetDefault<T>(parentLink, _contentTypes.Load(typeof(T)).ID);

        public T GetDefault<T>(ContentReference parentLink, int contentTypeID) where T : IContentData
        {
            var contentType = _contentTypes.Load(contentTypeID) ?? throw new ArgumentException($"No content type {contentTypeID}.");
            var content = (IContent)Activator.CreateInstance(contentType.ModelType)!;
            content.ParentLink = parentLink;
            content.ContentTypeID = contentTypeID;
            content.ContentGuid = Guid.NewGuid();
            return (T)content;
        }

        /// <summary>
        /// SaveAction and AccessLevel are ignored: this stub keeps no versions or publish state and
        /// checks no rights, unlike the host, and it stores the given instance itself, so later
        /// changes to it show without another Save. An empty ContentLink takes the next id: the
        /// four seeded folders get 1 to 4, and the example's folder and article get 5 and 6.
        /// </summary>
        public ContentReference Save(IContent content, SaveAction action = SaveAction.Save, AccessLevel access = AccessLevel.Read)
        {
            lock (_lock)
            {
                if (ContentReference.IsNullOrEmpty(content.ContentLink)) content.ContentLink = new ContentReference(++_nextId);
                _items[content.ContentLink.ID] = content;
                return content.ContentLink;
            }
        }

        /// <summary>
        /// Neither access level is checked here, unlike the host; the item keeps its id and only
        /// its ParentLink changes, which is what GetChildren goes by.
        /// </summary>
        public ContentReference Move(ContentReference contentLink, ContentReference destination, AccessLevel requiredSourceAccess, AccessLevel requiredDestinationAccess)
        {
            var content = Get<IContent>(contentLink);
            content.ParentLink = destination;
            return Save(content);
        }
    }

    public class Url
    {
        public Url(string url) => OriginalString = url ?? string.Empty;
        public string OriginalString { get; }
        public override string ToString() => OriginalString;
    }

    public class UrlBuilder
    {
        public UrlBuilder(Url url) : this(url?.OriginalString) { }

        public UrlBuilder(string url)
        {
            var parts = (url ?? string.Empty).Split('?', 2);
            Path = parts[0];
            QueryCollection = System.Web.HttpUtility.ParseQueryString(parts.Length > 1 ? parts[1] : string.Empty);
        }

        public string Path { get; set; }
        public System.Collections.Specialized.NameValueCollection QueryCollection { get; }

        public override string ToString()
        {
            var query = QueryCollection.ToString();
            return string.IsNullOrEmpty(query) ? Path : Path + "?" + query;
        }
    }
}

namespace EPiServer.DataAccess
{
    public enum SaveAction { Default, Save, CheckIn, Publish }
}

namespace EPiServer.Security
{
    public enum AccessLevel { NoAccess = 0, Read = 1, Edit = 2, Publish = 16, FullAccess = 63 }
}
