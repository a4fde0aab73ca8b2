/*
 * Renders a PDF chosen in TinyMCE through HtmlHelperExtensions.CymevexMedia on the original
 * asset, returning a plain message for media that is not ICymevexMedia. Only query parameters
 * come from the owning property's attribute, and no width or alt text is set.
 */
using Cymevex.Alto.Plugins.Optimizely.Configuration;
using Cymevex.Alto.Plugins.Optimizely.Media;
using Cymevex.Alto.Plugins.Optimizely.Models.Requests;
using Cymevex.Alto.Plugins.Optimizely.Property;

namespace Cymevex.Alto.Plugins.Optimizely.TinyMce
{
    public class CymevexPdfTinyMceTemplate: ICymevexTinyMceTemplate
    {
        private readonly IContentLoader _contentLoader;
        private readonly CymevexOptions _cymevexOptions;
        public string MediaType => CymevexMediaType.Pdf;

        public CymevexPdfTinyMceTemplate(IContentLoader contentLoader, ICymevexOptionsManager cymevexOptionsManager)
        {
            _contentLoader = contentLoader;
            _cymevexOptions = cymevexOptionsManager.GetRequiredOptions();
        }

        public string GetHtml(ContentReference mediaContentReference, FrontEndProperties? frontEndProperties)
        {
            if (!_contentLoader.TryGet(mediaContentReference, out MediaData mediaData) || mediaData is not ICymevexMedia cymevexMedia)
            {
                return "The selected media is not Cymevex media.";
            }

            string? queryParameters = null;

            // The attribute lookup needs a property name plus a content reference that parses and
            // loads; if any step fails, the query parameters stay null.
            if(frontEndProperties is not null 
                && !string.IsNullOrEmpty(frontEndProperties.PropertyName) 
                && ContentReference.TryParse(frontEndProperties.ContentReferenceId, out var contentReference) 
                && _contentLoader.TryGet(contentReference, out IContent content))
            {
                var attribute = content.GetPropertyAttributes(frontEndProperties.PropertyName);
                if(attribute is not null && !string.IsNullOrEmpty(attribute.QueryParameters))
                {
                    queryParameters = attribute.QueryParameters;
                }
            }

            // The CDN choice reuses UseImageCdnUrlInTinyMce, the same option the image template
            // reads.
            var mediaOptions = new { UseCdnUrl = _cymevexOptions.UseImageCdnUrlInTinyMce };
            var options = new { QueryParameters = queryParameters, MediaOptions = mediaOptions };
            // useInternalUrl is true here, while the image and video templates pass false.
            var linkTag = HtmlHelperExtensions.CymevexMedia(cymevexMedia, options, useInternalUrl: true);
            return linkTag.ToString();
        }
    }
}
