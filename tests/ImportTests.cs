/*
 * Integration tests drive the add-on over HTTP against the shared host: importing image, PDF and
 * video assets, the updated, contentId, url and html fields of the response, re-imports, metadata
 * parsing, authorization and configuration errors, the webhook, both scheduled jobs, download
 * events and the example view. Each test imports its own copy of a seed asset through NewAsset, so
 * changes to files and mappings stay local to that test. Tests that change shared state, such as
 * the root folder or event handlers, restore it in finally blocks.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using Cymevex.Alto.Plugins.Optimizely.Configuration;
using Cymevex.Alto.Plugins.Optimizely.Events;
using Cymevex.Alto.Plugins.Optimizely.PicturePark.Metadata;
using Cymevex.Alto.Plugins.Optimizely.PicturePark.Models;
using EPiServer;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using Example.Models;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Xunit;

namespace Cymevex.Alto.Plugins.Optimizely.Tests;

/// <summary>The add-on's endpoints: import, update, webhook, scheduled jobs, plugin page, events.</summary>
[Collection("host")]
public class ImportTests(HostFixture host)
{
    /// <summary>
    /// These front-end properties target content 6's MainBody as a TinyMCE field. Tests that pass
    /// them also check the returned html.
    /// </summary>
    private static readonly object Article = new { contentReferenceId = "6", propertyName = "MainBody", isTinyMce = true };

    [Fact]
    public async Task PluginPageIsForEditorsAndApiAnswers()
    {
        // The plugin page needs the WebEditors role: anonymous requests get 401, while the /Api
        // greeting answers without any role.
        var page = await host.Client("WebEditors").GetAsync("/plugin/cymevex/index");
        Assert.Contains("cymevex-alto-plugin", await page.Content.ReadAsStringAsync());
        Assert.Equal(HttpStatusCode.Unauthorized, (await host.Client().GetAsync("/plugin/cymevex/index")).StatusCode);
        Assert.Equal("Hello PicturePark", await host.Client().GetStringAsync("/Api"));
    }

    /// <summary>
    /// The first import creates media whose binary, alt text, description and identity mapping
    /// match the DAM asset. Re-importing the same file reports updated false. After the file
    /// changes, re-importing replaces the binary on the same content.
    /// </summary>
    [Fact]
    public async Task ImportsImageWithBinaryMetadataMappingAndHtml_ThenUpdates()
    {
        var id = host.NewAsset("image-001");
        var first = await host.ImportOkAsync(id, Article);
        Assert.True(first.GetProperty("updated").GetBoolean());
        var media = host.Get<ImageFile>(first.GetProperty("contentId").GetInt32());

        Assert.Equal(File.ReadAllBytes(Path.Combine(host.DataFolder, id, "mountain.png")), File.ReadAllBytes(media.BinaryData.FilePath));
        Assert.Equal("Mountain lake", media.CymevexAltText);
        Assert.Equal("A blue lake below the mountains", media.CymevexDescription);
        Assert.Equal(media.ContentLink, host.Services.GetRequiredService<IdentityMappingService>().Get(MappedIdentity.ConstructExternalIdentifier("Cymevex.ContentPlatform", id)).ContentLink);
        // The media sits in a month folder, which sits in a year folder directly under content 5.
        var year = host.Get<ContentFolder>(host.Get<ContentFolder>(media.ParentLink.ID).ParentLink.ID);
        Assert.Equal((DateTime.Now.Year.ToString(), 5), (year.Name, year.ParentLink.ID));
        var url = first.GetProperty("url").GetString();
        // The month is written without padding, so March gives /3/.
        Assert.Equal($"/globalassets/Cymevex/{DateTime.Now.Year}/{DateTime.Now.Month}/mountain.png", url);
        Assert.Equal($"<img alt=\"Mountain lake\" src=\"{url}\" />", first.GetProperty("html").GetString());

        var again = await host.ImportOkAsync(id, Article);
        Assert.False(again.GetProperty("updated").GetBoolean());
        // Appending a zero byte changes the file, so the next import has to see it as different.
        File.WriteAllBytes(Path.Combine(host.DataFolder, id, "mountain.png"), [.. File.ReadAllBytes(Path.Combine(host.DataFolder, id, "mountain.png")), 0]);
        var changed = await host.ImportOkAsync(id);
        // An update keeps the existing content id instead of creating new media.
        Assert.Equal((true, media.ContentLink.ID), (changed.GetProperty("updated").GetBoolean(), changed.GetProperty("contentId").GetInt32()));
        Assert.Equal(File.ReadAllBytes(Path.Combine(host.DataFolder, id, "mountain.png")), File.ReadAllBytes(host.Get<ImageFile>(media.ContentLink.ID).BinaryData.FilePath));
        // The replaced binary's file is gone once the new one is stored.
        Assert.False(File.Exists(media.BinaryData.FilePath));
    }

    [Fact]
    public void MetadataArraysWithDateLikeLaterStringsStayText_AndLargeFileSizesLoad()
    {
        // "2020-01-01" comes after a plain string, and the test checks that the whole array is
        // still read as text. The path "metadata.keywords.name" collects name from each object in
        // the array.
        var metadata = JsonDocument.Parse("""{"tags":["Lake","2020-01-01"],"keywords":[{"name":"Lake"},{"name":"2020-01-01"}]}""").RootElement;
        Assert.Equal(["Lake", "2020-01-01"], (string[])PictureParkMetadataSynchronizer.GetPropertyValue(metadata, "metadata.tags"));
        Assert.Equal(["Lake", "2020-01-01"], (string[])PictureParkMetadataSynchronizer.GetPropertyValue(metadata, "metadata.keywords.name"));

        // 3000000000 is larger than Int32.MaxValue (2147483647), so both size fields must take
        // 64-bit values.
        var record = JsonSerializer.Deserialize<ApiModel>("""{"content":{"fileSizeInBytes":3000000000},"outputs":[{"detail":{"fileSizeInBytes":3000000000}}]}""");
        Assert.Equal("3000000000 3000000000", $"{record.content.fileSizeInBytes} {record.outputs[0].detail.fileSizeInBytes}");
    }

    [Fact]
    public async Task ImportsAgainWhenMappedMediaIsGone()
    {
        var id = host.NewAsset("pdf-001");
        // The mapping points at content 99999, which does not exist, so the import must create new
        // PDF media and report updated true.
        host.Services.GetRequiredService<IdentityMappingService>().MapContent(MappedIdentity.ConstructExternalIdentifier("Cymevex.ContentPlatform", id), new PdfFile { ContentLink = new ContentReference(99999) });
        var imported = await host.ImportOkAsync(id);
        Assert.True(imported.GetProperty("updated").GetBoolean());
        Assert.Equal("guide.pdf", host.Get<PdfFile>(imported.GetProperty("contentId").GetInt32()).Name);
    }

    [Fact]
    public async Task VideoGetsThumbnailFromPreview_AndTemplatesGiveVideoAndPdfHtml()
    {
        var video = await host.ImportOkAsync(host.NewAsset("video-001"), Article);
        var media = host.Get<VideoFile>(video.GetProperty("contentId").GetInt32());
        // The copy made by NewAsset matches the original seed, so the thumbnail is compared
        // against the seed's preview.png.
        Assert.Equal(File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "data", "video-001", "preview.png")), File.ReadAllBytes(media.Thumbnail.FilePath));
        // A video renders as a video element with the preview image and the media URL as its
        // source. A PDF renders as a link named after the file.
        Assert.Equal($"<video controls=\"\"><img alt=\"intro.mp4\" src=\"{media.CymevexPreviewUrl}\" /><source src=\"{media.CymevexUrl}\" /></video>", video.GetProperty("html").GetString());

        var pdf = await host.ImportOkAsync(host.NewAsset("pdf-001"), Article);
        var url = pdf.GetProperty("url").GetString();
        Assert.Equal($"<a href=\"{url}\">guide.pdf</a>", pdf.GetProperty("html").GetString());
    }

    [Fact]
    public async Task RefusesAnonymousMissingVariantAndInvalidConfiguration()
    {
        // An anonymous post is refused before the body is read, so an empty object is enough.
        Assert.Equal(HttpStatusCode.Unauthorized, (await host.Client().PostAsJsonAsync("/Api/PicturePark", new { })).StatusCode);
        // An empty name passes ImportAsync's null fallback and is rejected as a bad request.
        Assert.Equal(HttpStatusCode.BadRequest, (await host.ImportAsync("image-001", name: "")).StatusCode);

        var repository = host.Services.GetRequiredService<IContentRepository>();
        var root = repository.Get<ContentFolder>(new ContentReference(5));
        // Content 5 is replaced with an ArticlePage under the same link, so the import root is no
        // longer a folder and the import must fail with a message naming root folder 5. The
        // finally block saves the original folder back for the other tests.
        repository.Save(new ArticlePage { ContentLink = root.ContentLink, ParentLink = root.ParentLink, Name = root.Name });
        try
        {
            var response = await host.ImportAsync(host.NewAsset("image-001"));
            Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
            Assert.Contains("Root folder 5", await response.Content.ReadAsStringAsync());
        }
        finally { repository.Save(root); }
    }

    [Fact]
    public async Task WebhookRefreshesImportedAsset_AndUnknownIsNotFound()
    {
        var id = host.NewAsset("image-001");
        var imported = await host.ImportOkAsync(id);
        var before = host.Get<ImageFile>(imported.GetProperty("contentId").GetInt32()).BinaryData.ID;

        // The webhook is called anonymously. It refreshes the asset even though its file is
        // unchanged, so the binary id changes, and an unmapped content id gives 404.
        var response = await host.Client().PostAsync($"/api/cymevex-alto/webhooks?contentid={id}", null);
        Assert.Equal("Updated 1 assets", await response.Content.ReadAsStringAsync());
        Assert.NotEqual(before, host.Get<ImageFile>(imported.GetProperty("contentId").GetInt32()).BinaryData.ID);
        Assert.Equal(HttpStatusCode.NotFound, (await host.Client().PostAsync("/api/cymevex-alto/webhooks?contentid=unknown", null)).StatusCode);
    }

    [Fact]
    public async Task SynchronizeJobUpdatesChangedAsset_ForceJobUpdatesAll()
    {
        var id = host.NewAsset("image-001");
        var contentId = (await host.ImportOkAsync(id)).GetProperty("contentId").GetInt32();
        var admin = host.Client("WebAdmins");

        // The job is started by name through the admin endpoint with the WebAdmins role. Its
        // output lists each updated content as "(id)", so an untouched asset must not appear in
        // it.
        var unchanged = await admin.PostAsync("/admin/scheduledjobs?name=Cymevex - Synchronize assets", null);
        Assert.DoesNotContain($"({contentId})", await unchanged.Content.ReadAsStringAsync());

        var file = Path.Combine(host.DataFolder, id, "mountain.png");
        // Both the bytes and the write time change, and the write time is moved five minutes ahead
        // of now, past the earlier import.
        File.WriteAllBytes(file, [.. File.ReadAllBytes(file), 1]);
        File.SetLastWriteTimeUtc(file, DateTime.UtcNow.AddMinutes(5));
        var synced = await (await admin.PostAsync("/admin/scheduledjobs?name=Cymevex - Synchronize assets", null)).Content.ReadAsStringAsync();
        Assert.StartsWith("Job Complete.", synced);
        Assert.Contains($"({contentId})", synced);
        Assert.Equal(File.ReadAllBytes(file), File.ReadAllBytes(host.Get<ImageFile>(contentId).BinaryData.FilePath));

        var before = host.Get<ImageFile>(contentId).BinaryData.ID;
        // The force job replaces the binary even though nothing changed since the last
        // synchronization.
        var forced = await (await admin.PostAsync("/admin/scheduledjobs?name=Cymevex - Synchronize assets - Force", null)).Content.ReadAsStringAsync();
        Assert.Contains($"({contentId})", forced);
        Assert.NotEqual(before, host.Get<ImageFile>(contentId).BinaryData.ID);
    }

    [Fact]
    public async Task DownloadingEventCancelsImport_DownloadedFiresAfter()
    {
        var events = host.Services.GetRequiredService<CymevexEvents>();
        var id = host.NewAsset("pdf-001");
        // The handler cancels with a reason. The import then returns 500 and records no identity
        // mapping.
        EventHandler<CymevexContentEventArgs> cancel = (_, e) => { e.CancelAction = true; e.CancelReason = "blocked"; };
        events.OnContentDownloading += cancel;
        try
        {
            var response = await host.ImportAsync(id);
            Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
            Assert.Null(host.Services.GetRequiredService<IdentityMappingService>().Get(MappedIdentity.ConstructExternalIdentifier("Cymevex.ContentPlatform", id)));
        }
        finally { events.OnContentDownloading -= cancel; }

        IContent downloaded = null;
        // The downloaded event receives the new content with its binary already set.
        EventHandler<CymevexContentEventArgs> seen = (_, e) => downloaded = e.Content;
        events.OnContentDownloaded += seen;
        try
        {
            var imported = await host.ImportOkAsync(id);
            Assert.Equal(imported.GetProperty("contentId").GetInt32(), downloaded.ContentLink.ID);
            Assert.NotNull(((MediaData)downloaded).BinaryData);
        }
        finally { events.OnContentDownloaded -= seen; }

        // A changed file whose download is cancelled keeps the stored binary.
        File.AppendAllText(Path.Combine(host.DataFolder, id, "guide.pdf"), " ");
        // The same cancelling handler is attached again, and the content captured by the earlier
        // successful import is used to check that its binary file survives.
        events.OnContentDownloading += cancel;
        try { Assert.Equal(HttpStatusCode.InternalServerError, (await host.ImportAsync(id)).StatusCode); }
        finally { events.OnContentDownloading -= cancel; }
        Assert.True(File.Exists(((MediaData)downloaded).BinaryData.FilePath));
    }

    [Fact]
    public async Task ExampleViewRendersHelpersHtml()
    {
        // The imported video gives the home page a video element to render next to the article
        // heading.
        await host.ImportOkAsync(host.NewAsset("video-001"));
        var html = await host.Client().GetStringAsync("/");
        Assert.Contains("<video controls=\"\">", html);
        Assert.Contains("<h1>Article</h1>", html);
    }
}
