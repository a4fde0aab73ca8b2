/*
 * Holds an asset creator's display name and email hash from the service JSON.
 */
using System.Text.Json.Serialization;

namespace Cymevex.Alto.Plugins.Optimizely.PicturePark;

public record PictureParkCreator
{
    [JsonPropertyName("displayName")] 
    public string DisplayName { get; init; }
    
    [JsonPropertyName("emailHash")]
    public string EmailHash { get; init; }
}
