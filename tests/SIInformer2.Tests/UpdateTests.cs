/*
 * Tests the update path end to end against a local HTTP server: downloading an author page,
 * parsing it with the SamLib parser, merging a later version into the stored author, and writing
 * the changes to an RSS feed. Other tests check that HTTPS requests go through the configured
 * proxy with CONNECT, that feed items with any Guid can be hashed, that every address form of an
 * author normalizes to one URL and cache name, and that a page no parser accepts gives an empty
 * result.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using System.Xml.Linq;
using Logic;
using PluginInterface;
using SIInformer2.Utils;
using Xunit;

namespace SIInformer2.Tests
{
    public class UpdateTests
    {
        /// <summary>
        /// The smallest web setting WEB accepts, with the proxy off unless a test sets it.
        /// </summary>
        private class WebSetting : IWebSetting
        {
            public ProxySetting ProxySetting { get; set; } = new ProxySetting();
        }

        [Fact]
        public void PageIsDownloadedParsedMergedAndWrittenToRss()
        {
            using (var server = new LocalServer())
            {
                string url = server.BaseUrl + SamLibPages.AuthorPath.TrimStart('/');
                var web = new WEB(new WebSetting());
                server.Pages[SamLibPages.AuthorPath] = SamLibPages.Page("120", false);
                // Parse returns the name of the parser that accepted the page together with the
                // parsed author.
                var first = PluginManager.GetInstance().Parse(url, web.DownloadData(url).ConvertToString());

                Assert.Equal("SamLib", first.Item1);
                Author author = first.Item2;
                Assert.Equal("Петров Андрей", author.Name);
                Assert.Equal(url, author.URL);
                AuthorText povest = author.Texts[0];
                // The size comes from the 120k label, the genre from the quoted text, and the
                // comment count from the link text. The description has its entity decoded.
                Assert.Equal(new object[] {"Повесть", "povest.shtml", 120, "Фэнтези", 12, "Повести", "О драконах & рыцарях"},
                             new object[] {povest.Name, povest.RelativeURL, povest.Size, povest.Genres, povest.CommentCount, povest.SectionName, povest.Description});
                AuthorText rasskaz = author.Texts[1];
                // A text with no comment link and no description gets 0 and an empty string.
                Assert.Equal(new object[] {"Рассказ", 15, "Рассказы", 0, ""},
                             new object[] {rasskaz.Name, rasskaz.Size, rasskaz.SectionName, rasskaz.CommentCount, rasskaz.Description});

                // The second version raises the first text to 130k and adds a new text.
                server.Pages[SamLibPages.AuthorPath] = SamLibPages.Page("130", true);
                Author second = PluginManager.GetInstance().Parse(url, web.DownloadData(url).ConvertToString()).Item2;
                Assert.True(author.UniteInfo(second, Dispatcher.CurrentDispatcher, false));

                Assert.True(author.IsNew);
                Assert.Equal(new[] {"povest.shtml", "novyj.shtml", "rasskaz.shtml"}, author.Texts.Select(t => t.RelativeURL));
                // The size change is flagged, and the old size of 120 is kept in PrevSize.
                Assert.Equal(IsNewFlags.Size, author.Texts[0].IsNewFlags);
                Assert.Equal(120, author.Texts[0].PrevSize);
                Assert.Equal(IsNewFlags.NewText, author.Texts[1].IsNewFlags);
                Assert.False(author.Texts[2].IsNew);
                Author unchanged = PluginManager.GetInstance().Parse(url, web.DownloadData(url).ConvertToString()).Item2;
                // Merging the same page again reports no change.
                Assert.False(author.UniteInfo(unchanged, Dispatcher.CurrentDispatcher, false));

                var written = new RssChannel();
                written.Add(author);
                // Rebuilds a channel from the feed that was just written, then adds the author
                // again. The result still has two items, one for each changed text, so the
                // author's items are not duplicated.
                var channel = new RssChannel(written.GenerateRss(10));
                channel.Add(author);
                var items = XDocument.Parse(channel.GenerateRss(10)).Descendants("item").ToList();
                Assert.Equal(2, items.Count);
                Assert.Contains(items, i => i.Element("title").Value == "Петров Андрей: Новый" &&
                                            i.Element("link").Value == server.BaseUrl + "p/petrov/novyj.shtml");
            }
        }

        [Fact]
        public void SecurePageGoesThroughTheProxyNamedByHost()
        {
            // Port 0 makes the system pick a free port, which is then read back from
            // LocalEndpoint.
            var proxy = new TcpListener(IPAddress.Loopback, 0);
            proxy.Start();
            try
            {
                var setting = new WebSetting {ProxySetting = {UseProxy = true, Address = "localhost", Port = ((IPEndPoint) proxy.LocalEndpoint).Port}};
                // The download runs on a background thread because nothing ever answers it. The
                // .invalid host is a reserved name, so only the proxy can be reached.
                new Thread(() => new WEB(setting).DownloadData("https://author.invalid/p/petrov/indexdate.shtml")) {IsBackground = true}.Start();

                Task<TcpClient> request = proxy.AcceptTcpClientAsync();
                Assert.True(request.Wait(10000));
                using (TcpClient client = request.Result)
                {
                    // For an HTTPS address, the first line sent to the proxy is a CONNECT to the
                    // host on port 443.
                    Assert.Equal("CONNECT author.invalid:443 HTTP/1.1", new StreamReader(client.GetStream()).ReadLine());
                }
            }
            finally
            {
                proxy.Stop();
            }
        }

        [Fact]
        public void FeedItemsOfAnyGuidCanBeHashed()
        {
            // Covers a null Guid, a URL Guid and a numeric Guid, all of which must hash without
            // failing.
            var items = new HashSet<RssItem> {new RssItem(), new RssItem {Guid = "http://127.0.0.1/p/petrov/povest.shtml"}, new RssItem {Guid = "-42"}};

            Assert.Equal(3, items.Count);
            // The test expects a numeric Guid to hash to its own value.
            Assert.Equal(-42, new RssItem {Guid = "-42"}.GetHashCode());
        }

        [Fact]
        public void AnyAddressOfTheAuthorGivesTheSameAuthorAndCacheNames()
        {
            // Looked up by the lowercase name, although the parser reports itself as SamLib.
            IParserPlugin parser = PluginManager.GetInstance().GetParsePlugin("samlib");
            string page = SamLibPages.Page("1", false);

            // The bare folder and the index.shtml form must both map to the indexdate.shtml URL,
            // to the same unique name built from the path segments, and to the same text URL.
            foreach (string url in new[] {"http://127.0.0.1/p/petrov_a_a", "http://127.0.0.1/p/petrov_a_a/index.shtml"})
            {
                Assert.Equal("http://127.0.0.1/p/petrov_a_a/indexdate.shtml", parser.Parse(url, page).URL);
                Assert.Equal("p_petrov_a_a", parser.GetUniqueNameFromAuthor(url));
                Assert.Equal("http://127.0.0.1/p/petrov_a_a/text.shtml", parser.CombineTextUrl(url, "text.shtml"));
            }
        }

        [Fact]
        public void PageOfAnotherSiteGivesNoParserResult()
        {
            var result = PluginManager.GetInstance().Parse("http://127.0.0.1/other.html", "<html><title>Другой сайт</title><DL><DT><li><A HREF=a.shtml><b>A</b></A></DL></html>");

            // When no parser accepts the page, the name is empty and the author is null.
            Assert.Equal("", result.Item1);
            Assert.Null(result.Item2);
        }
    }
}
