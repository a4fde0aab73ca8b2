/*
 * Renders the editor HTML for one media type from the media's content reference and front-end
 * properties.
 */
using EPiServer.Core;
using Cymevex.Alto.Plugins.Optimizely.Models.Requests;

namespace Cymevex.Alto.Plugins.Optimizely.TinyMce;

public interface ICymevexTinyMceTemplate
{
    string MediaType { get; }

    string GetHtml(ContentReference mediaContentReference, FrontEndProperties frontEndProperties);
}
