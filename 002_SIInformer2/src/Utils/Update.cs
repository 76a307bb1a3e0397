/*
 * Checks a remote update description, downloads changed files into an Update folder beside the
 * program, and on a later start hands them to update.exe. Execute runs first: if the folder,
 * update.action and update.exe all exist, it launches the updater and returns true; otherwise it
 * starts ExecuteThread on a new thread and returns false. ExecuteThread reads update.config from
 * the update base URL and drops files whose local size and SHA1 already match. It then asks the
 * user and saves the gzip-unpacked files, update.exe, version.txt and an action list of copy
 * lines. The release hash to skip is stored in settings through the caller's
 * SynchronizationContext, so the save runs on that context's thread.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows;
using System.Xml.XPath;
using NLog;

namespace SIInformer2.Utils
{
    public static class Update
    {
        #region Fields (9) 

        private const string ProgramName = "SIinformer2";

        /// <summary>
        /// Forward slash used by ComplementSlash as the URL path separator.
        /// </summary>
        private const char Separator = '/';

        /// <summary>
        /// Folder of the running program; local files are read from here for comparison, and
        /// update.exe is written here.
        /// </summary>
        private static readonly string AppDirectory;

        /// <summary>
        /// Subfolder named Update inside AppDirectory, where downloaded files and version.txt wait
        /// for the updater.
        /// </summary>
        private static readonly string UpdateDirectory;

        /// <summary>
        /// Text file in code page 1251 with one 'copy:&lt;name&gt;' line per saved file.
        /// </summary>
        private static readonly string UpdateActionFileName;

        private static readonly string UpdateApplicationFileName;

        #endregion Fields 

        #region Constructors (1) 

        /// <summary>
        /// All paths are fixed once from the AppDomain base directory.
        /// </summary>
        static Update()
        {
            AppDirectory = AppDomain.CurrentDomain.BaseDirectory;

            UpdateDirectory = Path.Combine(AppDirectory, "Update");

            UpdateActionFileName = Path.Combine(UpdateDirectory, "update.action");

            UpdateApplicationFileName = Path.Combine(AppDirectory, "update.exe");
        }


        #endregion Constructors 

        #region Public Methods (1) 

        public static bool Execute()
        {
            Logger log = LogManager.GetCurrentClassLogger();
            // update.action is written last in a download, and the folder and update.exe are
            // deleted before each check, so finding all three means a download finished.
            if (Directory.Exists(UpdateDirectory) && File.Exists(UpdateActionFileName) && File.Exists(UpdateApplicationFileName))
            {
                log.Info("UpdateApplicationStart");
                UpdateApplicationStart();
                // True means the updater process was started and no check is run this time.
                return true;
            }

            // The check runs off the calling thread; any exception escaping ExecuteThread,
            // including the default-case throw, is logged here.
            var thread = new Thread(p =>
            {
                try
                {
                    ExecuteThread(p);
                }
                catch (Exception ex)
                {
                    log.ErrorException("Неизвестная ошибка обновления.", ex);
                }
            });
            // The caller's SynchronizationContext is captured now, on the calling thread, and
            // passed in so ExecuteThread can save settings through it.
            thread.Start(new object[] { SynchronizationContext.Current });

            return false;
        }


        #endregion Public Methods 

        #region Private Methods (7) 

        private static void ExecuteThread(object parameters)
        {
            IUpdateSetting setting = Setting.GetInstance();
            ISyncDownload web = WEB.GetInstance();

            Logger log = LogManager.GetCurrentClassLogger();

            log.Info("[L1]Процесс обновления программы начался");

            var synchronizationContext = (SynchronizationContext)((object[])parameters)[0];

            // Clearing leftovers first means the Update folder holds only files from this run,
            // with no stale update.action.
            RemoveUpdateDirectory();
            RemoveUpdateExe();

            string file = ComplementSlash(setting.UpdateBaseUrl, "update.config");
            byte[] data;
            try
            {
                data = web.DownloadData(file);
                log.Trace("Файл {0} загружен", file);
            }
            catch (Exception ex)
            {
                log.ErrorException(("При загрузке файла {0} произошла ошибка.").Fmt(file), ex);
                return;
            }

            // The synchronous DownloadData returns null after its retries fail instead of
            // throwing, so this ends the check.
            if (data == null)
            {
                log.Warn("[L1]Информация об обновлении не получена");
                return;
            }

            // update.config is decoded as Windows-1251 before XPath parsing.
            string configString = Encoding.GetEncoding(1251).GetString(data);

            var sr = new StringReader(configString);

            var doc = new XPathDocument(sr);
            XPathNavigator navigator = doc.CreateNavigator();

            // Hash is hex text: '1A2B' parses to 6699, and hash.ToString("x") in the prompt shows
            // it as 1a2b. A match with the stored ignorable hash ends the check.
            var hash = int.Parse(navigator.SelectSingleNode("/Config/Hash").TypedValue.ToString(), System.Globalization.NumberStyles.HexNumber);
            if (hash == setting.IgnorableHashUpdate)
            {
                log.Info("[L1]Хеш обновления старый. Обновлений нет");
                return;
            }

            var version = navigator.SelectSingleNode("/Config/Version").TypedValue.ToString();

            log.Info("[L1]Обнаружено обновление - версия {0}, hash {1}", version, hash);

            var files = new List<UpdateFileInfo>();

            XPathNodeIterator nodeIterator = navigator.Select("/Config/FilesInfo/UpdateFileInfo");
            while (nodeIterator.MoveNext())
            {
                // Clone gives a navigator that is independent of the iterator's position.
                XPathNavigator node = nodeIterator.Current.Clone();
                var fi = new UpdateFileInfo { Size = node.SelectSingleNode("Size").ValueAsInt, FileName = node.SelectSingleNode("FileName").TypedValue.ToString() };
                if (node.SelectSingleNode("SHA1") != null)
                    fi.SHA1 = node.SelectSingleNode("SHA1").TypedValue.ToString();
                // A single name resolving outside the Update folder, such as '..\x.exe', stops the
                // whole update before anything is downloaded.
                if (!IsInsideUpdateDirectory(fi.FileName))
                {
                    log.Warn("[L1]Некорректное имя файла '{0}' в описании обновления. Обновление прерывается", fi.FileName);
                    return;
                }
                files.Add(fi);
            }

            // Проверяем не нужные файлы
            for (int i = files.Count - 1; i >= 0; i--)
            {
                // Walking backwards keeps the indices valid while RemoveAt drops entries.
                UpdateFileInfo remote = files[i];
                // A missing or unreadable local file comes back with size 0 and a null hash.
                UpdateFileInfo local = GetUpdateFileInfo(remote.FileName);
                // Without a remote SHA1, an equal size alone marks a file as current. Hashes
                // compare case-insensitively because the local hex is lower-case.
                bool isSHA1Compare = remote.SHA1 == null || string.Compare(remote.SHA1, local.SHA1, true) == 0;
                if (remote.Size == local.Size) //если размеры равны
                {
                    if (isSHA1Compare)//и hash-суммы равны
                        files.RemoveAt(i);//не нужно обновление
                }
            }

            // Nothing differs, so the hash is stored as ignorable without asking the user.
            if (files.Count == 0)//в обновлении нет новых файлов :).
            {
                log.Info("В обновлении нет новых файлов :). Игнорируем");
                setting.IgnorableHashUpdate = hash; //игнорируем обновление
                // Send runs SaveUpdateSetting synchronously on the captured context before the
                // thread returns.
                synchronizationContext.Send(_ => setting.SaveUpdateSetting(), null);
                return;
            }

            // Sum of the remaining sizes, for example 1200 + 3400 = 4600 bytes, shown in the
            // prompt.
            long totalSize = files.Aggregate(0L, (current, updateFileInfo) => current + updateFileInfo.Size);

            log.Info("[L1]В обновлении файлов={0} размер={1} байт", files.Count, totalSize);


            string msg =
                string.Format(
                    "Обнаружена новая версия программы (Version={1}, Hash={2}, файлов={3} размер={4} байт).{0}Установить?{0}{0}1) Yes-скачать\r\n2) No-пропустить (обновить в следующий раз)\r\n3) Cancel-игнорировать эту версию в дальнейшем",
                    Environment.NewLine, version, hash.ToString("x"), files.Count, totalSize);
            // Yes downloads. No stores nothing, so the same release is offered on the next check.
            // Cancel stores the hash so the release is not offered again.
            MessageBoxResult result = MessageBox.Show(msg, "Обновление SIinformer2", MessageBoxButton.YesNoCancel);
            switch (result)
            {
                case MessageBoxResult.Yes: //скачать 
                    var sb = new StringBuilder();

                    foreach (UpdateFileInfo fi in files)
                    {
                        try
                        {
                            // Each file is fetched under the same relative name. A failure leaves
                            // earlier saved files in place but writes no update.action, so Execute
                            // will not start the updater.
                            data = web.DownloadData(ComplementSlash(setting.UpdateBaseUrl, fi.FileName));
                            log.Info("[L1]Файл '{0}' загружен", fi.FileName);
                        }
                        catch (Exception)
                        {
                            log.Warn("[L1]Не удалось найти файл '{0}' в папке обновления. Обновление прерывается", fi.FileName);
                            return;
                        }


                        // Распаковка
                        var readStream = new MemoryStream(data);
                        // Each download is a gzip stream, unpacked into memory 51200 bytes (50 <<
                        // 10) at a time until Read returns 0.
                        var gz = new GZipStream(readStream, CompressionMode.Decompress);
                        var ms = new MemoryStream();
                        var bufferUnzip = new byte[50 << 10];
                        int len;
                        do
                        {
                            len = gz.Read(bufferUnzip, 0, bufferUnzip.Length);
                            ms.Write(bufferUnzip, 0, len);
                        } while (len > 0);
                        gz.Close();

                        // Проверка hash-суммы, если она есть в описании обновления
                        if (fi.SHA1 != null && string.Compare(fi.SHA1, BitConverter.ToString(SHA1.Create().ComputeHash(ms.ToArray())).Replace("-", ""), true) != 0)
                        {
                            // Reached when the SHA1 of the unpacked bytes, as BitConverter hex
                            // with dashes removed, differs from the description; nothing more is
                            // saved.
                            log.Warn("[L1]Hash-сумма файла '{0}' не совпадает с описанием обновления. Обновление прерывается", fi.FileName);
                            return;
                        }

                        // сохранение в файле
                        string fileName = Path.Combine(UpdateDirectory, fi.FileName);

                        try
                        {
                            // Names may contain subfolders, so the parent folder is created first;
                            // for the first file this also creates the Update folder itself.
                            Directory.CreateDirectory(Path.GetDirectoryName(fileName));
                            data = ms.ToArray();
                            File.WriteAllBytes(fileName, data);
                            log.Info("[L1]Файл '{0}' сохранен", fi.FileName);
                            // Each saved file adds a copy line for the action file.
                            sb.AppendLine("copy:" + fi.FileName);
                        }
                        catch (Exception)
                        {
                            log.Error("[L1]Не удалось сохранить файл '{0}' в папку обновления. Обновление прерывается", fi.FileName);
                            return;
                        }
                    }

                    // Обновление файла обновления 
                    try
                    {
                        // update.exe is fetched without unpacking and written straight to the
                        // program folder. A write failure below is not caught here and reaches
                        // Execute's handler.
                        data = web.DownloadData(ComplementSlash(setting.UpdateBaseUrl, "update.exe"));
                        log.Info("[L1]Файл update.exe загружен");
                    }
                    catch (Exception)
                    {
                        log.Warn("[L1]Не удалось найти файл 'update.exe' в папке обновления. Обновление прерывается");
                        return;
                    }

                    File.WriteAllBytes(UpdateApplicationFileName, data);
                    log.Info("[L1]Файл update.exe сохранен");

                    // The Update folder already exists because at least one file was saved into
                    // it; version.txt receives the release version and a copy line.
                    File.WriteAllText(Path.Combine(UpdateDirectory, "version.txt"), version);
                    sb.AppendLine("copy:version.txt");
                    log.Info("[L1]Файл 'version.txt' сохранен");

                    // Создание action файла для update.exe
                    Directory.CreateDirectory(UpdateDirectory);
                    // Written last, in code page 1251; Execute checks for this file on the next
                    // start.
                    File.WriteAllText(UpdateActionFileName, sb.ToString(), Encoding.GetEncoding(1251));
                    log.Info("[L1]Файл update.action создан");

                    // The downloaded release is marked so later checks skip it.
                    setting.IgnorableHashUpdate = hash;
                    synchronizationContext.Send(_ => setting.SaveUpdateSetting(), null);

                    MessageBox.Show("Файлы обновлений скачаны. Обновление будет выполнено при следующем запуске программы.", "Обновление SIinformer2");

                    break;
                case MessageBoxResult.No: //пропустить 
                    log.Info("[L1]Обновление программы пропускаем на этот раз");
                    break;
                case MessageBoxResult.Cancel: //игнорировать
                    log.Info("[L1]Обновление программы игнорируем");
                    setting.IgnorableHashUpdate = hash;
                    synchronizationContext.Send(_ => setting.SaveUpdateSetting(), null);
                    break;
                default:
                    // Any other dialog result throws, and Execute's thread wrapper logs it.
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Resolves the name against the Update folder and requires the full path to start with
        /// that folder plus a trailing separator, ignoring case. So '..\Update2\a' does not match
        /// through the shared prefix, and paths that make GetFullPath throw count as outside.
        /// </summary>
        private static bool IsInsideUpdateDirectory(string fileName)
        {
            try
            {
                string basePath = Path.GetFullPath(UpdateDirectory).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                string fullPath = Path.GetFullPath(Path.Combine(UpdateDirectory, fileName));
                return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Deletes the Update folder and all its contents, if present.
        /// </summary>
        private static void RemoveUpdateDirectory()
        {
            // Удаление папки обновления
            if (Directory.Exists(UpdateDirectory)) Directory.Delete(UpdateDirectory, true);
        }

        /// <summary>
        /// Deletes update.exe from the program folder, if present.
        /// </summary>
        public static void RemoveUpdateExe()
        {
            // Удаление update.exe
            if (File.Exists(UpdateApplicationFileName)) File.Delete(UpdateApplicationFileName);
        }

        /// <summary>
        /// Describes the local copy of a file in the program folder: its length and its SHA1 as
        /// lower-case hex, two digits per byte, 40 characters in all. Any read error is swallowed,
        /// leaving Size 0 and SHA1 null.
        /// </summary>
        private static UpdateFileInfo GetUpdateFileInfo(string fileName)
        {
            string fileSource = Path.Combine(AppDirectory, fileName);
            var fi = new UpdateFileInfo() { FileName = fileName };
            try
            {
                fi.Size = new FileInfo(fileSource).Length;
                byte[] data = File.ReadAllBytes(fileSource);
                var sha = SHA1.Create();
                byte[] hash = sha.ComputeHash(data);
                var sb = new StringBuilder();
                for (int i = 0; i < hash.Length; i++)
                {
                    sb.Append(hash[i].ToString("x2"));
                }
                fi.SHA1 = sb.ToString();
            }
            catch (Exception)
            {
            }
            return fi;
        }

        private static string ComplementSlash(string baseUrl, string suffix)
        {
            baseUrl = baseUrl.Replace(Path.AltDirectorySeparatorChar, Separator);
            baseUrl = baseUrl.Replace(Path.DirectorySeparatorChar, Separator);
            suffix = suffix.Replace(Path.AltDirectorySeparatorChar, Separator);
            suffix = suffix.Replace(Path.DirectorySeparatorChar, Separator);
            if (!baseUrl.EndsWith(Separator.ToString()))
                return baseUrl + Separator + suffix;
            return baseUrl + suffix;
        }

        private static void UpdateApplicationStart()
        {
            string str = "";
            string[] args = Environment.GetCommandLineArgs();
            for (int i = 1; i < args.Length; i++)
            {
                str = string.Format("{0} \"{1}\"", str, args[i]);
            }
            string arguments = string.Format("update {0} \"{1}\" \"{2}\" {3}", Process.GetCurrentProcess().Id, UpdateActionFileName, Environment.GetCommandLineArgs()[0], str);
            Process.Start(UpdateApplicationFileName, arguments);
        }

        #endregion Private Methods 

    }

    /// <summary>
    /// One entry of the remote file list or one local file; SHA1 is hex text and may be null.
    /// </summary>
    public class UpdateFileInfo
    {
        #region Auto-Properties (3) 

        public long Size { get; set; }

        public string FileName { get; set; }

        public string SHA1 { get; set; }

        #endregion Auto-Properties 
    }
}
