/*
 * Renders a video chosen in TinyMCE through HtmlHelperExtensions.CymevexVideo, returning a plain
 * message when the reference is not ICymevexMedia. Query parameters come from the owning
 * property's attribute when it can be found. No site options are read, so width defaults play no
 * part.
 */
using Cymevex.Alto.Plugins.Optimizely.Configuration;
using Cymevex.Alto.Plugins.Optimizely.Media;
using Cymevex.Alto.Plugins.Optimizely.Models.Requests;
using Cymevex.Alto.Plugins.Optimizely.Property;

namespace Cymevex.Alto.Plugins.Optimizely.TinyMce;

public class CymevexVideoTinyMceTemplate : ICymevexTinyMceTemplate
{
    private readonly IContentLoader _contentLoader;
    public string MediaType => CymevexMediaType.Video;

    public CymevexVideoTinyMceTemplate(IContentLoader contentLoader)
    {
        _contentLoader = contentLoader;
    }

    public string GetHtml(ContentReference mediaContentReference, FrontEndProperties? frontEndProperties)
    {
        if (!_contentLoader.TryGet(mediaContentReference, out MediaData mediaData) || mediaData is not ICymevexMedia cymevexMedia)
        {
            return "The selected media is not Cymevex media.";
        }

        string? queryParameters = null;
        // The lookup needs a property name and a content reference that parses and loads;
        // otherwise the query parameters stay null.
        if(frontEndProperties is not null 
            && !string.IsNullOrEmpty(frontEndProperties.PropertyName) 
            && ContentReference.TryParse(frontEndProperties.ContentReferenceId, out var contentReference) 
            && _contentLoader.TryGet(contentReference, out IContent content))
        {
            var attribute = content.GetPropertyAttributes(frontEndProperties.PropertyName);
            if (attribute is not null && !string.IsNullOrEmpty(attribute.QueryParameters))
            {
                queryParameters = attribute.QueryParameters;
            }
        }

        var alt = string.IsNullOrEmpty(cymevexMedia.CymevexAltText) ? mediaData.Name : cymevexMedia.CymevexAltText;
        // UseCdnUrl is fixed to true whatever UseImageCdnUrlInTinyMce says, and the alt text,
        // which falls back to the media name, goes in as a separate attributes argument.
        var options = new { MediaOptions = new { UseCdnUrl = true }, QueryParameters = queryParameters };
        var videoTag = HtmlHelperExtensions.CymevexVideo(cymevexMedia, options, new { alt }, null, useInternalUrl: false);
        return videoTag.ToString();
    }
}
