/*
 * Exposes two endpoints that bring PicturePark assets into Optimizely media. The anonymous webhook
 * looks up the Optimizely media mapped to an external content id, rebuilds a PicturePark asset
 * from that stored media, resolves an output, converts it to a Cymevex asset and hands it to the
 * asset service's CheckAndUpdate. The role-restricted PicturePark endpoint first checks
 * configuration, resolves the output the client asked for, converts it the same way and returns
 * the result of AddOrUpdateAssetAsync. Both endpoints turn any exception into a 500 response whose
 * body is the exception message.
 */
using System.IO;
using System.Threading.Tasks;
using EPiServer.DataAbstraction;
using EPiServer.Shell.Configuration;
using Cymevex.Alto.Plugins.Optimizely.Extensions;
using Cymevex.Alto.Plugins.Optimizely.Models.Responses;
using Cymevex.Alto.Plugins.Optimizely.PicturePark;
using Cymevex.Alto.Plugins.Optimizely.PicturePark.Extensions;
using Cymevex.Alto.Plugins.Optimizely.PicturePark.Models;
using Cymevex.Alto.Plugins.Optimizely.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Cymevex.Alto.Plugins.Optimizely.Configuration;
using EPiServer;
using EPiServer.Core;
using Cymevex.Alto.Plugins.Optimizely.Media;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System;
using System.Linq;
using System.Text.Json;

namespace Cymevex.Alto.Plugins.Optimizely.Controllers
{
    public class ApiController : Controller
    {
        private readonly ILogger _logger;
        private readonly IdentityMappingService _identityMappingService;
        private readonly IContentLoader _contentLoader;
        private readonly JsonSerializerOptions _jsonSerializerOptions;
        private readonly IPictureParkContentResolver _pictureParkContentResolver;
        private readonly ICymevexAssetService _cymevexAssetService;
        private readonly ICymevexOptionsManager _cymevexOptionsManager;
        private readonly ICymevexOptionsValidator _cymevexOptionsValidator;

        public ApiController(ILogger<ApiController> logger, IdentityMappingService identityMappingService, IContentLoader contentLoader, IOptions<JsonSerializerOptions> jsonSerializerOptions, IPictureParkContentResolver pictureParkContentResolver, ICymevexAssetService cymevexAssetService, ICymevexOptionsManager cymevexOptionsManager, ICymevexOptionsValidator cymevexOptionsValidator)
        {
            _logger = logger;
            _identityMappingService = identityMappingService;
            _contentLoader = contentLoader;
            // The options value is read once here, and the same serializer settings drive asset
            // conversion in both endpoints.
            _jsonSerializerOptions = jsonSerializerOptions.Value;
            _pictureParkContentResolver = pictureParkContentResolver;
            _cymevexAssetService = cymevexAssetService;
            _cymevexOptionsManager = cymevexOptionsManager;
            _cymevexOptionsValidator = cymevexOptionsValidator;
        }

        [AllowAnonymous]
        public ActionResult Index()
        {
            return Content("Hello PicturePark");
        }

        /// <summary>
        /// The contentid argument is bound from route or query values, because the body is read
        /// separately as raw text.
        /// </summary>
        [AllowAnonymous]
        [HttpPost("api/cymevex-alto/webhooks")]
        public async Task<ContentResult> Webhooks(string contentid)
        {
            _logger.LogInformation("Webhooks: init");
            try
            {
                // The whole body is read into memory before any lookup happens.
                using var reader = new StreamReader(Request.Body);
                string body = await reader.ReadToEndAsync();
                _logger.LogInformation($"Webhook received, body length: {body.Length}");

                // Check for webhook headers
                string? signature = HttpContext.Request.Headers["X-Cymevex-Webhook-Signature"].FirstOrDefault();

                // Process based on event type
                string eventType = "asset.updated";

                int counter = 0;
                if (string.Equals(eventType, "asset.updated", StringComparison.OrdinalIgnoreCase))
                {                    
                    // The lookup only succeeds for media whose mapping was stored under this same
                    // provider name and content id pair.
                    var mappingKey = MappedIdentity.ConstructExternalIdentifier("Cymevex.ContentPlatform", contentid);
                    var mapping = _identityMappingService.Get(mappingKey);
                    // The checks short-circuit in order. A missing mapping, content that cannot be
                    // loaded as MediaData, or media that is not ICymevexMedia all fall through to
                    // the 404 branch.
                    if (mapping != null && _contentLoader.TryGet<MediaData>(mapping.ContentLink, out var mediaData) && mediaData is ICymevexMedia cymevexMedia)
                    {
                        var asset = cymevexMedia.ToAsset<PictureParkAsset>();
                        // Passing null as the requested output leaves variant choice to the
                        // resolver, whereas the PicturePark endpoint forwards the client's choice.
                        var output = _pictureParkContentResolver.Resolve(asset, null);

                        var cymevexAsset = asset.ToCymevexAsset(output, _jsonSerializerOptions);

                        await _cymevexAssetService.CheckAndUpdate(cymevexAsset, cymevexMedia, null, true);
                        counter++;
                        _logger.LogInformation($"Successfully updated {contentid} from Cymevex to content reference {mediaData.ContentLink?.ID}");
                    }
                    else
                    {
                        _logger.LogInformation($"Cymevex Asset {contentid} not found in Optimizely, skipping update");
                        // The status is set on the response directly because a ContentResult
                        // without its own StatusCode leaves the response status as it is, so the
                        // 404 survives.
                        Response.StatusCode = 404;
                        return Content($"Cymevex Asset {contentid} not found in Optimizely, skipping update", "text/plain");
                    }
                }

                return Content($"Updated {counter} assets", "text/plain");
            }
            catch (Exception ex)
            {
                // This uses the same mechanism as the 404 branch. The caller receives the
                // exception message as plain text.
                Response.StatusCode = 500;
                _logger.LogError(ex, "Webhook processing failed");
                return Content(ex.Message, "text/plain");
            }
        }

        /// <summary>
        /// A user in any one of the listed roles is allowed.
        /// </summary>
        [Authorize(Roles = ($"CymevexUsers,WebEditors,WebAdmins,CmsAdmins,CmsEditors"))]
        [HttpPost]
        public async Task<ActionResult<CymevexAssetResponse>> PicturePark([FromBody] SavePictureParkAssetRequest savePictureParkAssetRequest)
        {
            try
            {
                _logger.LogInformation($"SaveAssetAsync: init");
                // If the validator reports incomplete settings, this throws
                // MissingConfigurationException, which the catch below turns into a 500.
                CheckConfiguration();
                var pictureParkAsset = savePictureParkAssetRequest.Asset;
                PictureParkOutput? pictureParkOutput = savePictureParkAssetRequest.Output;
                // The resolver combines the asset with the optional client-selected output. A null
                // result means no variant matched the file extension or the configured selection
                // name.
                var output = _pictureParkContentResolver.Resolve(pictureParkAsset, pictureParkOutput);
                if (output is null)
                {
                    return BadRequest("No suitable content variant has been found. Please check if file extension exists in Optimizely and check the DownloadContentSelectionName in appsettings.");
                }

                var cymevexAsset = pictureParkAsset.ToCymevexAsset(output, _jsonSerializerOptions);
                // The front-end property values travel unchanged to the asset service together
                // with the converted asset.
                var assetResponse = await _cymevexAssetService.AddOrUpdateAssetAsync(cymevexAsset, savePictureParkAssetRequest.FrontEndProperties, false);
                // Logging serializes with default JsonSerializer settings, not the injected
                // options.
                _logger.LogInformation("SaveAssetAsync: return: " + JsonSerializer.Serialize(assetResponse));
                return Ok(assetResponse);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, ex.Message);
                // Every failure, including configuration errors, reaches the client as a 500 with
                // the raw message.
                return StatusCode(500, ex.Message);
            }
        }

        private void CheckConfiguration()
        {
            if (!_cymevexOptionsValidator.IsValid())
            {
                throw new MissingConfigurationException("Seems like you didn't complete the Cymevex configuration. Please check ICymevexSettings implementation or Appsettings.");
            }
        }
    }
}
