/*
 * Fetches one content selection by id from the /v1/Contents endpoint; the id goes into the path as
 * given, and sending and reading the response are left to ApiClientBase.GetAsync.
 */
using Cymevex.Alto.Plugins.Optimizely.Apis;
using Cymevex.Alto.Plugins.Optimizely.Configuration;

namespace Cymevex.Alto.Plugins.Optimizely.PicturePark.Apis.Contents;

public class PictureParkContentClient(
    ICymevexOptionsManager cymevexOptionsManager,
    IHttpClientFactory httpClientFactory) 
    : ApiClientBase(cymevexOptionsManager, httpClientFactory), IPictureParkContentClient
{
    public Task<PictureParkContentSelection> GetContentAsync(string id, CancellationToken cancellationToken = default)
    {
        return GetAsync<PictureParkContentSelection>($"/v1/Contents/{id}", cancellationToken);
    }
}
