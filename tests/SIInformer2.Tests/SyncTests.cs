/*
 * Tests syncing the author list through the file-system sync plugin, in a temporary folder that
 * each test instance creates and deletes. The Sync helper starts an AuthorListSync and blocks
 * until the first progress event other than Start arrives. That event is taken as the result, and
 * its Type, UpdatedList and NextAttemptDateTime are then checked. The last test drives the plugin
 * directly to check its write-then-finalize order.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Logic;
using PluginInterface;
using SIInformer2.Logic;
using SIInformer2.Utils;
using Xunit;

namespace SIInformer2.Tests
{
    public class SyncTests : IDisposable
    {
        private const string PluginName = "FileSystem.Sync";
        /// <summary>
        /// A random name under the temp directory, so each test gets a folder of its own.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public SyncTests()
        {
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        private static SyncProgressEventHandlerArgs Sync(AuthorList list, string folder)
        {
            SyncProgressEventHandlerArgs result = null;
            // Set from the progress handler, so the test thread can wait for the sync to report.
            var done = new ManualResetEvent(false);
            var sync = new AuthorListSync();
            sync.SyncProgress += (s, args) =>
            {
                if (args.Type != SyncProgressType.Start)
                {
                    result = args;
                    done.Set();
                }
            };
            sync.Start(list, PluginName, folder);
            // Fails the test if no result arrives within 30 seconds, instead of hanging.
            Assert.True(done.WaitOne(30000));
            return result;
        }

        [Fact]
        public void ChangesOfOneComputerComeBackToTheOther()
        {
            Author author = Author.GetFromUrl("http://127.0.0.1/a/indexdate.shtml");
            author.Texts.Add(new AuthorText {Name = "Текст", RelativeURL = "text.shtml", IsNew = true});
            author.IsNew = true;
            var first = new AuthorList {author};
            // The first sync of an empty folder has nothing to bring back.
            Assert.Empty(Sync(first, _folder).UpdatedList);

            var second = new AuthorList();
            second.DeepCopy(first);
            // Lets the clock move on before the second list changes, so its change times differ
            // from those of the first list.
            Thread.Sleep(20);
            second[0].IsNew = false;
            second.Add(Author.GetFromUrl("http://127.0.0.1/b/indexdate.shtml"));
            Assert.Empty(Sync(second, _folder).UpdatedList);

            // Syncing the first list again must bring back the second computer's changes: the
            // added author and the cleared new state of the text. The lock file must be gone
            // afterwards.
            SyncProgressEventHandlerArgs result = Sync(first, _folder);
            Assert.Equal(SyncProgressType.Complete, result.Type);
            Assert.Equal(new[] {"http://127.0.0.1/a/indexdate.shtml", "http://127.0.0.1/b/indexdate.shtml"}, result.UpdatedList.Select(a => a.URL));
            Assert.False(result.UpdatedList[0].Texts[0].IsNew);
            Assert.False(File.Exists(Path.Combine(_folder, "authorlist.lock")));
        }

        [Fact]
        public void FreshLockOfAnotherComputerPostponesTheSync()
        {
            // The lock holds a machine name and the current UTC ticks, so it counts as fresh and
            // as held by another computer.
            File.WriteAllText(Path.Combine(_folder, "authorlist.lock"), "OTHER-PC\n" + DateTime.UtcNow.Ticks);

            SyncProgressEventHandlerArgs result = Sync(new AuthorList {Author.GetFromUrl("a")}, _folder);

            Assert.Equal(SyncProgressType.Complete, result.Type);
            Assert.True(result.NextAttemptDateTime > DateTime.Now);
            // The sync only reschedules itself, so no list file is written.
            Assert.False(File.Exists(Path.Combine(_folder, "authorlist.xml")));
        }

        [Fact]
        public void MissingFolderGivesError()
        {
            Assert.Equal(SyncProgressType.Error, Sync(new AuthorList(), Path.Combine(_folder, "missing")).Type);
        }

        [Fact]
        public void FileSystemPluginFinalRemovesTheTempFileOfWrite()
        {
            ISyncPlugin plugin = PluginManager.GetInstance().GetSyncPlugins().Single(p => p.GetName() == PluginName);
            plugin.Init(_folder);

            // A write leaves a second, temporary file beside the target until Final is called,
            // which removes it.
            plugin.Write("file.txt", Encoding.UTF8.GetBytes("данные"));
            Assert.Equal(2, Directory.GetFiles(_folder).Length);
            plugin.Final();
            Assert.Equal(new[] {Path.Combine(_folder, "file.txt")}, Directory.GetFiles(_folder));
        }
    }
}
