/*
 * Holds public string constants for the kinds XhtmlString, Image, Pdf, Video and Media, and gives
 * each kind except XhtmlString a Url variant. Because they are const, they can be used in
 * attribute arguments.
 */
namespace Cymevex.Alto.Plugins.Optimizely.Property
{
    public class AltoUiHint
    {
        public const string XhtmlString = "CymevexAltoXhtmlString";

        public const string Image = "CymevexAltoImage";

        public const string ImageUrl = "CymevexAltoImageUrl";

        public const string Pdf = "CymevexAltoPdf";

        public const string PdfUrl = "CymevexAltoPdfUrl";

        public const string Video = "CymevexAltoVideo";

        public const string VideoUrl = "CymevexAltoVideoUrl";

        public const string Media = "CymevexAltoMedia";

        public const string MediaUrl = "CymevexAltoMediaUrl";
    }
}
