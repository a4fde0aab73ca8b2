/*
 * Level of access to an output: full, preview only or none. Full is the zero default.
 */
namespace Cymevex.Alto.Plugins.Optimizely.PicturePark;

public enum PictureParkOutputAccess
{
    Full,
    Preview,
    None,
}
