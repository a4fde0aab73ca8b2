/*
 * States that the rendering of an asset output can be in; InProgress is the zero default.
 */
namespace Cymevex.Alto.Plugins.Optimizely.PicturePark;

public enum OutputRenderingState
{
    InProgress,
    Completed,
    Failed,
    Skipped,
    NoLicense,
    RerenderRequested,
}
