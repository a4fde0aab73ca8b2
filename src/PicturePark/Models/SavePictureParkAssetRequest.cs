/*
 * Bundles an asset, its chosen rendition and front-end properties under fixed JSON names; Asset
 * starts as an empty instance, the others start null.
 */
using Cymevex.Alto.Plugins.Optimizely.Models.Requests;
using System.Text.Json.Serialization;

namespace Cymevex.Alto.Plugins.Optimizely.PicturePark.Models;

public record SavePictureParkAssetRequest
{
  [JsonPropertyName("asset")]
  public PictureParkAsset Asset { get; init; } = new PictureParkAsset();

  [JsonPropertyName("output")]
  public PictureParkOutput Output { get; init; }

  [JsonPropertyName("frontEndProperties")]
  public FrontEndProperties FrontEndProperties { get; init; }
}
