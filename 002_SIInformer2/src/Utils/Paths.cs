/*
 * Central place for the application's file locations, all rooted at the directory the app runs
 * from. The static constructor runs once before first use and creates the Logs and Data folders;
 * the cache folder is not created here. Cached texts get a per-plugin, per-author path.
 */
using System;
using System.IO;
using Logic;

namespace SIInformer2.Utils
{
    public static class Paths
    {
        public static readonly string AppPath;

        static Paths()
        {
            // Set first, because the path properties used on the next lines are built from it.
            AppPath = AppDomain.CurrentDomain.BaseDirectory;
            Directory.CreateDirectory(Path.GetDirectoryName(ErrorLogFileName));
            Directory.CreateDirectory(DataPath);
        }
        

        public static string ErrorLogFileName
        {
            get { return Path.Combine(AppPath, "Logs", "logerror.txt"); }
        }

        public static string DataPath
        {
            get { return Path.Combine(AppPath, "Data"); }
        }

        public static string BaseCachePath
        {
            get { return Path.Combine(DataPath, "Cache"); }
        }

        public static string SettingFileName
        {
            get { return Path.Combine(DataPath, @"setting.xml"); }
        }

        public static string PluginPath
        {
            get { return AppPath; }
        }

        public static string ColorSchemePath
        {
            get { return Path.Combine(AppPath, @"ColorScheme"); }
        }

        //--------------------------------------------------------------------------------
        // Кэш
        //--------------------------------------------------------------------------------
        public static string GetCachedFileName(Author author, AuthorText authorText)
        {
            var plugin = PluginManager.GetInstance().GetParsePlugin(author.Properties.Parser);
            if (plugin == null)
            {
                // An unknown or blank parser name gives an empty string instead of a path.
                return "";
            }
            // Example: plugin P, author key A, text key T and update ticks 255 give a path ending
            // in Cache\P\A\T.ff.html; the hex ticks give each update date its own file.
            return Path.Combine(BaseCachePath, plugin.GetName(), plugin.GetUniqueNameFromAuthor(author.URL), plugin.GetUniqueNameFromAuthorText(authorText.RelativeURL)) +
                "." + authorText.UpdateDateTime.Ticks.ToString("x") + ".html"; //Date.html
        }
    }
}
