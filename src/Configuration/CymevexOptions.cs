using System;
using System.Collections.Generic;

namespace Cymevex.Alto.Plugins.Optimizely.Configuration;

public record CymevexOptionsBase
{
    public int RootFolderId { get; init; }
    public List<CymevexMediaTypeOptions> MediaTypes { get; init; } = [];
}

public record CymevexOptions : CymevexOptionsBase
{
    public const string ConfigurationSectionName = "Cymevex";

    /// <summary>
    /// The base URL of the Cymevex instance.
    /// </summary>
    public string InstanceUrl { get; init; } = string.Empty;
    /// <summary>
    /// Controls the use of on-page editing for any image in the content model.
    /// If disabled, only properties explicitly using MediaDataDisplayEditor.GadgetKey will support CymeVex. 
    /// </summary>
    public bool EnableOnAllMedia { get; init; } = true;
    public bool DisableAssetPane { get; init; }
    public bool DisableDefaultMediaSelector { get; init; }
    public int DefaultTinyMceImageWidth { get; init; }
    public bool UseImageCdnUrlInTinyMce { get; init; }
    public bool EnableMetadataSynchronization { get; init; }
    public ApiOptions? Api { get; init; }
    /// <summary>Additional site specific configurations. These will override the root level configuration.</summary>
    public List<CymevexSiteOptions> Sites { get; init; } = [];

    public CymevexOptions FromSiteOptions(CymevexSiteOptions cymevexSiteOptions)
    {
        return new CymevexOptions
        {
            InstanceUrl = InstanceUrl,
            EnableOnAllMedia = EnableOnAllMedia,
            DisableAssetPane = DisableAssetPane,
            DisableDefaultMediaSelector = DisableDefaultMediaSelector,
            DefaultTinyMceImageWidth = DefaultTinyMceImageWidth,
            UseImageCdnUrlInTinyMce = UseImageCdnUrlInTinyMce,
            EnableMetadataSynchronization = EnableMetadataSynchronization,
            Api = Api,

            RootFolderId = cymevexSiteOptions.RootFolderId,
            MediaTypes = cymevexSiteOptions.MediaTypes
        };
    }
}

public record CymevexSiteOptions : CymevexOptionsBase
{
    public Guid SiteId { get; init; }
}
