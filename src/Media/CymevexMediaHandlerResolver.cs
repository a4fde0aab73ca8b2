/*
 * Links file extensions and media type names to the injected media handlers through the configured
 * media types. The constructor first indexes each handler by its MediaType (two handlers with the
 * same MediaType make ToDictionary throw), then builds the extension index from configuration.
 * Extension lookups lower-case their input, so ".JPG" finds ".jpg"; media type lookups match
 * exactly. Both return null when nothing matches.
 */
using Cymevex.Alto.Plugins.Optimizely.Configuration;
using Cymevex.Alto.Plugins.Optimizely.Models;

namespace Cymevex.Alto.Plugins.Optimizely.Media;

public class CymevexMediaHandlerResolver : ICymevexMediaHandlerResolver
{
    private readonly Dictionary<string, ICymevexMediaHandler> _mediaTypeMediaHandlers;
    private readonly Dictionary<string, ICymevexMediaHandler> _extensionsMediaHandlers;
    private readonly CymevexOptions _cymevexOptions;

    public CymevexMediaHandlerResolver(
        ICymevexOptionsManager cymevexOptionsManager,
        IEnumerable<ICymevexMediaHandler> cymevexMediaHandlers)
    {
        _cymevexOptions = cymevexOptionsManager.GetRequiredOptions();
        _mediaTypeMediaHandlers = cymevexMediaHandlers.ToDictionary(k => k.MediaType, v => v);
        // Must run after the media type dictionary is filled, because the build looks handlers up
        // in it.
        _extensionsMediaHandlers = BuildExtensionMediaHandlersDictionary();
    }

    public ICymevexMediaHandler? Resolve(string fileExtension)
    {
        _extensionsMediaHandlers.TryGetValue(fileExtension.ToLowerInvariant(), out var cymevexMediaHandler);

        return cymevexMediaHandler;
    }

    public ICymevexMediaHandler? Resolve(ICymevexAsset cymevexAsset)
    {
        return Resolve(cymevexAsset.FileExtension);
    }

    public ICymevexMediaHandler? ResolveByMediaType(string mediaType)
    {
        _mediaTypeMediaHandlers.TryGetValue(mediaType, out var cymevexMediaHandler);

        return cymevexMediaHandler;
    }

    private Dictionary<string, ICymevexMediaHandler> BuildExtensionMediaHandlersDictionary()
    {
        var extensionsMediaHandlers = new Dictionary<string, ICymevexMediaHandler>();

        foreach (var mediaTypeOption in _cymevexOptions.MediaTypes)
        {
            if (_mediaTypeMediaHandlers.TryGetValue(mediaTypeOption.Name, out var cymevexMediaHandler))
            {
                // Only the first configured entry with a given name sets a handler's options;
                // later entries with that name still register their extensions.
                cymevexMediaHandler.SetMediaTypeOptionsIfNull(mediaTypeOption);

                var fileExtensions = mediaTypeOption.AllowedFileExtensions;
                foreach (var fileExtension in fileExtensions)
                    extensionsMediaHandlers.TryAdd("." + fileExtension.TrimStart('.').ToLowerInvariant(), cymevexMediaHandler);
            }
        }

        return extensionsMediaHandlers;
    }
}
