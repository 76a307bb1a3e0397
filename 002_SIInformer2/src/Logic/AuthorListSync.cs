using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using Logic;
using PluginInterface;
using SIInformer2.Utils;
using SIInformer2.Readers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using NLog;

namespace SIInformer2.Logic
{
    /// <summary>
    /// A sync reports Start first, then ends with either Error or Complete.
    /// </summary>
    public enum SyncProgressType { Start, Error, Complete }
   
    /// <summary>
    /// Handlers receive the sync instance itself, so one handler can serve several syncs.
    /// </summary>
    public delegate void SyncProgressEventHandler(AuthorListSync sender, SyncProgressEventHandlerArgs args);

    public class SyncProgressEventHandlerArgs : EventArgs
    {
        public SyncProgressType Type { get; set; }

        /// <summary>
        /// With Complete: the authors changed or added on other computers.
        /// </summary>
        public List<Author> UpdatedList { get; set; }

        /// <summary>
        /// With Complete: set when another computer was syncing, and when to try again.
        /// </summary>
        public DateTime? NextAttemptDateTime { get; set; }
    }

    /// <summary>
    /// Keeps the author list in step with other computers through one file in a sync plug-in's
    /// storage: for each author the copy changed last wins.
    /// </summary>
    public class AuthorListSync
    {
        private const string ListFileName = "authorlist.xml";

        /// <summary>
        /// Written while a computer syncs: its name on the first line, the UTC time in ticks on the
        /// second.
        /// </summary>
        private const string LockFileName = "authorlist.lock";

        /// <summary>
        /// How long another computer's lock holds.
        /// </summary>
        private static readonly TimeSpan LockTime = TimeSpan.FromMinutes(5);

        private readonly Logger _log = LogManager.GetCurrentClassLogger();
        private int _isBusy;

        public event SyncProgressEventHandler SyncProgress;

        /// <summary>
        /// Syncs a copy of the list in the background; a call while a sync runs is dropped. The copy
        /// is taken on the calling thread, which is to be the one that changes the list.
        /// </summary>
        public void Start(AuthorList authorList, string pluginName, string parameters)
        {
            if (Interlocked.Exchange(ref _isBusy, 1) == 1)
            {
                return;
            }
            var copy = new AuthorList();
            copy.DeepCopy(authorList);
            new Thread(() => Sync(copy, pluginName, parameters)) {IsBackground = true}.Start();
        }

        private void Sync(AuthorList local, string pluginName, string parameters)
        {
            InvokeSyncProgress(new SyncProgressEventHandlerArgs {Type = SyncProgressType.Start});
            var args = new SyncProgressEventHandlerArgs {Type = SyncProgressType.Complete, UpdatedList = new List<Author>()};
            try
            {
                ISyncPlugin plugin = PluginManager.GetInstance().GetSyncPlugin(pluginName);
                if (plugin == null)
                {
                    throw new ArgumentException("Плагин синхронизации '{0}' не найден".Fmt(pluginName));
                }
                plugin.Init(parameters);
                try
                {
                    args.NextAttemptDateTime = GetForeignLockEnd(plugin.Read(LockFileName));
                    if (args.NextAttemptDateTime != null)
                    {
                        _log.Info("[l1]Синхронизацию выполняет другой компьютер, повтор в {0}", args.NextAttemptDateTime);
                    }
                    else
                    {
                        plugin.Write(LockFileName, Encoding.UTF8.GetBytes(Environment.MachineName + "\n" + DateTime.UtcNow.Ticks));
                        byte[] data = plugin.Read(ListFileName);
                        if (data != null)
                        {
                            Merge(local, AuthorList.FromXml(data), args.UpdatedList);
                        }
                        plugin.Write(ListFileName, AuthorList.ToXml(local));
                        plugin.Delete(LockFileName);
                        _log.Info("[l1]Синхронизация выполнена (получено {0} авторов)", args.UpdatedList.Count);
                    }
                }
                finally
                {
                    plugin.Final();
                }
            }
            catch (Exception e)
            {
                _log.ErrorException("[l1,ex]Синхронизация завершена с ошибкой", e);
                args = new SyncProgressEventHandlerArgs {Type = SyncProgressType.Error};
            }
            Interlocked.Exchange(ref _isBusy, 0);
            InvokeSyncProgress(args);
        }

        /// <summary>
        /// When another computer's lock still holds, the time it ends; else null.
        /// </summary>
        private static DateTime? GetForeignLockEnd(byte[] data)
        {
            if (data == null)
            {
                return null;
            }
            string[] lines = Encoding.UTF8.GetString(data).Split('\n');
            long ticks;
            if (lines.Length < 2 || lines[0] == Environment.MachineName || !long.TryParse(lines[1], out ticks))
            {
                return null;
            }
            DateTime end = new DateTime(ticks, DateTimeKind.Utc).Add(LockTime);
            return end > DateTime.UtcNow ? end.ToLocalTime() : (DateTime?) null;
        }

        /// <summary>
        /// Takes into the local list each stored author that is new or changed later than the local
        /// copy, and lists it in updated.
        /// </summary>
        private static void Merge(AuthorList local, AuthorList stored, List<Author> updated)
        {
            foreach (Author author in stored)
            {
                Author localAuthor = local.FindAuthor(author.URL);
                if (localAuthor == null)
                {
                    local.Add(author);
                }
                else if (author.ChangeDateTime > localAuthor.ChangeDateTime)
                {
                    local[local.IndexOf(localAuthor)] = author;
                }
                else
                {
                    continue;
                }
                updated.Add(author);
            }
        }

        private void InvokeSyncProgress(SyncProgressEventHandlerArgs args)
        {
            SyncProgressEventHandler handler = SyncProgress;
            if (handler != null)
            {
                handler(this, args);
            }
        }
    }
}
