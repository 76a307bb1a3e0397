using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media.Animation;

using SIInformer2.Readers;
using SIInformer2.Utils;
using System.Xml.Serialization;
using NLog;
using System.Windows.Threading;
using System.Windows.Resources;
using System.Windows.Interop;
using HTMLConverter;
using Logic;

namespace SIInformer2.Logic
{
    /// <summary>
    /// An update can end as Cancelled, Error or Complete, each reported after Start.
    /// </summary>
    public enum UpdateProgressMessage { Start, Cancelled, Error, Complete }

    /// <summary>
    /// Handlers receive both the updater and the list it works on.
    /// </summary>
    public delegate void UpdateProgressEventHandler(AuthorListUpdater authorListUpdater, UpdateProgressMessage message, AuthorList list);

    /// <summary>
    /// The authors. A BindingList, so ListChanged also fires when a property of an author changes.
    /// </summary>
    public class AuthorList : BindingList<Author>
    {
        private static readonly string AuthorsFileName = Path.Combine(Paths.DataPath, "authors.xml");
        private static readonly string TagsFileName = Path.Combine(Paths.DataPath, "tags.xml");

        public AuthorList()
        {
            TagVisualizationList = new TagVisualizationList();
        }

        public TagVisualizationList TagVisualizationList { get; private set; }

        /// <summary>
        /// A missing or broken file gives an empty list.
        /// </summary>
        public static AuthorList Load()
        {
            AuthorList list;
            try
            {
                list = FromXml(File.ReadAllBytes(AuthorsFileName));
                LogManager.GetCurrentClassLogger().Trace("AuthorList Load From Xml");
            }
            catch (Exception e)
            {
                LogManager.GetCurrentClassLogger().Warn("Default AuthorList", e);
                list = new AuthorList();
            }
            list.TagVisualizationList = TagVisualizationList.LoadFromXml(TagsFileName);
            list.TagVisualizationList.RestoreEventHandler();
            return list;
        }

        /// <summary>
        /// Writes a temporary file first, so a failed write leaves the previous file intact.
        /// </summary>
        public void Save()
        {
            try
            {
                string tempfile = AuthorsFileName + ".tmp";
                File.WriteAllBytes(tempfile, ToXml(this));
                File.Copy(tempfile, AuthorsFileName, true);
                File.Delete(tempfile);
                LogManager.GetCurrentClassLogger().Trace("AuthorList Write To Xml");
            }
            catch (Exception e)
            {
                LogManager.GetCurrentClassLogger().ErrorException("AuthorList Write To Xml is ERROR", e);
            }
            TagVisualizationList.SaveToXML(TagsFileName);
        }

        /// <summary>
        /// Read authors need no save.
        /// </summary>
        public static AuthorList FromXml(byte[] data)
        {
            var list = (AuthorList) new XmlSerializer(typeof (AuthorList)).Deserialize(new MemoryStream(data));
            foreach (Author author in list)
            {
                author.RequiredSave = false;
            }
            return list;
        }

        public static byte[] ToXml(AuthorList list)
        {
            var stream = new MemoryStream();
            var writer = new StreamWriter(stream, Encoding.UTF8);
            new XmlSerializer(typeof (AuthorList)).Serialize(writer, list);
            writer.Flush();
            return stream.ToArray();
        }

        /// <summary>
        /// The address is compared ignoring case; removed authors are found too.
        /// </summary>
        public Author FindAuthor(string url)
        {
            foreach (Author author in this)
            {
                if (String.Compare(author.URL, url, StringComparison.InvariantCultureIgnoreCase) == 0)
                {
                    return author;
                }
            }
            return null;
        }

        /// <summary>
        /// Each tag of the authors not removed, the no-tags group among them, weighted by its share
        /// of the most used tag.
        /// </summary>
        public List<TagInfo> GetTags()
        {
            var counts = new Dictionary<string, int>();
            int max = 0;
            foreach (Author author in this)
            {
                if (author.IsRemove)
                {
                    continue;
                }
                string[] tags = author.Properties.Tags.Length == 0 ? new[] {AuthorProperties.NoTagsName} : author.Properties.Tags;
                foreach (string tag in tags)
                {
                    int count;
                    counts.TryGetValue(tag, out count);
                    counts[tag] = ++count;
                    max = Math.Max(max, count);
                }
            }
            var result = new List<TagInfo>();
            foreach (var count in counts)
            {
                result.Add(new TagInfo {Tagname = count.Key, Tagsize = (double) count.Value/max});
            }
            return result;
        }

        /// <summary>
        /// Fills this list with deep copies of the source's authors and tags.
        /// </summary>
        public void DeepCopy(AuthorList source)
        {
            foreach (Author author in source)
            {
                Add(author.DeepCopy());
            }
            TagVisualizationList = source.TagVisualizationList.DeepCopy();
        }

        /// <summary>
        /// A new list of the same authors.
        /// </summary>
        public AuthorList GetCopyList()
        {
            var list = new AuthorList();
            foreach (Author author in this)
            {
                list.Add(author);
            }
            return list;
        }
    }

    public class TagInfo
    {
        public string Tagname { get; set; }

        /// <summary>
        /// From 0 to 1.
        /// </summary>
        public double Tagsize { get; set; }
    }
}
