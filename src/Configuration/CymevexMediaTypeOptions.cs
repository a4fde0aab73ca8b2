using System;
using System.Collections.Generic;
using System.Linq;

namespace Cymevex.Alto.Plugins.Optimizely.Configuration;

public record CymevexMediaTypeOptions
{
    public string Name { get; init; } = string.Empty;
    /// <summary>
    /// Comma separated string of FileExtensions, also accepts with or without dot prefix
    /// Alternatively, you can use an Assembly scan with inheritance from CymevexMediaTypeDefinition
    /// </summary>
    public string FileExtensions { get; init; } = string.Empty;
    public int? PreferredDownloadWidth { get; init; }
    /// <summary>
    /// Name of preferred Download Variant, if CMS preferred variant Output is still enabled, it may return those instead.
    /// </summary>
    public string DownloadContentSelectionName { get; init; } = CymevexConstants.DefaultDownloadContentSelectionName;
    public string PreviewContentSelectionName { get; init; } = CymevexConstants.DefaultPreviewContentSelectionName;
    public IEnumerable<string> AllowedFileExtensions => FileExtensions.Split(',', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries);
    public Dictionary<string, string>? MetadataPropertyMappings { get; set; }
}
