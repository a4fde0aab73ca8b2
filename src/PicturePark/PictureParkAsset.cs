/*
 * Record for one asset object in the asset service's JSON, where each property is bound to the
 * JSON name in its JsonPropertyName attribute. Nested records for creator, audit, activity and
 * content selections are filled the same way. ToJson writes the whole record back out.
 */
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;
using Cymevex.Alto.Plugins.Optimizely.PicturePark.Models;

namespace Cymevex.Alto.Plugins.Optimizely.PicturePark;

public record PictureParkAsset
{
	[JsonPropertyName("id")]
	public string Id { get; init; } = string.Empty;

	[JsonPropertyName("name")]
	public string Name { get; init; }

	[JsonPropertyName("creator")]
	public PictureParkCreator Creator { get; init; }

	[JsonPropertyName("audit")]
	public PictureParkAudit Audit { get; init; }

	[JsonPropertyName("activity")]
	public Activity Activity { get; init; }

	/// <summary>
	/// Starts as an empty list, so an asset whose JSON leaves out this property can be iterated
	/// without a null check.
	/// </summary>
	[JsonPropertyName("contentSelections")]
	public ICollection<PictureParkContentSelection> ContentSelections { get; init; } = new List<PictureParkContentSelection>();

	[JsonPropertyName("contents")]
	public ICollection<PictureParkContent> Contents { get; init; } = new List<PictureParkContent>();

	[JsonPropertyName("layerSchemaIds")]
	public ICollection<string> LayerSchemaIds { get; init; }

	[JsonPropertyName("data")]
	public PictureParkData Data { get; init; }

	[JsonPropertyName("expirationDate")]
	public DateTime? ExpirationDate { get; init; }

	[JsonPropertyName("expired")]
	public bool Expired { get; init; }

	/// <summary>
	/// The enum is read and written as its member name instead of a number.
	/// </summary>
	[JsonPropertyName("outputAccess")]
	[JsonConverter(typeof(JsonStringEnumConverter))]
	public PictureParkOutputAccess OutputAccess { get; init; }

	[JsonPropertyName("pageToken")]
	public string? PageToken { get; init; }

	[JsonPropertyName("contentCount")]
	public int ContentCount { get; init; }

	/// <summary>
	/// With null options the serializer's defaults apply, but the property-name and converter
	/// attributes still hold, so the output keeps the service's JSON names.
	/// </summary>
	public string ToJson(JsonSerializerOptions? options = null)
	{
		return JsonSerializer.Serialize(this, options);
	}
}
