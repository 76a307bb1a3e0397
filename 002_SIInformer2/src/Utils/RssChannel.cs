/*
 * Keeps a list of RSS items built from authors' new texts and writes the newest of them as RSS 2.0
 * XML. The parameterless constructor starts empty, while the other refills the list from XML that
 * GenerateRss wrote. Add appends only items whose guid isn't already in the list, so loading the
 * saved feed before adding keeps repeated checks from duplicating items. GenerateRss sorts the
 * shared list in place before writing.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using Logic;
using PluginInterface;

namespace SIInformer2.Utils
{
    /// <summary>
    /// RSS 2.0 feed of the new texts; a feed it wrote can be read back, so its items stay between
    /// runs.
    /// </summary>
    public class RssChannel
    {
        private readonly ChannelInfo _channelInfo = new ChannelInfo
        {
            Title = "Информатор СИ",
            Description = "Новые и измененные произведения"
        };

        private readonly List<RssItem> _items = new List<RssItem>();

        public RssChannel()
        {
        }

        public RssChannel(string xml)
        {
            var document = new XmlDocument();
            document.LoadXml(xml);
            // Each item needs a pubDate that DateTime.Parse accepts under the invariant culture,
            // such as the "R" form GenerateRss writes; other missing children read as "".
            foreach (XmlNode node in document.SelectNodes("/rss/channel/item"))
            {
                _items.Add(new RssItem
                {
                    Title = Read(node, "title"),
                    Link = Read(node, "link"),
                    Description = Read(node, "description"),
                    Author = Read(node, "author"),
                    Category = Read(node, "category"),
                    Guid = Read(node, "guid"),
                    PubDate = DateTime.Parse(Read(node, "pubDate"), CultureInfo.InvariantCulture)
                });
            }
        }

        private static string Read(XmlNode node, string name)
        {
            XmlNode child = node.SelectSingleNode(name);
            return child == null ? "" : child.InnerText;
        }

        /// <summary>
        /// An item for each new text of the author that the feed doesn't hold yet.
        /// </summary>
        public void Add(Author author)
        {
            // A null plug-in doesn't stop the items; their links then fall back to the author's
            // page.
            IParserPlugin parser = PluginManager.GetInstance().GetParsePlugin(author.Properties.Parser);
            foreach (AuthorText text in author.Texts)
            {
                if (!text.IsNew)
                {
                    continue;
                }
                // The update time is part of the key, so a text changed again later gets a new
                // item, while the same update seen twice is skipped.
                string guid = GetGuid(author.URL + "|" + text.RelativeURL + "|" + text.UpdateDateTime.Ticks);
                if (_items.Exists(i => i.Guid == guid))
                {
                    continue;
                }
                _items.Add(new RssItem
                {
                    Title = "{0}: {1}".Fmt(author.Name, text.Name),
                    Link = parser == null ? author.URL : parser.CombineTextUrl(author.URL, text.RelativeURL),
                    Description = "{0} ({1}k). {2}".Fmt(text.SectionName, text.Size, text.Description).Trim(),
                    Author = author.Name,
                    Category = text.Genres,
                    Guid = guid,
                    PubDate = text.UpdateDateTime
                });
            }
        }

        /// <summary>
        /// A number, as RssItem.GetHashCode reads it, that stays the same between runs.
        /// </summary>
        private static string GetGuid(string key)
        {
            // The first four bytes of the MD5 hash, read as a signed Int32 and written in decimal,
            // so the guid can be negative.
            byte[] hash = MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(key));
            return BitConverter.ToInt32(hash, 0).ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The feed with the newest count items.
        /// </summary>
        public string GenerateRss(int count)
        {
            // Sorting the shared list newest first changes the order that later calls see. Items
            // past count stay in memory but aren't written, so a feed read back holds at most
            // count items.
            _items.Sort((x, y) => y.PubDate.CompareTo(x.PubDate));
            // The declaration is written by hand, with the writer's own omitted, because an
            // XmlWriter over a StringWriter would declare utf-16.
            var sb = new StringBuilder("<?xml version=\"1.0\" encoding=\"windows-1251\"?>");
            using (XmlWriter writer = XmlWriter.Create(new StringWriter(sb), new XmlWriterSettings {OmitXmlDeclaration = true, Indent = true}))
            {
                writer.WriteStartElement("rss");
                writer.WriteAttributeString("version", "2.0");
                writer.WriteStartElement("channel");
                writer.WriteElementString("title", _channelInfo.Title);
                writer.WriteElementString("link", _channelInfo.Link);
                writer.WriteElementString("description", _channelInfo.Description);
                // With 80 items and a count of 50, the first 50 are written; a count of zero or
                // below writes a channel with no items.
                for (int i = 0; i < Math.Min(count, _items.Count); i++)
                {
                    RssItem item = _items[i];
                    writer.WriteStartElement("item");
                    writer.WriteElementString("title", item.Title);
                    writer.WriteElementString("link", item.Link);
                    writer.WriteElementString("description", item.Description);
                    writer.WriteElementString("author", item.Author);
                    writer.WriteElementString("category", item.Category);
                    writer.WriteStartElement("guid");
                    writer.WriteAttributeString("isPermaLink", "false");
                    writer.WriteString(item.Guid);
                    writer.WriteEndElement();
                    // Written as UTC in the RFC 1123 "R" form.
                    writer.WriteElementString("pubDate", item.PubDate.ToUniversalTime().ToString("R", CultureInfo.InvariantCulture));
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
                writer.WriteEndElement();
            }
            return sb.ToString();
        }
    }
}
