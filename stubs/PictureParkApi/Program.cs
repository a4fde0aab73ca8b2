/*
 * Stand-in for the digital-asset-management server the add-on reads from; not that server.
 * Serves GET /v1/Contents/{id} from a data folder (one sub-folder per content id: the original
 * file, an optional preview.* file and meta.json with the content type and metadata), with sizes,
 * hashes and dates computed from the files, and serves those files back, also behind /fit-in:WxH.
 * Listens on loopback; URL, key, customer alias and data folder come from appsettings.json.
 */
using System.Security.Cryptography;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.StaticFiles;

namespace PictureParkApi;

public static class DamServer
{
    public static void Main(string[] args) => Create(args).Run();

    public static WebApplication Create(string[] args)
    {
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
        var settings = builder.Configuration.GetSection("PictureParkApi");
        builder.WebHost.UseUrls(settings["Url"]);
        var app = builder.Build();
        var dataFolder = Path.GetFullPath(settings["DataFolder"], builder.Environment.ContentRootPath);
        var contentTypes = new FileExtensionContentTypeProvider();

        app.MapGet("/v1/Contents/{id}", (string id, HttpRequest request) =>
        {
            if (request.Headers.Authorization.ToString() != "Bearer " + settings["ApiKey"] || request.Headers["Picturepark-CustomerAlias"].ToString() != settings["CustomerAlias"])
                return Results.Unauthorized();
            var folder = Path.Combine(dataFolder, Path.GetFileName(id));
            var metaFile = Path.Combine(folder, "meta.json");
            if (!File.Exists(metaFile)) return Results.NotFound();

            var meta = JsonNode.Parse(File.ReadAllText(metaFile))!.AsObject();
            var files = Directory.GetFiles(folder).Where(f => Path.GetFileName(f) != "meta.json").Order().ToList();
            var original = files.First(f => Path.GetFileNameWithoutExtension(f) != "preview");
            var baseUrl = $"{request.Scheme}://{request.Host}/files/{id}/";
            var outputs = files.Select(f => new JsonObject
            {
                ["contentId"] = id,
                ["outputFormatId"] = f == original ? "Original" : "Preview",
                ["viewUrl"] = baseUrl + Uri.EscapeDataString(Path.GetFileName(f)),
                ["downloadUrl"] = baseUrl + Uri.EscapeDataString(Path.GetFileName(f)),
                ["renderingState"] = "Completed",
                ["detail"] = Detail(f)
            });
            var content = new JsonObject
            {
                ["id"] = id,
                ["contentSchemaId"] = "FileMetadata",
                ["contentType"] = meta["contentType"]?.DeepClone() ?? "Unknown",
                ["content"] = new JsonObject
                {
                    ["fileName"] = Path.GetFileName(original),
                    ["fileExtension"] = Path.GetExtension(original),
                    ["fileSizeInBytes"] = new FileInfo(original).Length
                },
                ["metadata"] = meta["metadata"]?.DeepClone(),
                ["outputs"] = new JsonArray(outputs.ToArray<JsonNode>()),
                ["audit"] = new JsonObject
                {
                    ["creationDate"] = files.Min(File.GetCreationTimeUtc),
                    ["modificationDate"] = files.Append(metaFile).Max(File.GetLastWriteTimeUtc)
                }
            };
            return Results.Content(content.ToJsonString(), "application/json");
        });

        // The file itself; a trailing /fit-in:WxH asks for a resized copy, and a plain copy stands in for the resize.
        app.MapGet("/files/{id}/{file}/{**transform}", (string id, string file) =>
        {
            var path = Path.Combine(dataFolder, Path.GetFileName(id), Path.GetFileName(file));
            if (!File.Exists(path) || file == "meta.json") return Results.NotFound();
            return Results.File(path, contentTypes.TryGetContentType(path, out var type) ? type : "application/octet-stream");
        });
        return app;
    }

    private static JsonObject Detail(string path)
    {
        var bytes = File.ReadAllBytes(path);
        var (width, height) = PngSize(bytes);
        return new JsonObject
        {
            ["fileExtension"] = Path.GetExtension(path),
            ["fileSizeInBytes"] = bytes.Length,
            ["sha1Hash"] = Convert.ToHexStringLower(SHA1.HashData(bytes)),
            ["originalFileName"] = Path.GetFileName(path),
            ["width"] = width,
            ["height"] = height
        };
    }

    /// <summary>Width and height from a PNG's IHDR chunk; 0 for other files.</summary>
    private static (int, int) PngSize(byte[] bytes) =>
        bytes.Length >= 24 && bytes[1] == 'P' && bytes[2] == 'N' && bytes[3] == 'G'
            ? (System.Buffers.Binary.BinaryPrimitives.ReadInt32BigEndian(bytes.AsSpan(16)), System.Buffers.Binary.BinaryPrimitives.ReadInt32BigEndian(bytes.AsSpan(20)))
            : (0, 0);
}
