/*
 * Media category names, each equal to its own field name, of the kind that handler and template
 * MediaType values and ResolveByMediaType take.
 */
namespace Cymevex.Alto.Plugins.Optimizely.Media;

public static class CymevexMediaType
{
    public const string Image = nameof(Image);
    public const string Video = nameof(Video);
    public const string Pdf = nameof(Pdf);
    public const string Media = nameof(Media);
}
