/*
 * Pairs a download rendition, required by the constructor, with a preview rendition that stays
 * null until assigned.
 */
namespace Cymevex.Alto.Plugins.Optimizely.PicturePark;

public record PictureParkOutputContent
{
  public PictureParkOutputContent(PictureParkOutput downloadContent)
  {
    DownloadContent = downloadContent;
  }
  public PictureParkOutput DownloadContent { get; set; }
  public PictureParkOutput PreviewContent { get; set; }
}
