/*
 * Turns the numeric RootFolderId into the ContentReference that the validator uses to load the
 * root folder.
 */
using EPiServer.Core;

namespace Cymevex.Alto.Plugins.Optimizely.Configuration;

public static class CymevexSettingsExtension
{
    public static ContentReference GetRootFolderContentReference(this CymevexOptions cymevexOptions)
    {
        return new ContentReference(cymevexOptions.RootFolderId);
    }
}
