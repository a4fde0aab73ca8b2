using EPiServer.Core;

using Cymevex.Alto.Plugins.Optimizely.Models;

namespace Cymevex.Alto.Plugins.Optimizely.Interfaces;

/// <summary>
/// Resolves the folder where images are stored in the CMS
/// </summary>
public interface IFolderResolver
{
    /// <summary>
    /// Gets the asset folder.
    /// </summary>
    /// <param name="assetInformation">Information about the asset.</param>
    /// <param name="currentPageId">The current page id is included when this action is called from a dialog where the page id is rendered in the url.</param>
    /// <returns>The content reference for the Asset folder</returns>
    ContentReference GetAssetFolder(ICymevexAsset assetInformation, string? currentPageId = null);
}
