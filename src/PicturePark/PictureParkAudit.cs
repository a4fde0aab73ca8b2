/*
 * Creation and modification dates; each is null when the JSON leaves it out.
 */
using System.Text.Json.Serialization;

namespace Cymevex.Alto.Plugins.Optimizely.PicturePark;

public record PictureParkAudit
{
    [JsonPropertyName("creationDate")]
    public DateTime? CreationDate { get;init; }
    
    [JsonPropertyName("modificationDate")]
    public DateTime? ModificationDate { get; set; }
}
