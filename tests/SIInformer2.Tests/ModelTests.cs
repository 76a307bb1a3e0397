/*
 * Exercises the author model without any network: saving and reloading the author list, merging
 * freshly parsed author data into a stored author, counting tags, and building the tag rows shown
 * to the user. Each test builds its authors through NewAuthor, which sets tags directly on the
 * properties. Only the first test touches the disk, and it deletes the file the saved list lands
 * in once its checks pass.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Threading;
using Logic;
using SIInformer2.Logic;
using SIInformer2.Utils;
using Xunit;

namespace SIInformer2.Tests
{
    public class ModelTests
    {
        /// <summary>
        /// Builds an author from a URL and replaces its tags; passing no tags leaves an empty
        /// array, which the tag tests treat as an untagged author.
        /// </summary>
        private static Author NewAuthor(string url, params string[] tags)
        {
            Author author = Author.GetFromUrl(url);
            author.Properties.Tags = tags;
            return author;
        }

        [Fact]
        public void AuthorListIsSavedAndLoadedBack()
        {
            Author author = NewAuthor("http://127.0.0.1/p/petrov/indexdate.shtml", "Фэнтези");
            author.Name = "Петров";
            author.Texts.Add(new AuthorText {Name = "Повесть", RelativeURL = "povest.shtml", Size = 120, IsNew = true, IsNewFlags = IsNewFlags.Size});
            author.Properties.AddWarning(new AuthorWarning {Type = AuthorWarningType.NotParserType});
            author.ChangeDateTime = new DateTime(2020, 1, 2, 3, 4, 5);
            var list = new AuthorList {author};
            // Adds one tag row before saving, so the check after loading shows that tag rows
            // travel with the list.
            list.TagVisualizationList.ComposeVisualName("Фэнтези", list.ToList());
            list.Save();

            AuthorList loaded = AuthorList.Load();

            // The URL is passed in upper case, so the test expects FindAuthor to ignore letter
            // case.
            Author copy = loaded.FindAuthor("HTTP://127.0.0.1/P/PETROV/INDEXDATE.SHTML");
            Assert.Equal("Петров", copy.Name);
            Assert.Equal(new[] {"Фэнтези"}, copy.Properties.Tags);
            Assert.True(copy.Properties.ExistsWarningType(AuthorWarningType.NotParserType));
            Assert.Equal(IsNewFlags.Size, copy.Texts.Single().IsNewFlags);
            Assert.Equal(author.ChangeDateTime, copy.ChangeDateTime);
            // A freshly loaded author must not be flagged as needing a save, even though its
            // fields were set during loading.
            Assert.False(copy.RequiredSave);
            Assert.Equal("Фэнтези", loaded.TagVisualizationList.Single().Name);
            // Deletes the saved list from the data folder so that later runs start without it.
            File.Delete(Path.Combine(Paths.DataPath, "authors.xml"));
        }

        [Fact]
        public void UniteInfoFollowsTheRules()
        {
            Author author = NewAuthor("http://127.0.0.1/a/indexdate.shtml");
            author.Name = "Имя от пользователя";
            author.Texts.Add(new AuthorText {Name = "Ушедший", RelativeURL = "gone.shtml"});
            author.Texts.Add(new AuthorText {Name = "Текст", RelativeURL = "text.shtml", CommentCount = 1});
            // The updated author has a different name, lacks the text at gone.shtml, and has a
            // higher comment count on the text they share.
            Author updated = NewAuthor(author.URL);
            updated.Name = "Имя со страницы";
            updated.Texts.Add(new AuthorText {Name = "Текст", RelativeURL = "text.shtml", CommentCount = 2});

            // With false as the last argument, a comment count going from 1 to 2 does not count as
            // news. The texts missing from the update are dropped, and the stored name is kept.
            Assert.False(author.UniteInfo(updated, Dispatcher.CurrentDispatcher, false));
            Assert.Equal("text.shtml", author.Texts.Single().RelativeURL);
            Assert.Equal("Имя от пользователя", author.Name);

            updated.Texts[0].CommentCount = 3;
            // With true, the comment count going from 2 to 3 is news: the text is flagged
            // CommentCount and the author becomes new.
            Assert.True(author.UniteInfo(updated, Dispatcher.CurrentDispatcher, true));
            Assert.Equal(IsNewFlags.CommentCount, author.Texts[0].IsNewFlags);
            Assert.True(author.IsNew);

            // Clearing the author's new state also clears it on each of its texts.
            author.IsNew = false;
            Assert.False(author.Texts[0].IsNew);
        }

        [Fact]
        public void TagsAndTheNoTagsGroup()
        {
            Author fantasy = NewAuthor("a", "Фэнтези");
            Author both = NewAuthor("b", "Фэнтези", "Проза");
            Author untagged = NewAuthor("c");
            // The removed author's tag must not appear in the results below.
            Author removed = NewAuthor("d", "Удаленный");
            removed.Remove();
            var list = new AuthorList {fantasy, both, untagged, removed};

            // The expected sizes are each tag's author count divided by the largest count: Фэнтези
            // 2/2 = 1.0, Проза 1/2 = 0.5, and the untagged group 1/2 = 0.5.
            var tags = list.GetTags().ToDictionary(t => t.Tagname, t => t.Tagsize);
            Assert.Equal(3, tags.Count);
            Assert.Equal(1.0, tags["Фэнтези"]);
            Assert.Equal(0.5, tags["Проза"]);
            Assert.Equal(0.5, tags[AuthorProperties.NoTagsName]);
            Assert.True(untagged.Properties.ContainsTag(AuthorProperties.NoTagsName));
            Assert.False(fantasy.Properties.ContainsTag(AuthorProperties.NoTagsName));

            // Reversing the only tag leaves the author untagged, so it falls into the no-tags
            // group. Reversing it again restores the tag.
            fantasy.Properties.ReverseTag("Фэнтези");
            Assert.True(fantasy.Properties.ContainsTag(AuthorProperties.NoTagsName));
            fantasy.Properties.ReverseTag("Фэнтези");
            Assert.True(fantasy.Properties.ContainsTag("Фэнтези"));
        }

        [Fact]
        public void TagRowsAreNamedCountedAndTrimmed()
        {
            Author newAuthor = NewAuthor("a", "Фэнтези");
            newAuthor.IsNew = true;
            var authors = new[] {newAuthor, NewAuthor("b", "Фэнтези"), NewAuthor("c")}.ToList();
            var tags = new TagVisualizationList();
            // The row named Старый stands for a tag that no longer exists; since it is not
            // composed again after the marking below, it must be trimmed away.
            tags.ComposeVisualName("Старый", authors);

            // Marks every row removable, so that only the rows composed again before the trimming
            // survive it.
            tags.MarkAllAsRemovable();
            tags.ComposeVisualName("Фэнтези", authors);
            tags.ComposeVisualName(AuthorProperties.NoTagsName, authors);
            tags.RemoveRedundantAndServiceCalculation();

            // Фэнтези has two authors, one of them new, giving "(2/1)". The untagged group has one
            // author and no new ones, so it shows a single count.
            Assert.Equal(new[] {"Фэнтези (2/1)", "Без тегов (1)"}, tags.Select(t => t.VisualizationName));
            Assert.True(tags[0].IsFirst && tags[0].ExistsIsNewAuthor && tags[1].IsLast);
        }
    }
}
