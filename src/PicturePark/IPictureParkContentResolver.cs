/*
 * Contract for choosing the output content of an asset for a given output.
 */
namespace Cymevex.Alto.Plugins.Optimizely.PicturePark;

public interface IPictureParkContentResolver
{
    PictureParkOutputContent Resolve(PictureParkAsset asset, PictureParkOutput output = null);
}
