/*
 * Contract for fetching one content selection by id from the asset library's content API.
 */
namespace Cymevex.Alto.Plugins.Optimizely.PicturePark.Apis.Contents;

public interface IPictureParkContentClient
{
    Task<PictureParkContentSelection> GetContentAsync(string id, CancellationToken cancellationToken = default);
}
