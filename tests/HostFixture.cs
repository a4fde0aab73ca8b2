/*
 * Starts a loopback DAM server over a temporary copy of the seed data, then boots the example site
 * in a test server with its Cymevex API settings pointed at that DAM. xunit shares one instance
 * across the "host" collection. Tests use it to get clients with role headers, fresh asset copies,
 * and import helpers that post the way the editor's picker does. InitializeAsync must finish
 * before any member is used, because DamUrl and _site are only set there. DisposeAsync stops the
 * site before the DAM and deletes the temporary folder last.
 */
using System.Net.Http.Json;
using System.Text.Json;
using EPiServer;
using EPiServer.Core;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using PictureParkApi;
using Xunit;

namespace Cymevex.Alto.Plugins.Optimizely.Tests;

/// <summary>
/// Test classes marked [Collection("host")] share one HostFixture, and xunit does not run them in
/// parallel with each other.
/// </summary>
[CollectionDefinition("host")]
public class HostCollection : ICollectionFixture<HostFixture> { }

/// <summary>The example site (stand-in host + add-on) over a test server, with the DAM replacement on loopback serving a copy of its seed data.</summary>
public class HostFixture : IAsyncLifetime
{
    private WebApplication _dam;
    private WebApplicationFactory<Program> _site;
    /// <summary>
    /// The GUID in "N" format (32 hex digits) keeps each fixture's folder unique, since tests
    /// rewrite files inside it.
    /// </summary>
    public string DataFolder { get; } = Path.Combine(Path.GetTempPath(), "cymevex-dam-" + Guid.NewGuid().ToString("N"));
    public string DamUrl { get; private set; }
    public IServiceProvider Services => _site.Services;
    public T Get<T>(int id) where T : IContentData => Services.GetRequiredService<IContentLoader>().Get<T>(new ContentReference(id));

    public async Task InitializeAsync()
    {
        CopyAsset(Path.Combine(AppContext.BaseDirectory, "data"), DataFolder);
        // Port 0 lets the OS choose a free port, so the real address can only be read from
        // _dam.Urls once StartAsync has completed.
        _dam = DamServer.Create(["--PictureParkApi:Url=http://127.0.0.1:0", "--PictureParkApi:DataFolder=" + DataFolder, "--PictureParkApi:ApiKey=test-key", "--PictureParkApi:CustomerAlias=test"]);
        await _dam.StartAsync();
        DamUrl = _dam.Urls.First();
        // The in-memory values override the site's configuration, so the add-on calls the loopback
        // DAM with the same key and alias the DAM was started with.
        _site = new WebApplicationFactory<Program>().WithWebHostBuilder(b => b.UseEnvironment("Production").ConfigureAppConfiguration(c => c.AddInMemoryCollection(new Dictionary<string, string>
        {
            ["Cymevex:Api:BaseUrl"] = DamUrl, ["Cymevex:Api:ApiKey"] = "test-key", ["Cymevex:Api:CustomerAlias"] = "test", ["Cymevex:InstanceUrl"] = DamUrl
        })));
        // Creating and disposing a client forces the factory to build and start the site now, so
        // startup errors fail initialization instead of the first test.
        _site.CreateClient().Dispose();
    }

    public async Task DisposeAsync()
    {
        await _site.DisposeAsync();
        await _dam.DisposeAsync();
        Directory.Delete(DataFolder, true);
    }

    public HttpClient Client(string roles = null)
    {
        var client = _site.CreateClient();
        // With roles left null no header is sent, and tests use such clients to check anonymous
        // access.
        if (roles is not null) client.DefaultRequestHeaders.Add("X-Roles", roles);
        return client;
    }

    /// <summary>
    /// Copies every file under from into to, keeping relative paths and overwriting existing files.
    /// For example, data/image-001/mountain.png becomes to/image-001/mountain.png. Empty
    /// directories are not copied.
    /// </summary>
    public static void CopyAsset(string from, string to)
    {
        foreach (var file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
        {
            var target = Path.Combine(to, Path.GetRelativePath(from, file));
            Directory.CreateDirectory(Path.GetDirectoryName(target)!);
            File.Copy(file, target, true);
        }
    }

    /// <summary>A fresh DAM asset copied from a seed one, so each test imports its own.</summary>
    public string NewAsset(string seed)
    {
        // For example, seed "image-001" gives "image-001-" followed by the first 8 hex digits of a
        // new GUID.
        var id = seed + "-" + Guid.NewGuid().ToString("N")[..8];
        CopyAsset(Path.Combine(DataFolder, seed), Path.Combine(DataFolder, id));
        return id;
    }

    /// <summary>Posts an asset of the DAM as the editor's picker does: the asset with its content selection from /v1/Contents/{id}.</summary>
    public async Task<HttpResponseMessage> ImportAsync(string id, object frontEndProperties = null, string name = null)
    {
        // Fetches the content selection straight from the DAM, with the same bearer key and alias
        // it was started with.
        using var dam = new HttpClient();
        dam.DefaultRequestHeaders.Add("Authorization", "Bearer test-key");
        dam.DefaultRequestHeaders.Add("Picturepark-CustomerAlias", "test");
        var selection = await dam.GetFromJsonAsync<JsonElement>($"{DamUrl}/v1/Contents/{id}");
        // Only a null name falls back to id, so an empty string is posted as is. The modification
        // date is fixed, so repeated imports present the same audit data.
        var asset = new { id, name = name ?? id, audit = new { modificationDate = new DateTime(2020, 1, 1) }, contentSelections = new[] { selection } };
        return await Client("WebEditors").PostAsJsonAsync("/Api/PicturePark", new { asset, frontEndProperties });
    }

    public async Task<JsonElement> ImportOkAsync(string id, object frontEndProperties = null)
    {
        var response = await ImportAsync(id, frontEndProperties);
        // Checking the status first makes a failed import report its status code instead of a JSON
        // parse error.
        Assert.Equal(System.Net.HttpStatusCode.OK, response.StatusCode);
        return await response.Content.ReadFromJsonAsync<JsonElement>();
    }

    /// <summary>Imports a fresh copy of a seed asset and loads the media it became.</summary>
    public async Task<T> ImportNewAsync<T>(string seed) where T : IContentData =>
        Get<T>((await ImportOkAsync(NewAsset(seed))).GetProperty("contentId").GetInt32());
}
