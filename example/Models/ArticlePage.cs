/*
 * Defines the article page type: each of its four properties names an AltoUiHint, which picks its
 * editor by UI hint, and two of them add CymevexConfiguration settings on top.
 */
using System.ComponentModel.DataAnnotations;
using Cymevex.Alto.Plugins.Optimizely.Property;
using EPiServer.Core;

namespace Example.Models;

public class ArticlePage : PageData
{
    [UIHint(AltoUiHint.Image)]
    [CymevexConfiguration(DisableDefaultMediaSelector = true)]
    public virtual ContentReference? MainImage { get; set; }

    [UIHint(AltoUiHint.Video)]
    public virtual ContentReference? Video { get; set; }

    [UIHint(AltoUiHint.PdfUrl)]
    public virtual EPiServer.Url? Document { get; set; }

    [UIHint(AltoUiHint.XhtmlString)]
    [CymevexConfiguration(ImageWidth = 640)]
    public virtual XhtmlString? MainBody { get; set; }
}
