/*
 * Record for one content selection of an asset: schema ids, content detail, outputs, content type
 * and audit. Metadata is typed as object, so System.Text.Json stores it as a raw JsonElement, and
 * TypedMetadata turns that element into the Metadata model.
 */
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;
using Cymevex.Alto.Plugins.Optimizely.PicturePark.Models;

namespace Cymevex.Alto.Plugins.Optimizely.PicturePark;

public record PictureParkContentSelection
{
    [JsonPropertyName("contentSchemaId")]
    public string ContentSchemaId { get; init; }

    [JsonPropertyName("layerSchemaIds")]
    public ICollection<string> LayerSchemaIds { get; init; }
    
    [JsonPropertyName("content")]
    public ContentDetail Content { get; init; } = new ContentDetail();
    
    [JsonPropertyName("metadata")]
    public object Metadata { get; set; }

    /// <summary>
    /// Left out of JSON so it is never written back. It returns null unless Metadata holds a
    /// JsonElement, and it deserializes again on every read.
    /// </summary>
    [JsonIgnore]
    public Models.Metadata TypedMetadata
    {
        get
        {
            return Metadata is JsonElement element ? JsonSerializer.Deserialize<Models.Metadata>(element) : null;
        }
    }

    [JsonPropertyName("id")]
    public string Id { get; init; } = string.Empty;
    
    [JsonPropertyName("outputs")]
    public ICollection<PictureParkOutput> Outputs { get; init; } = new List<PictureParkOutput>();

    [JsonPropertyName("contentType")]
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public PictureParkContentType ContentType { get; init; }

    [JsonPropertyName("audit")]
    public PictureParkAudit Audit { get; init; }
}
