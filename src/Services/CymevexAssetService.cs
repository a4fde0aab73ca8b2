/*
 * Imports external assets as CMS media content and keeps the stored copies in sync with them.
 * AddOrUpdateAssetAsync resolves a media handler and looks up the asset's external identifier in
 * the identity mapping. With no mapping, or with a mapped content that no longer loads,
 * AddAssetAsync creates new media through SaveAssetAsync and records the mapping. Otherwise
 * UpdateAssetAsync hands a writable clone to CheckAndUpdate, which downloads again on a hash or
 * date change and can move the media to another folder. Both routes store data through
 * SaveMediaAsync, which raises a cancellable event, runs the downloads in parallel and saves the
 * content.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using EPiServer;
using EPiServer.Core;
using EPiServer.Core.Internal;
using EPiServer.DataAbstraction;
using EPiServer.DataAccess;
using EPiServer.Framework.Blobs;
using EPiServer.ImageLibrary;
using EPiServer.Security;
using EPiServer.Shell.Configuration;
using EPiServer.Web;
using EPiServer.Web.Routing;
using Cymevex.Alto.Plugins.Optimizely.Configuration;
using Cymevex.Alto.Plugins.Optimizely.Events;
using Cymevex.Alto.Plugins.Optimizely.Extensions;
using Cymevex.Alto.Plugins.Optimizely.Interfaces;
using Cymevex.Alto.Plugins.Optimizely.Internal.Extensions;
using Cymevex.Alto.Plugins.Optimizely.Media;
using Cymevex.Alto.Plugins.Optimizely.Models;
using Cymevex.Alto.Plugins.Optimizely.Models.Requests;
using Cymevex.Alto.Plugins.Optimizely.Models.Responses;
using Cymevex.Alto.Plugins.Optimizely.PicturePark;
using Cymevex.Alto.Plugins.Optimizely.TinyMce;
using Microsoft.Extensions.Logging;

namespace Cymevex.Alto.Plugins.Optimizely.Services;

public class CymevexAssetService: ICymevexAssetService
{
    private readonly ILogger _logger;
    private readonly IdentityMappingService _identityMappingService;
    private readonly CymevexEvents _cymevexEvents;
    private readonly IContentLoader _contentLoader;
    private readonly IContentRepository _contentRepository;
    private readonly UIOptions _uiOptions;
    private readonly ContentMediaResolver _contentMediaResolver;
    private readonly UrlResolver _urlResolver;
    private readonly CymevexOptions _cymevexOptions;
    private readonly IContentTypeRepository _contentTypeRepository;
    private readonly IFolderResolver _folderResolver;
    private readonly IUrlSegmentCreator _urlSegmentCreator;
    private readonly IHttpClientFactory _httpClientFactory;
    private readonly IBlobFactory _blobFactory;
    private readonly ICymevexMediaHandlerResolver _cymevexMediaHandlerResolver;
    private readonly ICymevexTinyMceTemplateResolver _cymevexTinyMceTemplateResolver;
    private readonly IImageService _imageService;
    private readonly IMimeTypeResolver _mimeTypeResolver;

    public CymevexAssetService(
        ILogger<CymevexAssetService> logger,
        IdentityMappingService identityMappingService,
        CymevexEvents cymevexEvents,
        UIOptions uiOptions,
        ContentMediaResolver contentMediaResolver,
        UrlResolver urlResolver,
        ICymevexOptionsManager cymevexOptionsManager,
        IContentLoader contentLoader,
        IContentRepository contentRepository,
        IContentTypeRepository contentTypeRepository,
        IFolderResolver folderResolver,
        IUrlSegmentCreator urlSegmentCreator,
        IHttpClientFactory httpClientFactory,
        IBlobFactory blobFactory,
        ICymevexMediaHandlerResolver cymevexMediaHandlerResolver,
        ICymevexTinyMceTemplateResolver cymevexTinyMceTemplateResolver,
        IImageService imageService,
        IMimeTypeResolver mimeTypeResolver)
    {
        _logger = logger;
        _identityMappingService = identityMappingService;
        _cymevexEvents = cymevexEvents;
        _uiOptions = uiOptions;
        _contentMediaResolver = contentMediaResolver;
        _urlResolver = urlResolver;
        // The options are fetched once here in the constructor, not on each call, and
        // SaveMediaAsync reads EnableMetadataSynchronization from this field.
        _cymevexOptions = cymevexOptionsManager.GetRequiredOptions();
        _contentLoader = contentLoader;
        _contentRepository = contentRepository;
        _contentTypeRepository = contentTypeRepository;
        _folderResolver = folderResolver;
        _urlSegmentCreator = urlSegmentCreator;
        _httpClientFactory = httpClientFactory;
        _blobFactory = blobFactory;
        _cymevexMediaHandlerResolver = cymevexMediaHandlerResolver;
        _cymevexTinyMceTemplateResolver = cymevexTinyMceTemplateResolver;
        _imageService = imageService;
        _mimeTypeResolver = mimeTypeResolver;
    }
        
    /// <summary>
    /// Returns the content id, the edit-mode URL, whether a new binary was stored and, when
    /// requested, the TinyMCE HTML. forceOverride is passed through to CheckAndUpdate so that the
    /// binary is downloaded again even when the hashes match.
    /// </summary>
    public async Task<CymevexAssetResponse> AddOrUpdateAssetAsync(ICymevexAsset asset, FrontEndProperties frontEndProperties, bool forceOverride = false)
    {
        var mappedHandler = _cymevexMediaHandlerResolver.Resolve(asset);
        // This fails before any content is touched, and the later Resolve calls in AddAssetAsync,
        // UpdateAssetAsync and SaveMediaAsync use the handler without a null check.
        if (mappedHandler == null)
        {
            var error = $"Cymevex - Could not find any media type associated to {asset.FileExtension} - please check the configuration in appsettings and {nameof(ICymevexMediaHandler)} implementation.";
            _logger.LogError(error);
            throw new MissingConfigurationException(error);
        }

        var customIdentity = asset.ConstructExternalIdentifier();
        // The external identifier is the key in IdentityMappingService, and a found mapping
        // supplies the ContentLink that is loaded below.
        var mappedIdentity = _identityMappingService.Get(customIdentity);

        //A mapping whose media is gone, e.g. deleted in the CMS, imports the asset again
        if (mappedIdentity == null || !_contentLoader.TryGet<MediaData>(mappedIdentity.ContentLink, out var loadedMediaData))
        {
            // This creates a new MediaData and writes a fresh mapping for customIdentity.
            return await AddAssetAsync(asset, customIdentity, frontEndProperties);
        }

        // loadedMediaData is the loaded, read-only instance, and the update path only changes
        // writable clones of it.
        return await UpdateAssetAsync(asset, mappedIdentity, loadedMediaData, frontEndProperties, forceOverride);
    }

    private async Task<CymevexAssetResponse> AddAssetAsync(ICymevexAsset asset, Uri customIdentity, FrontEndProperties frontEndProperties)
    {
        var mediaData = await SaveAssetAsync(asset, frontEndProperties);
        // The mapping is made only after SaveAssetAsync has saved the content and given it a
        // ContentLink, so a download or save that throws leaves no mapping behind.
        _identityMappingService.MapContent(customIdentity, mediaData);
                
        var configurationEventArgs = new CymevexContentEventArgs
        {
            Content = mediaData,
            CymevexAsset = asset
        };
        // ContentDownloadedEvent is raised only on first import, not on updates, and its return
        // value is ignored, unlike the downloading event in SaveMediaAsync.
        _cymevexEvents.RaiseCymevexEvent(nameof(EventType.ContentDownloadedEvent), this, configurationEventArgs);

        var cymevexMediaHandler = _cymevexMediaHandlerResolver.Resolve(asset);
        var tinymceTemplate = _cymevexTinyMceTemplateResolver.Resolve(cymevexMediaHandler.MediaType);

        // A new asset always reports Updated true. Html stays null unless frontEndProperties is
        // non-null with IsTinyMce true and a template exists for the handler's media type.
        return new CymevexAssetResponse
        {
            ContentId = mediaData.ContentLink.ID,
            Url = GetContentPreviewUrl(mediaData),
            Updated = true,
            Html = frontEndProperties?.IsTinyMce != true || tinymceTemplate == null
                ? null
                : tinymceTemplate.GetHtml(mediaData.ContentLink, frontEndProperties)
        };
    }

    private async Task<CymevexAssetResponse> UpdateAssetAsync(
        ICymevexAsset asset,
        MappedIdentity mappedIdentity,
        MediaData loadedMediaData,
        FrontEndProperties frontEndProperties,
        bool forceOverride = false)
    {
        var updated = false;
        // If the clone does not implement ICymevexMedia, no check runs and Updated stays false.
        // CheckAndUpdate makes a further clone of what it is given.
        if (loadedMediaData.CreateWritableClone() is ICymevexMedia cymevexMedia)
        {
            updated = await CheckAndUpdate(asset, cymevexMedia, frontEndProperties, forceOverride);
        }

        var mappedHandler = _cymevexMediaHandlerResolver.Resolve(asset);
        var tinymceTemplate = _cymevexTinyMceTemplateResolver.Resolve(mappedHandler.MediaType);
        // Url and Html come from loadedMediaData rather than from the clone that CheckAndUpdate
        // may have saved.
        return new CymevexAssetResponse
        {
            ContentId = mappedIdentity.ContentLink.ID,
            Url = GetContentPreviewUrl(loadedMediaData),
            Updated = updated,
            Html = frontEndProperties?.IsTinyMce != true || tinymceTemplate == null
                ? null
                : tinymceTemplate.GetHtml(loadedMediaData.ContentLink, frontEndProperties)
        };
    }

    /// <summary>
    /// Returns true only when a new binary was downloaded and saved, so a folder move on its own
    /// leaves it false. Input that is not MediaData implementing ICymevexMedia returns false
    /// without any change.
    /// </summary>
    public async Task<bool> CheckAndUpdate(ICymevexAsset asset, ICymevexMedia cymevexMedia, FrontEndProperties frontEndProperties = null, bool forceOverride = false)
    {
        var didUpdate = false;

        // This is the stored media read back as a PictureParkAsset, and only its audit
        // modification date is used, in the date branch below.
        var pictureParkAsset = cymevexMedia.ToAsset<PictureParkAsset>();
        // storedMediaData keeps the original blobs so that RemoveBlobs can delete them after the
        // clone has been saved with new ones.
        var storedMediaData = cymevexMedia as MediaData;

        //Get a writable clone of the media so we can update the information
        var mediaData = storedMediaData?.CreateWritableClone() as MediaData;
        cymevexMedia = mediaData as ICymevexMedia;

        if (mediaData != null && cymevexMedia != null)
        {
            //Is a content hash missing or changed, or is an override forced?
            if (string.IsNullOrEmpty(asset.Hash) || string.IsNullOrEmpty(cymevexMedia.CymevexContentHash) || !string.Equals(asset.Hash, cymevexMedia.CymevexContentHash) || forceOverride)
            {
                //Make sure we have a new binary that we can write to
                var updateMediaBlob = _blobFactory.CreateBlob(mediaData.BinaryDataContainer, asset.FileExtension);

                //Update the metadata
                cymevexMedia.AssignDataFromAsset(asset);

                // AssignDataFromAsset has already updated the metadata on the clone, so this save
                // stores the metadata together with the new binary. For example, asset hash "b"
                // against stored hash "a" lands here.
                await SaveMediaAsync(asset, mediaData, updateMediaBlob);
                //The old blobs go only once the new ones are saved, so a failed download keeps them
                RemoveBlobs(storedMediaData);
                didUpdate = true;
            }
            else if (asset.ModifiedDate > pictureParkAsset?.Audit.ModificationDate)
            {
                // This branch runs only when both hashes are present and equal and no override is
                // forced. A newer ModifiedDate downloads the binary again without reassigning
                // metadata or deleting old blobs. A null pictureParkAsset makes the lifted
                // comparison false, so nothing happens.
                var updateMediaBlob = _blobFactory.CreateBlob(mediaData.BinaryDataContainer, asset.FileExtension);

                await SaveMediaAsync(asset, mediaData, updateMediaBlob);
                didUpdate = true;
            }

            //Compare the requested folder with the current one
            if (!string.IsNullOrEmpty(frontEndProperties?.ContentReferenceId))
            {
                // The requested id is compared as a string with the current parent ID. For
                // example, "42" against parent 42 means the media is already in place and no move
                // occurs.
                if (frontEndProperties?.ContentReferenceId != mediaData.ParentLink.ID.ToString())
                {
                    // The reference is built from the requested id string and is only used outside
                    // the wastebasket branch.
                    var contentReference = new ContentReference(frontEndProperties?.ContentReferenceId);

                    // is the media currently in the wastebasket?
                    if (mediaData.ParentLink.CompareToIgnoreWorkID(ContentReference.WasteBasket))
                    {
                        // Media in the wastebasket goes to the folder that the folder resolver
                        // returns for the requested id, not directly to the requested reference.
                        var assetFolder = _folderResolver.GetAssetFolder(asset, frontEndProperties?.ContentReferenceId); 
                        
                        //Only move if the ContentFolder exists
                        if (_contentLoader.TryGet(assetFolder, out ContentFolder _))
                        {
                            // Moves require AccessLevel.NoAccess, so no permission is demanded of
                            // the current user, and they take effect at once, separately from the
                            // save above.
                            _contentRepository.Move(mediaData.ContentLink, assetFolder, AccessLevel.NoAccess, AccessLevel.NoAccess);
                        }
                    }
                    else if (_contentLoader.TryGet(contentReference, out ContentFolder _))
                    {
                        // If the requested reference does not load as a ContentFolder, the media
                        // stays where it is.
                        _contentRepository.Move(mediaData.ContentLink, contentReference, AccessLevel.NoAccess, AccessLevel.NoAccess);
                    }
                }
            }
        }

        return didUpdate;
    }

    private async Task<MediaData> SaveAssetAsync(ICymevexAsset asset, FrontEndProperties frontEndProperties)
    {
        // Path.GetExtension keeps the dot, so "photo.jpg" gives ".jpg". The blobs, by contrast,
        // are created with asset.FileExtension.
        var extension = Path.GetExtension(asset.FileName);

        var availableTypes = _contentMediaResolver.ListAllMatching(extension);
        Type extensionType = null;
        // Of the content types registered for the extension, the first one that implements
        // ICymevexMedia wins, in the order ListAllMatching returns them.
        foreach (var type in availableTypes)
        {
            var interfaces = type.GetInterfaces();
            if (interfaces.Contains(typeof(ICymevexMedia)))
            {
                extensionType = type;
                break;
            }
        }

        if (extensionType == null)
        {
            var error = $"Cymevex - Could not find any ContentType associated to {extension} - please check {nameof(ICymevexMedia)} implementation.";
            _logger.LogError(error);
            throw new MissingConfigurationException(error);
        }

        var contentType = _contentTypeRepository.Load(extensionType);
        // A model type that is found but does not load as a content type is reported as the same
        // configuration error.
        if (contentType == null)
        {
            var error = $"Cymevex - Could not find any ContentType associated to {extension} - please check {nameof(ICymevexMedia)} implementation.";
            _logger.LogError(error);
            throw new MissingConfigurationException(error);
        }

        var contentFolder = _folderResolver.GetAssetFolder(asset, frontEndProperties?.ContentReferenceId);
        // GetDefault builds an unsaved instance under the resolved folder, and nothing exists in
        // the repository until SaveMediaAsync saves it.
        var mediaData = _contentRepository.GetDefault<MediaData>(contentFolder, contentType.ID);

        mediaData.Name = asset.FileName;
        mediaData.RouteSegment = _urlSegmentCreator.Create(mediaData);
                    
        // This guards against a content type whose model lacks ICymevexMedia, because
        // AssignDataFromAsset below needs that interface.
        if (mediaData is not ICymevexMedia cymevexMedia)
        {
            var error = $"Cymevex configuration error: Asset of file type '{extension}' is mapped to {contentType.ModelType.FullName} which do not implement interface {typeof(ICymevexMedia).FullName}.";
            _logger.LogError(error);
            throw new MissingConfigurationException(error);
        }

        cymevexMedia.AssignDataFromAsset(asset);

        // The blob is created in the media's own binary container and stays empty until
        // SaveMediaAsync writes the download into it.
        var mediaBlob = _blobFactory.CreateBlob(mediaData.BinaryDataContainer, asset.FileExtension);

        await SaveMediaAsync(asset, mediaData, mediaBlob);

        return mediaData;
    }

    /// <summary>
    /// Both first import and updates use this method. Nothing is saved unless every started task
    /// succeeds, and an event handler can cancel before any download begins.
    /// </summary>
    private async Task SaveMediaAsync(ICymevexAsset asset, MediaData mediaData, Blob mediaBlob)
    {
        var configurationEventArgs = new CymevexContentEventArgs
        {
            Content = mediaData,
            CymevexAsset = asset
        };

        var canContinue = _cymevexEvents.RaiseCymevexEvent(nameof(EventType.ContentDownloadingEvent), this, configurationEventArgs);
        // A false return from the event cancels the operation, and an OperationCanceledException
        // carrying the handler's CancelReason reaches the caller. For a new asset nothing is saved
        // or mapped.
        if (!canContinue)
        {
            _logger.LogWarning($"AddAssetAsync: OperationCanceled by ImageDownloadingEvent {configurationEventArgs.CancelReason}");
            throw new OperationCanceledException(configurationEventArgs.CancelReason);
        }

        var mediaHandler = _cymevexMediaHandlerResolver.Resolve(asset);

        // Both tasks start here before anything is awaited, so the binary download and the preview
        // download run at the same time.
        var getMediaDataStreamTask = GetMediaDataStreamAsync(mediaHandler.GetAssetUrl(asset));
        var generateThumbnailTask = GenerateThumbnailAsync(asset, mediaData, mediaBlob);

        Task updatedMetadataTask = null;
        if (_cymevexOptions.EnableMetadataSynchronization)
        {
            // The metadata sync receives the same unsaved mediaData instance that is saved below.
            updatedMetadataTask = mediaHandler.SyncMetadataAsync(mediaData, asset);
        }

        try
        {
            if (updatedMetadataTask == null)
            {
                // If any task faults, awaiting WhenAll throws once all of them have finished, so
                // the blob write and the content save are skipped.
                await Task.WhenAll(getMediaDataStreamTask, generateThumbnailTask);
            }
            else
            {
                await Task.WhenAll(getMediaDataStreamTask, generateThumbnailTask, updatedMetadataTask);
            }

            // Reading Result does not block here because WhenAll has already completed.
            var mediaDataStream = getMediaDataStreamTask.Result;
            mediaBlob.Write(mediaDataStream);
            mediaData.BinaryData = mediaBlob;
            // Thumbnail may be null for image media, for an asset without a PreviewUrl or for an
            // empty preview.
            mediaData.Thumbnail = generateThumbnailTask.Result;
            
            // Whether the content is published or only saved follows the AutoPublishMediaOnUpload
            // UI option.
            _contentRepository.Save(mediaData, GetSaveAction(), AccessLevel.NoAccess);
        }
        finally
        {
            //Also when the thumbnail or metadata task failed after the download succeeded
            if (getMediaDataStreamTask.IsCompletedSuccessfully && getMediaDataStreamTask.Result != null)
            {
                await getMediaDataStreamTask.Result.DisposeAsync();
            }
        }
    }

    private async Task<Stream> GetMediaDataStreamAsync(string url)
    {
        //Download the media binary, means ImageData and others will work
        var httpClient = _httpClientFactory.CreateClient();
        // The client comes from the factory without a name. A non-success status throws in
        // EnsureSuccessStatusCode, which fails the whole SaveMediaAsync.
        var httpResponse = await httpClient.GetAsync(url);

        httpResponse.EnsureSuccessStatusCode();
        return await httpResponse.Content.ReadAsStreamAsync();
    }

    private SaveAction GetSaveAction()
    {
        return _uiOptions.AutoPublishMediaOnUpload
            ? SaveAction.Publish // Auto-publish dowloaded content.
            : SaveAction.Save; // Save the content without publishing
    }

    private string GetContentPreviewUrl(MediaData mediaData)
    {
        // The URL is built in edit context mode with an empty language argument, so the editor UI
        // gets an editable preview link.
        return _urlResolver.GetUrl(mediaData.ContentLink, string.Empty, new VirtualPathArguments { ContextMode = ContextMode.Edit });
    }
        
    private async Task<Blob> GenerateThumbnailAsync(ICymevexAsset cymevexAsset, MediaData mediaData, Blob mediaBlob)
    {
        // Image media and assets without a PreviewUrl get no generated thumbnail, and the caller
        // then stores a null Thumbnail.
        if (string.IsNullOrEmpty(cymevexAsset.PreviewUrl) || mediaData is ImageData)
        {
            return null;
        }

        // The preview stream is disposed when this method returns, after the thumbnail has been
        // rendered from it.
        await using var previewStream = await GetMediaDataStreamAsync(cymevexAsset.PreviewUrl);

        if (previewStream.Length > 0)
        {
            // An empty preview (Length 0) yields null. Otherwise a Widen operation with 150 and 80
            // is rendered and stored under the property name "Thumbnail".
            return await CreateThumbnailBlobAsync(cymevexAsset, mediaBlob, previewStream, 150, 80, "Thumbnail");
        }

        return null;
    }
        
    private async Task<Blob> CreateThumbnailBlobAsync(ICymevexAsset cymevexAsset, Blob mediaBlob, Stream inputStream, int width, int height, string propertyName)
    {
        //Create a blob instance that picks its container from mediaBlob
        var thumbnailBlob = _blobFactory.GetBlob(ThumbnailManager.CreateThumbnailUri(mediaBlob, propertyName));

        //Resize
        var mime = _mimeTypeResolver.GetMimeMapping(cymevexAsset.PreviewFileExtension);

        var widenOperation = new ImageOperation(ImageEditorCommand.Widen, width, height);

        // The output stream is disposed, and so flushed, before the blob is returned and assigned
        // to the media.
        await using (var outputStream = thumbnailBlob.OpenWrite())
        {
            _imageService.RenderImage(inputStream, outputStream, new RenderRequest
            {
                Operations = new[] { widenOperation },
                MimeType = mime,
                ZoomFactor = 1.0f,
                Quality = 50
            });
        }

        return thumbnailBlob;
    }

    private void RemoveBlobs(MediaData mediaData)
    {
        // Failures while deleting are only logged, so an update that already saved its new blobs
        // is still reported as successful. The null ID checks skip media without a thumbnail or
        // binary.
        try
        {
            if (mediaData.Thumbnail?.ID != null)
            {
                _blobFactory.Delete(mediaData.Thumbnail.ID);
            }

            if (mediaData.BinaryData?.ID != null)
            {
                _blobFactory.Delete(mediaData.BinaryData.ID);
            }
        }
        catch (Exception e)
        {
            _logger.LogError(e, e.Message);
        }
    }
}
