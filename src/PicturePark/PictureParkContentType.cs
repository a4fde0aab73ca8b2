/*
 * Kinds of file content an asset can have, from bitmaps and documents to audio, video, CAD and 3D
 * models. Unknown is the zero default.
 */
namespace Cymevex.Alto.Plugins.Optimizely.PicturePark;

public enum PictureParkContentType
{
    Unknown,
    Bitmap,
    VectorGraphic,
    RawImage,
    InterchangeDocument,
    WordProcessingDocument,
    TextDocument,
    DesktopPublishingDocument,
    Presentation,
    Spreadsheet,
    Archive,
    Audio,
    Video,
    Font,
    Multimedia,
    Application,
    SourceCode,
    Database,
    Cad,
    Model3d,
    Virtual,
}
