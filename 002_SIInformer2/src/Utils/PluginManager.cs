/*
 * Loads parser and sync plugins from assemblies in the application folder and offers name lookups
 * over them. GetInstance creates one shared instance on first call; the constructor is also
 * public, and each new instance scans and loads the files again. Parse asks every loaded parser to
 * read a page and reports which ones succeeded.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Reflection;
using NLog;
using PluginInterface;
using Logic;

namespace SIInformer2.Utils
{
    public class PluginManager
    {
        private static PluginManager _pluginManager;
        public static PluginManager GetInstance()
        {
            return _pluginManager ?? (_pluginManager = new PluginManager());
        }

        private readonly List<IParserPlugin> _parserList = new List<IParserPlugin>();
        private readonly List<ISyncPlugin> _syncList = new List<ISyncPlugin>();

        public PluginManager()
        {
            Logger log = LogManager.GetCurrentClassLogger();
            // Each *.parser file is loaded and the first type implementing IParserPlugin is
            // created through its parameterless constructor; a file without such a type, or any
            // load or construction error, is logged and skipped so one bad plugin does not stop
            // the rest.
            foreach (string path in Directory.GetFiles(Paths.PluginPath, "*.parser"))
            {
                try
                {
                    Assembly file = Assembly.LoadFile(path);
                    if (!(Activator.CreateInstance(file.GetTypes().First(t => t.GetInterfaces().Contains(typeof(IParserPlugin)))) is IParserPlugin plugin))
                    {
                        continue;
                    }
                    _parserList.Add(plugin);
                    log.Info("[l1]Плагин {0} загружен", plugin.GetName());
                }
                catch (Exception exception)
                {
                    log.ErrorException("[l1,ex]Плагин из файла {0} не загружен".Fmt(path), exception);
                }
            }

            // An empty parser list is only logged; parser lookups then return null and Parse
            // returns no author.
            if (_parserList.Count == 0)
            {
                log.Warn("[l1,ex]Парсер-плагинов не найдено");
            }

            // Sync plugins load the same way from *.sync files.
            foreach (string path in Directory.GetFiles(Paths.PluginPath, "*.sync"))
            {
                try
                {
                    Assembly file = Assembly.LoadFile(path);
                    if (!(Activator.CreateInstance(file.GetTypes().First(t => t.GetInterfaces().Contains(typeof(ISyncPlugin)))) is ISyncPlugin plugin))
                    {
                        continue;
                    }
                    _syncList.Add(plugin);
                    log.Info("[l1]Плагин {0} загружен", plugin.GetName());
                }
                catch (Exception exception)
                {
                    log.ErrorException("[l1,ex]Плагин из файла {0} не загружен".Fmt(path), exception);
                }
            }
        }

        public Tuple<string, Author> Parse(string url, string page)
        {
            // Every parser is tried, not just the first match. Example: if A and B both return an
            // author, okParsers becomes ",A,B", trimmed to "A,B", and B's author is returned since
            // later results overwrite earlier ones; with no match the result is an empty string
            // and null.
            string okParsers = "";
            Author retauthor = null;
            foreach (IParserPlugin plugin in _parserList)
            {
                Author author = plugin.Parse(url, page);
                if (author != null)
                {
                    okParsers += "," + plugin.GetName();
                    retauthor = author;
                }
            }
            return new Tuple<string, Author>(okParsers.Trim(new[] {','}), retauthor);
        }


        public IParserPlugin GetParsePlugin(string name)
        {
            // Null or blank names give null; matching ignores case and returns the first plugin
            // with that name.
            if (name != null && name.Trim() != "")
            {
                foreach (IParserPlugin plugin in _parserList)
                {
                    if (String.Compare(name, plugin.GetName(), StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                        return plugin;
                    }
                }
            }
            return null;
        }

        public IEnumerable<IParserPlugin> GetParsePlugins()
        {
            // ToArray hands out a copy, so callers cannot change the loaded list.
            return _parserList.ToArray();
        }

        public ISyncPlugin GetSyncPlugin(string name)
        {
            if (name != null && name.Trim() != "")
            {
                foreach (ISyncPlugin plugin in _syncList)
                {
                    if (String.Compare(name, plugin.GetName(), StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                        return plugin;
                    }
                }
            }
            return null;
        }

        public IEnumerable<ISyncPlugin> GetSyncPlugins()
        {
            return _syncList.ToArray();
        }
    }
}
