/*
 * Members that CMS media content must expose to hold an imported asset: name, alt text,
 * description, URLs, raw JSON and a content hash. The validator requires a concrete
 * implementation.
 */
using EPiServer.Core;

namespace Cymevex.Alto.Plugins.Optimizely.Media;

public interface ICymevexMedia : IContentData
{
    string Name { get; set; }
    string? CymevexAltText { get; set; }
    string? CymevexDescription { get; set; }
    string? CymevexUrl { get; set; }
    string? CymevexPreviewUrl { get; set; }
    string? CymevexJson { get; set; }
    string? CymevexContentHash { get; set; }
}
