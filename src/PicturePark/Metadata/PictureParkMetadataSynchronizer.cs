/*
 * Copies metadata from the asset service onto CMS media properties. SyncMetadataAsync fetches the
 * current content by the asset's ContentId, rewrites the metadata and modification date inside the
 * media item's stored asset JSON, then resolves each mapped JSON path with GetPropertyValue and
 * assigns the result to the named property. GetPropertyValue walks JsonElement values and
 * collected lists one path segment at a time. ConvertToClrValue and its Parse helpers then turn
 * the final JSON into ints, doubles, strings, DateTimes, bools or typed arrays. Values are only
 * set on the passed object; nothing here saves it.
 */
using System.Linq;
using System.Text.Json;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using Cymevex.Alto.Plugins.Optimizely.Apis;
using Cymevex.Alto.Plugins.Optimizely.Extensions;
using Cymevex.Alto.Plugins.Optimizely.Media;
using Cymevex.Alto.Plugins.Optimizely.Metadata;
using Cymevex.Alto.Plugins.Optimizely.Models;
using Cymevex.Alto.Plugins.Optimizely.PicturePark.Apis.Contents;
using Microsoft.Extensions.Logging;

namespace Cymevex.Alto.Plugins.Optimizely.PicturePark.Metadata;

public class PictureParkMetadataSynchronizer(
    ILogger<PictureParkMetadataSynchronizer> logger,
    IPictureParkContentClient contentClient) : IMetadataSynchronizer
{
    private readonly ILogger<PictureParkMetadataSynchronizer> _logger = logger;
    private readonly IPictureParkContentClient _contentClient = contentClient;

    /// <summary>
    /// Mapping keys are media property names and values are JSON paths into the fetched metadata.
    /// Returns without changes when ContentId is empty, when the mappings are null, or when the
    /// client throws ApiException; other exceptions from the client propagate to the caller.
    /// </summary>
    public async Task SyncMetadataAsync(MediaData mediaData, ICymevexAsset asset, Dictionary<string, string> metadataPropertyMappings)
    {
        if (string.IsNullOrEmpty(asset.ContentId) || metadataPropertyMappings == null)
        {
            _logger.LogInformation("No property mappings found for metadata synchronization.");
            return;
        }

        PictureParkContentSelection? result;
        try
        {
            result = await _contentClient.GetContentAsync(asset.ContentId);
        }
        catch (ApiException ex)
        {
            _logger.LogError(ex, ex.Message);
            return;
        }

        // A null result or null Metadata ends the sync before anything on the media item is
        // touched.
        if (result?.Metadata == null)
        {
            _logger.LogInformation("No metadata found in the Picture Park content {0} for metadata synchronization.", asset.ContentId);
            return;
        }

        // Only the first content selection in the stored JSON is refreshed. If the stored asset
        // has none, CymevexJson is left as it was, but the mapped properties below are still
        // updated.
        if (mediaData is ICymevexMedia cymevexMedia)
        {
            var pictureParkAsset = cymevexMedia.ToAsset<PictureParkAsset>();
            var contentSelection = pictureParkAsset.ContentSelections.FirstOrDefault();
            if (contentSelection != null)
            {
                contentSelection.Metadata = result.Metadata;
                pictureParkAsset.Audit.ModificationDate = result.Audit.ModificationDate;
                cymevexMedia.CymevexJson = JsonSerializer.Serialize(pictureParkAsset);
            }
        }

        foreach (var kvp in metadataPropertyMappings)
        {
            var propertyData = mediaData.Property[kvp.Key];
            if (propertyData == null)
            {
                _logger.LogInformation("The media data property {0} was not found for metadata synchronization.", kvp.Key);
                continue;
            }

            // Read-only, metadata and non-property entries are skipped with a log entry, so a
            // mapping to them has no effect.
            if (propertyData.IsReadOnly || propertyData.IsMetaData || !propertyData.IsPropertyData)
            {
                _logger.LogInformation("The media data property {0} was not valid for metadata synchronization.", kvp.Key);
                continue;
            }

            // Failures are caught per property, for example a value type the property rejects or a
            // mixed-type array cast in ConvertToClrValue, so one bad mapping does not stop the
            // rest.
            try
            {
                propertyData.Value = GetPropertyValue(result.Metadata, kvp.Value, propertyData);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Cannot synchronize metadata for the media data property {0}.", kvp.Key);
            }
        }
    }

    /// <summary>
    /// Resolves a path such as metadata.tags[0].name: brackets become dots, giving metadata, tags,
    /// 0, name. Every metadata segment is ignored wherever it appears. Numeric segments index
    /// arrays and lists, and name segments read object properties. On an array, a name segment
    /// collects that property from every object element and from objects one array level deeper. A
    /// missing property, an out-of-range index, or a scalar reached before the path ends returns
    /// null. When propertyData is a LongString, an array result is joined with commas.
    /// </summary>
    internal static object? GetPropertyValue(object? obj, string propertyPath, PropertyData? propertyData = null)
    {
        if (obj == null)
        {
            return null;
        }

        // TrimEntries and RemoveEmptyEntries make a.b, a..b and a. b resolve the same way.
        var parts = propertyPath.Replace("[", ".").Replace("]", "")
                        .Split('.', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

        foreach (var part in parts)
        {
            if (part == "metadata")
            {
                continue;
            }

            if (obj == null)
            {
                return null;
            }

            if (obj is JsonElement jsonElement)
            {
                if (jsonElement.ValueKind == JsonValueKind.Array)
                {
                    if (int.TryParse(part, out int index))
                    {
                        if (index >= 0 && index < jsonElement.GetArrayLength())
                        {
                            obj = jsonElement[index];
                        }
                        else
                        {
                            return null;
                        }
                    }
                    else
                    {
                        // Example: for keywords.name over [{name:x},{name:y},[{name:z}]] the list
                        // holds three elements. Objects lacking the property and scalar elements
                        // add nothing, and the list is handled by the IList branch for later
                        // segments.
                        var aggregatedResult = new List<object>();

                        foreach (var element in jsonElement.EnumerateArray())
                        {
                            if (element.ValueKind == JsonValueKind.Object && element.TryGetProperty(part, out var propertyElement))
                            {
                                aggregatedResult.Add(propertyElement);
                            }
                            else if (element.ValueKind == JsonValueKind.Array)
                            {
                                foreach (var subElement in element.EnumerateArray())
                                {
                                    if (subElement.ValueKind == JsonValueKind.Object && subElement.TryGetProperty(part, out var subPropertyElement))
                                    {
                                        aggregatedResult.Add(subPropertyElement);
                                    }
                                }
                            }
                        }

                        obj = aggregatedResult;
                    }
                }
                else if (jsonElement.ValueKind == JsonValueKind.Object)
                {
                    if (jsonElement.TryGetProperty(part, out var property))
                    {
                        obj = property;
                    }
                    else
                    {
                        return null;
                    }
                }
                else
                {
                    // A string, number, bool or null element cannot be walked further, so a path
                    // that goes past it yields null.
                    return null;
                }
            }
            else if (obj is IList<object> objectList)
            {
                // A numeric segment picks one collected item by position; for example,
                // keywords.name.0 returns the first name found.
                if (int.TryParse(part, out int index))
                {
                    if (index >= 0 && index < objectList.Count)
                    {
                        obj = objectList[index];
                    }
                    else
                    {
                        return null;
                    }
                }
                else
                {
                    var nestedObjectList = new List<object>();

                    foreach (var item in objectList)
                    {
                        if (item is JsonElement element)
                        {
                            if (element.ValueKind == JsonValueKind.Object && element.TryGetProperty(part, out var propertyElement))
                            {
                                nestedObjectList.Add(propertyElement);
                            }
                            else if (element.ValueKind == JsonValueKind.Array)
                            {
                                foreach (var subElement in element.EnumerateArray())
                                {
                                    if (subElement.ValueKind == JsonValueKind.Object && subElement.TryGetProperty(part, out var subPropertyElement))
                                    {
                                        nestedObjectList.Add(subPropertyElement);
                                    }
                                }
                            }
                        }
                    }

                    obj = nestedObjectList;
                }
            }
            else
            {
                // Reached only when the starting object is neither a JsonElement nor a list, since
                // every step above produces one of those.
                return null;
            }
        }

        var result = ConvertToClrValue(obj);

        if (propertyData != null && propertyData.Type == PropertyDataType.LongString)
        {
            if (result != null && result is Array arrayResult)
            {
                // Example: keywords.name yielding string[] {x, y} is stored as x,y. Elements are
                // formatted by ToString under the current culture, which affects DateTimes and
                // doubles.
                result = string.Join(",", arrayResult.Cast<object>());
            }
        }

        return result;
    }

    /// <summary>
    /// Objects stay JsonElement here, while ParseArray turns nested objects into raw JSON text. For
    /// a list, the first converted item picks the array type: int gives int[], double gives
    /// double[], string gives string[], anything else object[]. An empty list gives an empty
    /// object[]. In a string[], later strings that parse as dates keep their text. Other later
    /// items must match that type, or Cast throws InvalidCastException; for example, aggregated
    /// values 1 and 2.5 fail as int[].
    /// </summary>
    private static object? ConvertToClrValue(object? obj)
    {
        if (obj is JsonElement element)
        {
            return element.ValueKind switch
            {
                JsonValueKind.Object => element,
                JsonValueKind.Array => ParseArray(element),
                JsonValueKind.String => ParseString(element),
                JsonValueKind.Number => ParseNumber(element),
                JsonValueKind.True => true,
                JsonValueKind.False => false,
                JsonValueKind.Null => null,
                _ => element.GetRawText(),
            };
        }

        if (obj is IList<object> objectList)
        {
            var convertedList = new List<object?>();
            foreach (var item in objectList)
            {
                convertedList.Add(ConvertToClrValue(item));
            }

            if (convertedList.Count > 0)
            {
                var firstItem = convertedList[0];
                if (firstItem is int)
                    return convertedList.Cast<int>().ToArray();
                else if (firstItem is double)
                    return convertedList.Cast<double>().ToArray();
                else if (firstItem is string)
                    return ToStringArray(convertedList, i => objectList[i]);
                else
                    return convertedList.ToArray();
            }
            else
            {
                return convertedList.ToArray();
            }
        }

        return obj;
    }

    /// <summary>
    /// Converts items one level deep. Objects and nested arrays become their raw JSON text, so an
    /// array of objects yields string[].
    /// </summary>
    private static object? ParseArray(JsonElement jsonElement)
    {
        var convertedList = new List<object?>();

        foreach (var item in jsonElement.EnumerateArray())
        {
            object? convertedItem = item.ValueKind switch
            {
                JsonValueKind.String => ParseString(item),
                JsonValueKind.Number => ParseNumber(item),
                JsonValueKind.True => true,
                JsonValueKind.False => false,
                JsonValueKind.Null => null,
                _ => item.GetRawText(),
            };
            convertedList.Add(convertedItem);
        }

        if (convertedList.Count > 0)
        {
            var firstItem = convertedList[0];
            if (firstItem is int)
                return convertedList.Cast<int>().ToArray();
            else if (firstItem is double)
                return convertedList.Cast<double>().ToArray();
            else if (firstItem is string)
                return ToStringArray(convertedList, i => jsonElement[i]);
            else
                return convertedList.ToArray();
        }
        else
        {
            return convertedList.ToArray();
        }
    }

    /// <summary>
    /// Casts the converted items to string[], giving items that ParseString turned into DateTime
    /// the text of their source JSON string again.
    /// </summary>
    private static string[] ToStringArray(List<object?> convertedList, Func<int, object> source)
    {
        return convertedList.Select((item, i) => item is DateTime && source(i) is JsonElement text ? text.GetString() : item).Cast<string>().ToArray();
    }

    private static object? ParseString(JsonElement jsonElement)
    {
        var value = jsonElement.GetString();
        // DateTime.TryParse uses the current culture, so any string it accepts as a date or time
        // becomes a DateTime instead of a string.
        if (DateTime.TryParse(value, out var dateValue))
        {
            return dateValue;
        }

        return value;
    }

    /// <summary>
    /// Example: 42 returns int 42; 1.5 and 3000000000, which exceeds Int32.MaxValue, return
    /// doubles.
    /// </summary>
    private static object? ParseNumber(JsonElement jsonElement)
    {
        if (jsonElement.TryGetInt32(out var intValue))
        {
            return intValue;
        }

        return jsonElement.GetDouble();
    }
}
