/*
 * Turns an author page's HTML into an Author. The title gives the author's name, then section
 * headings and text rows are read in page order, and each row becomes an AuthorText under the
 * latest heading. Every author address is first normalised to the folder's indexdate.shtml, so
 * different forms of one address give the same URL, cache folder name and text links. A page whose
 * title doesn't match yields null.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Logic;
using PluginInterface;

namespace SamLib
{
    /// <summary>
    /// Parser of the author pages of the web library "Самиздат" (index.shtml, indexdate.shtml).
    /// </summary>
    public class SamLib : IParserPlugin
    {
        /// <summary>
        /// IgnoreCase lets tag case vary; Singleline lets .*? run across line breaks inside a row.
        /// </summary>
        private const RegexOptions Options = RegexOptions.IgnoreCase | RegexOptions.Singleline;

        private static readonly Regex TitleRegex = new Regex(@"<title>\s*Журнал\s+""Самиздат""\.(?<name>.*?)</title>", Options);

        /// <summary>
        /// A section heading or a text row, in the order of the page.
        /// </summary>
        private static readonly Regex ItemRegex = new Regex(@"<font\s+size=\+1><b>(?<section>.*?)</b></font>|<DL><DT><li>(?<row>.*?)</DL>", Options);

        private static readonly Regex LinkRegex = new Regex(@"<A\s+HREF=[""']?(?<url>[^""'\s>]+)[""']?\s*><b>(?<name>.*?)</b></A>", Options);

        private static readonly Regex SizeRegex = new Regex(@"<b>(?<size>\d+)k</b>", Options);

        private static readonly Regex GenreRegex = new Regex(@"""(?<genre>[^""]*)""", Options);

        private static readonly Regex CommentRegex = new Regex(@"Комментарии:\s*(?<count>\d+)", Options);

        private static readonly Regex TagRegex = new Regex(@"<[^>]*>", Options);

        private static readonly Regex WhiteSpaceRegex = new Regex(@"[\s\u00A0]+", Options);

        public Author Parse(string url, string page)
        {
            Match title = TitleRegex.Match(page);
            if (!title.Success)
            {
                // Null tells the caller this parser doesn't know the page.
                return null;
            }
            Author author = Author.Get();
            author.Name = ToText(title.Groups["name"].Value);
            author.URL = NormalizeAuthorUrl(url);
            // Records this parser on the author so later checks use it.
            author.Properties.Parser = GetName();

            // Texts before the first heading get an empty section.
            string section = "";
            foreach (Match item in ItemRegex.Matches(page))
            {
                if (item.Groups["section"].Success)
                {
                    section = ToText(item.Groups["section"].Value);
                    continue;
                }
                string row = item.Groups["row"].Value;
                Match link = LinkRegex.Match(row);
                if (!link.Success)
                {
                    // Rows without a bold link are skipped.
                    continue;
                }
                // The part before "<DD>" holds link, size, genres and comment count; the part
                // after it is the description, which is "" when "<DD>" is absent.
                int dd = row.IndexOf("<DD>", StringComparison.OrdinalIgnoreCase);
                string head = dd < 0 ? row : row.Substring(0, dd);
                string rest = ToText(head.Substring(link.Index + link.Length));
                // The size is searched for only after the link, in the head part.
                Match size = SizeRegex.Match(head, link.Index + link.Length);
                Match genre = GenreRegex.Match(rest);
                Match comments = CommentRegex.Match(rest);
                // RelativeURL keeps what follows the last '/': "../x/text.shtml" gives
                // "text.shtml", and a value without '/' stays whole.
                author.Texts.Add(new AuthorText
                {
                    Name = ToText(link.Groups["name"].Value),
                    RelativeURL = link.Groups["url"].Value.Substring(link.Groups["url"].Value.LastIndexOf('/') + 1),
                    Size = size.Success ? int.Parse(size.Groups["size"].Value) : 0,
                    Genres = genre.Success ? genre.Groups["genre"].Value.Trim() : "",
                    CommentCount = comments.Success ? int.Parse(comments.Groups["count"].Value) : 0,
                    SectionName = section,
                    Description = dd < 0 ? "" : ToText(row.Substring(dd + 4))
                });
            }
            return author;
        }

        public string GetName()
        {
            return "SamLib";
        }

        /// <summary>
        /// The author's path on the site, e.g. "p_petrov_a_a" for ".../p/petrov_a_a/indexdate.shtml".
        /// </summary>
        public string GetUniqueNameFromAuthor(string authorUrl)
        {
            string path = NormalizeAuthorUrl(authorUrl);
            path = path.Substring(0, path.LastIndexOf('/'));
            int host = path.IndexOf("://", StringComparison.Ordinal);
            path = path.Substring(host < 0 ? 0 : host + 3);
            path = path.Substring(path.IndexOf('/') + 1);
            var name = new StringBuilder();
            foreach (char c in path.ToLowerInvariant())
            {
                // Lowercases, and turns each character other than a letter, digit or '-' into '_',
                // so "p/petrov_a_a" becomes "p_petrov_a_a".
                name.Append(char.IsLetterOrDigit(c) || c == '-' ? c : '_');
            }
            return name.ToString();
        }

        public string GetUniqueNameFromAuthorText(string relativeUrl)
        {
            // "text.shtml" gives "text".
            return Path.GetFileNameWithoutExtension(relativeUrl);
        }

        public string CombineTextUrl(string authorUrl, string relativeUrl)
        {
            string url = NormalizeAuthorUrl(authorUrl);
            // Keeps the folder with its trailing slash: ".../petrov_a_a/" plus "text.shtml".
            return url.Substring(0, url.LastIndexOf('/') + 1) + relativeUrl;
        }

        /// <summary>
        /// Any address of the author's folder, with or without a page, becomes ".../indexdate.shtml".
        /// </summary>
        private static string NormalizeAuthorUrl(string url)
        {
            url = url.Trim();
            int slash = url.LastIndexOf('/');
            if (url.IndexOf("://", StringComparison.Ordinal) + 2 == slash)
            {
                slash = -1;
            }
            // A last segment with a dot is taken for a page and dropped:
            // ".../petrov_a_a/index.shtml" becomes ".../petrov_a_a".
            if (slash >= 0 && url.IndexOf('.', slash) >= 0)
            {
                url = url.Substring(0, slash);
            }
            return url.TrimEnd('/') + "/indexdate.shtml";
        }

        private static string ToText(string html)
        {
            // Tags become spaces so neighbouring words don't join. Decoding runs after tag removal
            // so decoded '<' is kept, and whitespace, including non-breaking space from &nbsp;,
            // collapses to one space.
            return WhiteSpaceRegex.Replace(WebUtility.HtmlDecode(TagRegex.Replace(html, " ")), " ").Trim();
        }
    }
}
