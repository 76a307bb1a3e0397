using System;

namespace SIInformer2.Utils
{
  /// <summary>
  /// Класс, хранящий элемент RSS-ленты
  /// </summary>
  public class RssItem
  {

    /// <summary>
    /// Every string starts empty so readers of a new item need no null checks; PubDate stays
    /// DateTime.MinValue until set.
    /// </summary>
    public RssItem()
    {
      Title = "";
      Link = "";
      Description = "";
      Author = "";
      Category = "";
      Guid = "";
    }

    public string Description { get; set; }

    public string Link { get; set; }

    public DateTime PubDate { get; set; }

    public string Title { get; set; }

    public string Author { get; set; }

    public string Category { get; set; }

    public string Guid { get; set; }

    /// <summary>
    /// A Guid that holds a decimal number within int range is its own hash.
    /// </summary>
    public override int GetHashCode()
    {
      int hash;
      return int.TryParse(Guid, out hash) ? hash : Guid.GetHashCode();
    }
  }
}
