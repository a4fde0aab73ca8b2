/*
 * Index takes the first article page under the root and every content item below the root that
 * implements ICymevexMedia, and passes both to the view in a HomeViewModel.
 */
using Cymevex.Alto.Plugins.Optimizely.Media;
using EPiServer;
using EPiServer.Core;
using Example.Models;
using Microsoft.AspNetCore.Mvc;

namespace Example.Controllers;

public record HomeViewModel(ArticlePage Page, IReadOnlyList<ICymevexMedia> Media);

/// <summary>Shows the article page's media and every imported asset through the add-on's HTML helpers.</summary>
public class HomeController(IContentLoader contentLoader) : Controller
{
    public IActionResult Index()
    {
        // First() throws if the root has no ArticlePage child.
        var page = contentLoader.GetChildren<ArticlePage>(ContentReference.RootPage).First();
        var media = contentLoader.GetItems(contentLoader.GetDescendents(ContentReference.RootPage), LanguageSelector.AutoDetect()).OfType<ICymevexMedia>().ToList();
        return View(new HomeViewModel(page, media));
    }
}
