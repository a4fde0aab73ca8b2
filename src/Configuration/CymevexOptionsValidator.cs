/*
 * Checks that the plugin's setup can be used. The options are fetched once in the constructor, so
 * the site that is current then is the one validated. IsValid returns false when RootFolderId is
 * 0. It throws MissingConfigurationException when no concrete ICymevexMedia type exists in any
 * loaded assembly, or when the root folder cannot be loaded as a ContentFolder. Otherwise it
 * returns true.
 */
using EPiServer;
using EPiServer.Core;
using EPiServer.Shell.Configuration;

using Cymevex.Alto.Plugins.Optimizely.Media;

namespace Cymevex.Alto.Plugins.Optimizely.Configuration;

public class CymevexOptionsValidator : ICymevexOptionsValidator
{
    private readonly IContentLoader _loader;
    private readonly CymevexOptions _cymevexOptions;

    public CymevexOptionsValidator(IContentLoader loader, ICymevexOptionsManager cymevexOptionsManager)
    {
        _loader = loader;
        _cymevexOptions = cymevexOptionsManager.GetRequiredOptions();
    }

    public bool IsValid()
    {
        if (_cymevexOptions.RootFolderId == 0) return false;

        var cymevexMediaType = typeof(ICymevexMedia);

        var firstImplementation = AppDomain.CurrentDomain.GetAssemblies().SelectMany(s =>
        {
            // An assembly whose types fail to load counts as having no types, so it does not abort
            // the scan.
            try
            {
                return s.GetTypes();
            }
            catch
            {
                return Array.Empty<Type>();
            }
        }).Where(x => cymevexMediaType.IsAssignableFrom(x) & !x.IsInterface & !x.Name.EndsWith("Proxy")).FirstOrDefault();

        if (firstImplementation is null) throw new MissingConfigurationException($"Cymevex config: A content media type which implements the interface {cymevexMediaType.FullName} could not be found.");

        var rootFolderContentReference = _cymevexOptions.GetRootFolderContentReference();

        // TryGet fails both when the content is missing and when it is not a ContentFolder, so
        // both cases give the same error.
        if (!_loader.TryGet<ContentFolder>(rootFolderContentReference, out _)) throw new MissingConfigurationException($"Cymevex config: Root folder {_cymevexOptions.RootFolderId} is not of type {typeof(ContentFolder).FullName}");

        return true;
    }
}
