/*
 * Checks how text pages are read: converting an HTML page into a WPF FlowDocument in XAML, and
 * taking a text from the local cache instead of downloading it. The conversion test parses the
 * XAML it gets back and inspects the paragraphs and run formatting it contains.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml.Linq;
using HTMLConverter;
using Logic;
using SIInformer2.Readers;
using SIInformer2.Utils;
using Xunit;

namespace SIInformer2.Tests
{
    public class ReadingTests
    {
        /// <summary>
        /// The WPF presentation XML namespace, which the converter's output elements are expected
        /// to use.
        /// </summary>
        private static readonly XNamespace Presentation = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";

        [Fact]
        public void TextPageBecomesFlowDocument()
        {
            // The head holds a style and a script, and the body mixes p and div with b and i, so
            // the test covers what is dropped, what becomes a paragraph and what becomes
            // formatting.
            string xaml = HtmlToXamlConverter.ConvertHtmlToXaml(
                "<html><head><style>p {color: red}</style><script>alert('x')</script></head>" +
                "<body><p>Первый &laquo;абзац&raquo;</p><div>Второй <b>жирный</b> <i>курсив</i></div></body></html>", true);

            XElement document = XDocument.Parse(xaml).Root;
            Assert.Equal(Presentation + "FlowDocument", document.Name);
            var paragraphs = document.Elements(Presentation + "Paragraph").Select(p => p.Value).ToList();
            // Both p and div become paragraphs, and the HTML entities come out as the actual quote
            // characters.
            Assert.Equal(new[] {"Первый «абзац»", "Второй жирный курсив"}, paragraphs);
            Assert.Equal("жирный", document.Descendants().Single(r => (string) r.Attribute("FontWeight") == "Bold").Value);
            // Script content must not reach the output at all.
            Assert.DoesNotContain("alert", xaml);
        }

        /// <summary>
        /// Start downloads through WEB.GetInstance(), which reads Setting: that holds a
        /// PresentationFramework type and can't load under Mono, so only the cache path runs here.
        /// </summary>
        [Fact]
        public void CachedTextIsTakenFromTheCache()
        {
            Author author = Author.GetFromUrl("http://127.0.0.1/c/cache/indexdate.shtml");
            author.Properties.Parser = "SamLib";
            var cached = new AuthorText {RelativeURL = "cached.shtml", UpdateDateTime = DateTime.Now};
            // The text is written in code page 1251 exactly at the path the cache lookup computes,
            // so the read has to decode it from that code page.
            string cachedFile = Paths.GetCachedFileName(author, cached);
            Directory.CreateDirectory(Path.GetDirectoryName(cachedFile));
            File.WriteAllBytes(cachedFile, Encoding.GetEncoding(1251).GetBytes("<p>из кэша</p>"));

            Assert.Equal("<p>из кэша</p>", DownloadTextHelper.Add(author, cached).Text);
            // A text with no cached file gets no text back here.
            Assert.Null(DownloadTextHelper.Add(author, new AuthorText {RelativeURL = "fresh.shtml"}).Text);
            // Removes the cache folder created for this author.
            Directory.Delete(Path.GetDirectoryName(cachedFile), true);
        }
    }
}
