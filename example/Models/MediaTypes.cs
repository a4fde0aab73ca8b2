/*
 * Declares the site's image, video and PDF media types, each matched to a file by the extensions
 * in its MediaDescriptor. All three implement ICymevexMedia with the same six virtual string
 * properties, and HomeController finds them among all content by that interface alone. ImageFile
 * alone derives from ImageData.
 */
using Cymevex.Alto.Plugins.Optimizely.Media;
using EPiServer.Core;
using EPiServer.Framework.DataAnnotations;

namespace Example.Models;

/// <summary>
/// Extensions are listed without dots, and the media resolver drops a leading dot from the asked
/// extension and ignores case, so photo.JPG resolves to ImageFile.
/// </summary>
[MediaDescriptor(ExtensionString = "jpg,jpeg,png,gif,webp")]
public class ImageFile : ImageData, ICymevexMedia
{
    public virtual string? CymevexAltText { get; set; }
    public virtual string? CymevexDescription { get; set; }
    public virtual string? CymevexUrl { get; set; }
    public virtual string? CymevexPreviewUrl { get; set; }
    public virtual string? CymevexJson { get; set; }
    public virtual string? CymevexContentHash { get; set; }
}

[MediaDescriptor(ExtensionString = "mp4,webm")]
public class VideoFile : MediaData, ICymevexMedia
{
    public virtual string? CymevexAltText { get; set; }
    public virtual string? CymevexDescription { get; set; }
    public virtual string? CymevexUrl { get; set; }
    public virtual string? CymevexPreviewUrl { get; set; }
    public virtual string? CymevexJson { get; set; }
    public virtual string? CymevexContentHash { get; set; }
}

[MediaDescriptor(ExtensionString = "pdf")]
public class PdfFile : MediaData, ICymevexMedia
{
    public virtual string? CymevexAltText { get; set; }
    public virtual string? CymevexDescription { get; set; }
    public virtual string? CymevexUrl { get; set; }
    public virtual string? CymevexPreviewUrl { get; set; }
    public virtual string? CymevexJson { get; set; }
    public virtual string? CymevexContentHash { get; set; }
}
