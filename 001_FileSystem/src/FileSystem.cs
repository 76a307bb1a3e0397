/*
 * Stores and reads files as byte arrays in a local folder that another sync tool replicates. Init
 * must be called first, because it keeps the folder path that every other method combines with
 * file names. Write stages data in a fixed temporary file inside that folder, and Final removes
 * that file.
 */
using System.IO;
using PluginInterface;

namespace FileSystem
{
    public class FileSystem : ISyncPlugin
    {
        private const string TempFileName = "{B53C7CEB-92FA-44A5-95FC-39DCAA456121}.temp.txt";
        private string _parameters = null;

        public void Init(string parameters)
        {
            _parameters = parameters;
            // Init throws if the folder is missing, so the folder must exist beforehand.
            if (!Directory.Exists(parameters))
                throw new DirectoryNotFoundException("parameters filesystem.sync");
            Directory.CreateDirectory(parameters);
        }

        public byte[] Read(string fileName)
        {
            string fullFileName = Path.Combine(_parameters, fileName);
            // A missing file returns null rather than throwing, so callers must check for null.
            if (!File.Exists(fullFileName))
                return null;
            return File.ReadAllBytes(fullFileName);            
        }

        public void Write(string fileName, byte[] buffer)
        {
            string fullFileName = Path.Combine(_parameters, fileName);
            string tempFileName = Path.Combine(_parameters, TempFileName);
            // The bytes go to the temp file first, and the copy with overwrite replaces the
            // target. The temp file remains until Final.
            File.WriteAllBytes(tempFileName, buffer);
            File.Copy(tempFileName, fullFileName, true);
        }

        public void Delete(string fileName)
        {
            string fullFileName = Path.Combine(_parameters, fileName);
            // File.Delete does not throw when the file is absent.
            File.Delete(fullFileName);
        }

        public void Final()
        {
            string fullFileName = Path.Combine(_parameters, TempFileName);
            if (File.Exists(fullFileName))
                File.Delete(fullFileName);
        }

        public string GetName()
        {
            return "FileSystem.Sync";
        }

        public string GetDescription()
        {
            return
                "Синхронизация через файловую систему компьютера. Для использования должны быть установлены программы наподобие DropBox. В качестве параметра плагина выступает папка, находящаяся в области синхронизации. Например, если DropBox синхронизирует папку 'С:/My DropBox', то в качестве параметра можно указать 'С:/My DropBox/SII2'. Указанная папка ДОЛЖНА существовать.";
        }
    }
}
