/*
 * Holds a response's update flag, content id, URL and HTML; only Updated can change after
 * creation.
 */
namespace Cymevex.Alto.Plugins.Optimizely.Models.Responses;

public record CymevexAssetResponse
{
    public bool Updated { get; set; }
    public int ContentId { get; init; }
    public string Url { get; init; } = string.Empty;
    public string Html { get; init; } = string.Empty;
}
