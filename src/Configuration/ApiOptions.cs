/*
 * Connection settings for the asset library's web API, read by ApiClientBase through the Api
 * member of the site options.
 */
using System.ComponentModel.DataAnnotations;

namespace Cymevex.Alto.Plugins.Optimizely.Configuration;

public record ApiOptions
{
    public string BaseUrl { get; init; } = string.Empty;

    public string CustomerAlias { get; init; } = string.Empty;

    public string ApiKey { get; init; } = string.Empty;

    /// <summary>
    /// Sent as is as the resolveBehaviors query value. The names are the first fourteen
    /// ContentResolveBehavior members.
    /// </summary>
    public string ResolveBehaviors { get; init; } = "Content,LinkedListItems,Metadata,Outputs,InnerDisplayValueThumbnail,InnerDisplayValueList,InnerDisplayValueDetail,InnerDisplayValueName,Owner,Permissions,OuterDisplayValueThumbnail,OuterDisplayValueList,OuterDisplayValueDetail,OuterDisplayValueName";
}
