/*
 * Renders an image chosen in TinyMCE as an img tag, or returns a plain message when the reference
 * does not load as media implementing ICymevexMedia. The width comes from the editor request,
 * then the owning property's attribute, then the site options. The attribute's query parameters,
 * when set, are passed alongside it.
 */
using Cymevex.Alto.Plugins.Optimizely.Configuration;
using Cymevex.Alto.Plugins.Optimizely.Media;
using Cymevex.Alto.Plugins.Optimizely.Models.Requests;
using Cymevex.Alto.Plugins.Optimizely.Property;

namespace Cymevex.Alto.Plugins.Optimizely.TinyMce;

public class CymevexImageTinyMceTemplate: ICymevexTinyMceTemplate
{
    private readonly IContentLoader _contentLoader;
    private readonly CymevexOptions _cymevexOptions;
    public string MediaType => CymevexMediaType.Image;

    public CymevexImageTinyMceTemplate(IContentLoader contentLoader, ICymevexOptionsManager cymevexOptionsManager)
    {
        _contentLoader = contentLoader;
        // Options are read once per instance, which with the scoped registration means once per
        // scope.
        _cymevexOptions = cymevexOptionsManager.GetRequiredOptions();
    }

    public string GetHtml(ContentReference mediaContentReference, FrontEndProperties? frontEndProperties)
    {
        if (!_contentLoader.TryGet(mediaContentReference, out MediaData mediaData) || mediaData is not ICymevexMedia cymevexMedia)
        {
            return "The selected media is not Cymevex media.";
        }

        string? queryParameters = null;
        var imageWidth = frontEndProperties?.ImageWidth;

        // The owning content and property are looked up only when a property name is given and the
        // reference both parses and loads; otherwise only the request width and the defaults
        // apply.
        if (frontEndProperties is not null
            && !string.IsNullOrEmpty(frontEndProperties.PropertyName)
            && ContentReference.TryParse(frontEndProperties.ContentReferenceId, out var contentReference)
            && _contentLoader.TryGet(contentReference, out IContent content))
        {
            var attribute = content.GetPropertyAttributes(frontEndProperties.PropertyName);
            if(attribute is not null)
            {
                // QueryParameters configured in CymevexConfigurationAttribute is used first. 
                // If empty, the ImageWidth configured in the property will be used.
                if(!string.IsNullOrEmpty(attribute.QueryParameters))
                {
                    queryParameters = attribute.QueryParameters;
                }
                else if(attribute.ImageWidth > 0)
                {
                    imageWidth = attribute.ImageWidth;
                }
            }
        }

        // Use default ImageWidth from the Cymevex configuration if it is not specifically configured.
        imageWidth = imageWidth > 0 ? imageWidth : _cymevexOptions.DefaultTinyMceImageWidth > 0 ? _cymevexOptions.DefaultTinyMceImageWidth : CymevexConstants.DefaultTinyMceImageWidth;

        // Missing alt text falls back to the media name.
        var alt = string.IsNullOrEmpty(cymevexMedia.CymevexAltText) ? mediaData.Name : cymevexMedia.CymevexAltText;
        var mediaOptions = new { Width = imageWidth, UseCdnUrl = _cymevexOptions.UseImageCdnUrlInTinyMce };
        var options = new { Attributes = new { alt }, MediaOptions = mediaOptions, QueryParameters = queryParameters };
        var imgTag = HtmlHelperExtensions.CymevexImage(cymevexMedia, options, useInternalUrl: false);
        return imgTag.ToString();
    }
}
