/*
 * Razor helper extensions that render library assets as a video element, an img element or an
 * anchor link. For each kind, overloads chain from a Url, which is routed to content, to a content
 * reference, which is loaded as library media, to a static overload that renders the media and can
 * be called without a view. All three kinds build their URL in CymevexMediaUrl. It reads
 * Attributes, QueryStrings, QueryParameters and MediaOptions from an anonymous object or a
 * ViewDataDictionary. It uses the CMS URL, or a kind-specific library URL when
 * MediaOptions.UseCdnUrl is true.
 */
using Cymevex.Alto.Plugins.Optimizely.Assets;
using Cymevex.Alto.Plugins.Optimizely.Media;
using EPiServer;
using EPiServer.Core;
using EPiServer.ServiceLocation;
using EPiServer.Web;
using EPiServer.Web.Routing;
using Microsoft.AspNetCore.Html;
using Microsoft.AspNetCore.Mvc.Rendering;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Web;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.DependencyInjection;

namespace Cymevex.Alto.Plugins.Optimizely
{
    public static class HtmlHelperExtensions
    {
        #region Cymevex Videos
        /// <summary>
        /// Returns a complete video tag containing all sources from Cymevex for provided URL
        /// </summary>
        /// <param name="htmlHelper">The HTML helper instance that this method extends</param>
        /// <param name="url">URL for Cymevex video</param>
        /// <param name="options">An object that exposes all options to be added as attributes to the video tag, including 'background-image'</param>
        /// <param name="imageAttributes">An object that exposes all options to be added as attributes to the image tag inside the video tag</param>
        /// <param name="sourceAttributes">An object that exposes all options to be added as attributes to the source tags inside the video tag</param>
        /// <returns>A complete section of HTML to index the provided content, including the video element and all child source tags</returns>
        public static HtmlString CymevexVideo(this IHtmlHelper htmlHelper, Url url, object? options = null, object? imageAttributes = null, object? sourceAttributes = null)
        {
            // A Url that does not route to any content gives an empty string instead of a video
            // tag.
            var content = UrlResolver.Current.Route(new UrlBuilder(url));
            if (content == null)
            {
                return HtmlString.Empty;
            }
            return CymevexVideo(htmlHelper, content.ContentLink, options, imageAttributes, sourceAttributes);
        }

        /// <summary>
        /// Returns a complete video tag containing all sources from Cymevex for provided media reference
        /// </summary>
        /// <param name="htmlHelper">The HTML helper instance that this method extends</param>
        /// <param name="contentReference">Reference for Cymevex video</param>
        /// <param name="options">An object that exposes all options to be added as attributes to the video tag, including 'background-image'</param>
        /// <param name="imageAttributes">An object that exposes all options to be added as attributes to the image tag inside the video tag</param>
        /// <param name="sourceAttributes">An object that exposes all options to be added as attributes to the source tags inside the video tag</param>
        /// <returns>A complete section of HTML to index the provided content, including the video element and all child source tags</returns>
        public static HtmlString CymevexVideo(this IHtmlHelper htmlHelper, ContentReference? contentReference, object? options = null, object? imageAttributes = null, object? sourceAttributes = null)
        {
            // Empty output also results when the reference does not load as library media.
            var cymevexMedia = GetMediaContent(contentReference);
            if (cymevexMedia != null)
            {
                return CymevexVideo(htmlHelper, cymevexMedia, options, imageAttributes, sourceAttributes);
            }
            return HtmlString.Empty;
        }

        /// <summary>
        /// Returns a complete video tag containing all sources from Cymevex for provided media reference
        /// </summary>
        /// <param name="htmlHelper">The HTML helper instance that this method extends</param>
        /// <param name="cymevexMedia">Cymevex Media</param>
        /// <param name="options">An object that exposes all options to be added as attributes to the video tag, including 'background-image'</param>
        /// <param name="imageAttributes">An object that exposes all options to be added as attributes to the image tag inside the video tag</param>
        /// <param name="sourceAttributes">An object that exposes all options to be added as attributes to the source tags inside the video tag</param>
        /// <returns>A complete section of HTML to index the provided content, including the video element and all child source tags</returns>
        public static HtmlString CymevexVideo(this IHtmlHelper htmlHelper, ICymevexMedia cymevexMedia, object? options = null, object? imageAttributes = null, object? sourceAttributes = null)
        {
            return CymevexVideo(cymevexMedia, options, imageAttributes, sourceAttributes);
        }

        /// <summary>
        /// Returns a complete video tag containing all sources from Cymevex for provided media reference
        /// </summary>
        /// <param name="cymevexMedia">Cymevex Media</param>
        /// <param name="options">An object that exposes all options to be added as attributes to the video tag, including 'background-image'</param>
        /// <param name="imageAttributes">An object that exposes all options to be added as attributes to the image tag inside the video tag</param>
        /// <param name="sourceAttributes">An object that exposes all options to be added as attributes to the source tags inside the video tag</param>
        /// <param name="useInternalUrl">For internal url</param>
        /// <returns>A complete section of HTML to index the provided content, including the video element and all child source tags</returns>
        public static HtmlString CymevexVideo(ICymevexMedia cymevexMedia, object? options = null, object? imageAttributes = null, object? sourceAttributes = null, bool useInternalUrl = false)
        {
            // The result is a video element holding an img element and then a source element. The
            // controls attribute is added before the merge, and MergeAttributes without a replace
            // flag keeps existing keys, so options cannot remove or change it.
            TagBuilder tagBuilder = new TagBuilder("video");
            tagBuilder.Attributes.Add("controls", string.Empty);

            if (options != null)
            {
                // Only the Attributes member of options becomes tag attributes; when that member
                // is absent, GetAttributes yields nothing.
                tagBuilder.MergeAttributes(new RouteValueDictionary(GetAttributes(options)));
            }

            TagBuilder imageBuilder = new TagBuilder("img");
            // The preview image sits inside the video as fallback content. Its alt is the asset's
            // alt text or, when that is empty, the content name.
            imageBuilder.Attributes.Add("src", cymevexMedia.CymevexPreviewUrl);
            imageBuilder.Attributes.Add("alt", string.IsNullOrEmpty(cymevexMedia.CymevexAltText) ? cymevexMedia.Name : cymevexMedia.CymevexAltText);

            if (imageAttributes != null)
            {
                imageBuilder.MergeAttributes(new RouteValueDictionary(GetAttributes(imageAttributes)));
            }

            TagBuilder sourceBuilder = new TagBuilder("source");
            // The same options object also controls the source URL. With MediaOptions.UseCdnUrl
            // true, the source points at the media's library URL; otherwise it points at the CMS
            // URL, plus any query strings in both cases.
            var mediaUrl = CymevexMediaUrl(cymevexMedia, GetVideoCdnUrl, options, useInternalUrl);
            sourceBuilder.Attributes.Add("src", mediaUrl);

            if (sourceAttributes != null)
            {
                sourceBuilder.MergeAttributes(new RouteValueDictionary(GetAttributes(sourceAttributes)));
            }

            // The children are rendered to strings and appended in this order, so the img always
            // comes before the source.
            tagBuilder.InnerHtml.AppendHtml(GetString(imageBuilder.RenderSelfClosingTag()));
            tagBuilder.InnerHtml.AppendHtml(GetString(sourceBuilder.RenderSelfClosingTag()));

            return new HtmlString(GetString(tagBuilder));
        }
        #endregion Cymevex Videos

        #region Cymevex Images
        /// <summary>
        /// Returns a complete image tag containing all sources from Cymevex for provided URL
        /// </summary>
        /// <param name="htmlHelper">The HTML helper instance that this method extends</param>
        /// <param name="url">Url of the Cymevex image</param>
        /// <param name="options">Options options to scale down image</param>
        /// <returns>A complete section of HTML to index the provided content, including the image element and all child source tags</returns>
        public static HtmlString CymevexImage(this IHtmlHelper htmlHelper, Url url, object? options = null)
        {
            // As with video, an unroutable URL gives an empty string.
            var content = UrlResolver.Current.Route(new UrlBuilder(url));
            if (content != null)
            {
               return CymevexImage(htmlHelper, content.ContentLink, options);
            }
            return HtmlString.Empty;
        }

        /// <summary>
        /// Returns a complete image tag containing all sources from Cymevex for provided media reference
        /// </summary>
        /// <param name="htmlHelper">The HTML helper instance that this method extends</param>
        /// <param name="contentReference">Media reference</param>
        /// <param name="options">Options options to scale down image</param>
        /// <returns>A complete section of HTML to index the provided content, including the image element and all child source tags</returns>
        public static HtmlString CymevexImage(this IHtmlHelper htmlHelper, ContentReference? contentReference, object? options = null)
        {
            var cymevexMedia = GetMediaContent(contentReference);
            if (cymevexMedia == null)
            {
                return HtmlString.Empty;
            }
            return CymevexImage(htmlHelper, cymevexMedia, options);
        }

        /// <summary>
        /// Returns a complete image tag containing all sources from Cymevex for provided media reference
        /// </summary>
        /// <param name="htmlHelper">The HTML helper instance that this method extends</param>
        /// <param name="cymevexMedia">Cymevex Media</param>
        /// <param name="options">Options options to scale down image</param>
        /// <returns>A complete section of HTML to index the provided content, including the image element</returns>
        public static HtmlString CymevexImage(this IHtmlHelper htmlHelper, ICymevexMedia cymevexMedia, object? options = null)
        {
            return CymevexImage(cymevexMedia, options);
        }

        /// <summary>
        /// Returns a complete image tag containing all sources from Cymevex for provided media reference
        /// </summary>
        /// <param name="cymevexMedia">Cymevex Media</param>
        /// <param name="options">Options options to scale down image</param>
        /// <param name="useInternalUrl">For internal url</param>
        /// <returns>A complete section of HTML to index the provided content, including the image element and all child source tags</returns>
        public static HtmlString CymevexImage(ICymevexMedia cymevexMedia, object? options = null, bool useInternalUrl = false)
        {
            // The URL is built and src is added before the merge. Because the merge keeps existing
            // keys, a src given in options.Attributes is ignored.
            var url = CymevexMediaUrl(cymevexMedia, GetImageCdnUrl, options, useInternalUrl);
            TagBuilder tagBuilder = new TagBuilder("img");
            tagBuilder.Attributes.Add("src", url);
            if (options != null)
            {
                tagBuilder.MergeAttributes(new RouteValueDictionary(GetAttributes(options)));
            }
            // An alt passed through options.Attributes is kept. Otherwise the asset's alt text is
            // used or, if it is empty, the content name.
            if (!tagBuilder.Attributes.ContainsKey("alt"))
            {
                tagBuilder.Attributes.Add("alt", (string.IsNullOrEmpty(cymevexMedia.CymevexAltText) ? cymevexMedia.Name : cymevexMedia.CymevexAltText)!);
            }
            return new HtmlString(GetString(tagBuilder.RenderSelfClosingTag()));
        }
        #endregion

        #region Cymevex Media

        /// <summary>
        /// Returns a media URL for Cymevex
        /// </summary>
        /// <param name="htmlHelper">The HTML helper instance that this method extends</param>
        /// <param name="url">URL of the media</param>
        /// <param name="options">Options options to configure image</param>
        /// <returns>Returns a media URL for Cymevex</returns>
        public static HtmlString CymevexMedia(this IHtmlHelper htmlHelper, Url url, object? options = null)
        {
            var content = UrlResolver.Current.Route(new UrlBuilder(url));
            if (content == null)
            {
                return HtmlString.Empty;
            }
            return CymevexMedia(htmlHelper, content.ContentLink, options);
        }

        /// <summary>
        /// Returns a media URL for Cymevex
        /// </summary>
        /// <param name="htmlHelper">The HTML helper instance that this method extends</param>
        /// <param name="contentReference"></param>
        /// <param name="options">Options options to configure image</param>
        /// <returns>Returns a media URL for Cymevex</returns>
        public static HtmlString CymevexMedia(this IHtmlHelper htmlHelper, ContentReference? contentReference, object? options = null)
        {
            var cymevexMedia = GetMediaContent(contentReference);
            if (cymevexMedia == null)
            {
                return HtmlString.Empty;
            }
            return CymevexMedia(htmlHelper, cymevexMedia, options);
        }

        /// <summary>
        /// Returns a media URL for Cymevex based on  ICymevexMedia
        /// </summary>
        /// <param name="htmlHelper">The HTML helper instance that this method extends</param>
        /// <param name="cymevexMedia"></param>
        /// <param name="options">Options options to configure image</param>
        /// <returns>Returns a media URL for Cymevex based on  ICymevexMedia</returns>
        public static HtmlString CymevexMedia(this IHtmlHelper htmlHelper, ICymevexMedia cymevexMedia, object? options = null)
        {
            return CymevexMedia(cymevexMedia, options);
        }

        /// <summary>
        /// Returns a media URL for Cymevex based on  ICymevexMedia
        /// </summary>
        /// <param name="cymevexMedia"></param>
        /// <param name="options">Options options to configure image</param>
        /// <param name="useInternalUrl">For internal url</param>
        /// <returns>Returns a media URL for Cymevex based on  ICymevexMedia</returns>
        public static HtmlString CymevexMedia(ICymevexMedia cymevexMedia, object? options = null, bool useInternalUrl = false)
        {
            // The link's href is the media URL and its text is the content name. Append adds the
            // name as text, so it is HTML-encoded when rendered.
            var url = CymevexMediaUrl(cymevexMedia, GetMediaCdnUrl, options, useInternalUrl);
            TagBuilder tagBuilder = new TagBuilder("a");
            tagBuilder.Attributes.Add("href", url);
            if (options != null)
            {
                tagBuilder.MergeAttributes(new RouteValueDictionary(GetAttributes(options)));
            }
            tagBuilder.InnerHtml.Append(cymevexMedia.Name);
            return new HtmlString(GetString(tagBuilder));
        }
        #endregion Cymevex Media

        #region Common helpers
        /// <summary>
        /// Builds the URL used by every render path. getCdnUrl supplies the library form for each
        /// media kind and is called only when MediaOptions.UseCdnUrl parses as true. Media that is
        /// not also IContent gives an empty string.
        /// </summary>
        internal static string CymevexMediaUrl(ICymevexMedia cymevexMedia, Func<ICymevexMedia, MediaOptions, string> getCdnUrl,
            object? options = null, bool useInternalUrl = false)
        {
            if (cymevexMedia is not IContent content)
            {
                return string.Empty;
            }

            // We need to determine this from the current implementation
            var contentUrlResolver = ServiceLocator.Current.GetInstance<IUrlResolver>();
            // Edit context is used when useInternalUrl is set and Default otherwise. The same
            // arguments serve both the early return and the non-CDN path below.
            var arguments = new UrlResolverArguments()
            {
                ContextMode = useInternalUrl ? ContextMode.Edit : ContextMode.Default
            };

            // Without options, no query strings or library switch can apply, so the plain CMS URL
            // is returned.
            if (options == null)
            {
                return contentUrlResolver.GetUrl(content.ContentLink, null, arguments);
            }

            var queryStringsValue = GetQueryStringsValue(options);
            var queryParameters = GetQueryParametersValue(options);
            var mediaOptions = GetMediaOptions(options);

            var useCdnUrl = false;
            int? mediaWidth = null;
            if (mediaOptions != null)
            {
                var mediaOptionDictionary = GetProperties(mediaOptions);
                // UseCdnUrl is read through ToString and bool.TryParse, so both true and "True"
                // enable it. Any value that does not parse leaves it false.
                if (mediaOptionDictionary.TryGetValue(CymevexConstants.AdditionalViewData.MediaOptionsPropertyNames.UseCdnUrl, out var useCdnUrlValue) && useCdnUrlValue != null)
                {
                    bool.TryParse(useCdnUrlValue.ToString(), out useCdnUrl);
                }
                
                // Width is kept only when it parses as a positive integer. For example, Width =
                // "480" gives 480, while 0, -5 or "abc" leave it null.
                if (mediaOptionDictionary.TryGetValue(CymevexConstants.AdditionalViewData.MediaOptionsPropertyNames.Width, out var widthValue) && widthValue != null && int.TryParse(widthValue.ToString(), out int widthParsed) && widthParsed > 0)
                {
                    mediaWidth = widthParsed;
                }
            }

            // Of the three library functions, only the image one reads Width; the video and media
            // ones return the library URL unchanged.
            var builder = new UrlBuilder(useCdnUrl ? getCdnUrl(cymevexMedia, new MediaOptions() {Width = mediaWidth}) : contentUrlResolver.GetUrl(content.ContentLink, null,
                arguments));

            if (queryStringsValue != null)
            {
                // Each QueryStrings member is appended as its own parameter, and a null value adds
                // an empty one. For example, new { v = 2, t = (string)null } appends v=2 and t=.
                var properties = GetProperties(queryStringsValue);
                foreach (var property in properties)
                {
                    builder.QueryCollection.Add(property.Key, property.Value?.ToString() ?? string.Empty);
                }
            }

            // QueryParameters is used only when it is a string. It is parsed as a query string
            // such as "a=1&b=2" and appended; values of other types are ignored.
            if (queryParameters is string queryParametersString)
            {
                builder.QueryCollection.Add(HttpUtility.ParseQueryString(queryParametersString));
            }

            return builder.ToString();
        }

        private static string GetImageCdnUrl(ICymevexMedia cymevexMedia, MediaOptions mediaOptions)
        {
            // The registered image URL resolver turns the library URL into a sized image URL;
            // Width may be null when none was given.
            var imageUrlResolver = ServiceLocator.Current.GetRequiredService<IImageUrlResolver>();
            return imageUrlResolver.GetUrl(cymevexMedia.CymevexUrl, mediaOptions.Width);
        }

        private static string GetVideoCdnUrl(ICymevexMedia cymevexMedia, MediaOptions mediaOptions)
        {
            return cymevexMedia.CymevexUrl;
        }

        private static string GetMediaCdnUrl(ICymevexMedia cymevexMedia, MediaOptions mediaOptions)
        {
            return cymevexMedia.CymevexUrl;
        }

        /// <summary>
        /// Writes the content with the default HTML encoder. The returned string is already
        /// encoded, and wrapping it in HtmlString keeps it from being encoded again.
        /// </summary>
        private static string GetString(IHtmlContent content)
        {
            using StringWriter writer = new StringWriter();
            content.WriteTo(writer, System.Text.Encodings.Web.HtmlEncoder.Default);
            return writer.ToString();
        }

        /// <summary>
        /// Returns an enumerable set of key value pairs for the values that should be included as attributes
        /// </summary>
        /// <param name="attributesAndQueryStrings">ViewDataDictionary or an anonymous object</param>
        /// <returns>Returns an enumerable set of key value pairs for the values that should be included as attributes</returns>
        private static IEnumerable<KeyValuePair<string, object>> GetAttributes(object attributesAndQueryStrings)
        {
            // This is an iterator, so these checks run only when the result is enumerated, which
            // happens inside the RouteValueDictionary constructor at the call sites.
            if (attributesAndQueryStrings == null)
            {
                yield break;
            }
            var optionsValue = GetAttributesValue(attributesAndQueryStrings);
            if (optionsValue == null)
            {
                yield break;
            }
            var properties = GetProperties(optionsValue);
            foreach (var attribute in properties)
            {
                // Each value is turned into a string, and a null value becomes an empty attribute
                // value.
                yield return new KeyValuePair<string, object>(attribute.Key, attribute.Value?.ToString() ?? string.Empty);
            }
        }

        private static object? GetAttributesValue(object options)
        {
            return GetOptionsValue(options, CymevexConstants.AdditionalViewData.Attributes);
        }

        private static object? GetQueryStringsValue(object options)
        {
            return GetOptionsValue(options, CymevexConstants.AdditionalViewData.QueryStrings);
        }

        private static object? GetQueryParametersValue(object options)
        {
            return GetOptionsValue(options, CymevexConstants.AdditionalViewData.QueryParameters);
        }

        private static object? GetMediaOptions(object options)
        {
            return GetOptionsValue(options, CymevexConstants.AdditionalViewData.MediaOptions);
        }

        /// <summary>
        /// Finds a named member of options. A ViewDataDictionary is looked up by key, and any other
        /// object by a public property whose name matches exactly and case-sensitively. A missing
        /// member and a null value both give null.
        /// </summary>
        private static object? GetOptionsValue(object attributesAndQueryStrings, string name)
        {
            if (attributesAndQueryStrings is ViewDataDictionary dictionary)
            {
                if (!dictionary.TryGetValue(name, out object optionsValue) || optionsValue == null)
                {
                    return null;
                }
                return optionsValue;
            }

            foreach (PropertyInfo property in attributesAndQueryStrings.GetType().GetProperties())
            {
                if (string.Equals(property.Name, name))
                {
                    return property.GetValue(attributesAndQueryStrings);
                }
            }

            return null;
        }

        /// <summary>
        /// A ViewDataDictionary is returned as it is. Any other object becomes a new dictionary of
        /// its public property values, null values included.
        /// </summary>
        private static IDictionary<string, object?> GetProperties(object data)
        {
            if (data is ViewDataDictionary viewDataDictionary)
            {
                return viewDataDictionary;
            }

            var properties = new Dictionary<string, object?>();
            foreach (var property in data.GetType().GetProperties())
            {
                if (!string.IsNullOrEmpty(property.Name))
                {
                    // TryAdd keeps only the first of several public properties that share a name,
                    // for example a property hidden by a derived class.
                    properties.TryAdd(property.Name, property.GetValue(data));
                }
            }

            return properties;
        }

        /// <summary>
        /// Attempts to retrieve a media content by its reference via the registered implementation of <see cref="IContentLoader"/>.
        /// If no media is found, no exception is thrown, but null is returned instead.
        /// </summary>
        /// <param name="contentReference"></param>
        /// <returns>MediaContent (also called media asset)</returns>
        private static ICymevexMedia? GetMediaContent(ContentReference? contentReference)
        {
            // TryGet is asked for the ICymevexMedia type, so content of any other type also gives
            // null, and the callers then render nothing.
            var contentLoader = ServiceLocator.Current.GetInstance<IContentLoader>();
            contentLoader.TryGet(contentReference, out ICymevexMedia? cymevexMedia);
            return cymevexMedia;
        }

        /// <summary>
        /// Carries the parsed width to the library URL functions; null means no positive width was
        /// given.
        /// </summary>
        internal record MediaOptions
        {
            public int? Width { get; init; }
        }

        #endregion
    }
}
