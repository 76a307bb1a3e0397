/*
 * Holds RSS channel metadata and its image. Every string starts empty and ChannelImage is created
 * up front, so a new instance has no null members until a setter assigns one.
 */
namespace SIInformer2.Utils
{
  public class ChannelInfo
  {
    public ChannelInfo()
    {
      Title = "";
      Description = "";
      Link = "";
      Copyright = "";
      ChannelImage = new ChannelImage();
    }
    public string Copyright { get; set; }
    /// <summary>
    /// Главный тэг RSS. Описание канала (сайта)
    /// </summary>
    public string Description { get; set; }
    public string Link { get; set; }
    public string Title { get; set; }
    public ChannelImage ChannelImage { get; set; }
  }

  public class ChannelImage
  {
    public ChannelImage()
    {
      ImageTitle = "";
      ImageLink = "";
      ImageURL = "";
    }
    public string ImageLink { get; set; }
    public string ImageTitle { get; set; }
    public string ImageURL { get; set; }
  }
}
