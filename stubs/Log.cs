// Replacement of the maker's log library Cyai.AutomationWorkBase.Frame.Log: one text file a day in a folder.
using System;
using System.IO;

namespace Cyai.AutomationWorkBase.Frame.Log
{
    public enum GenerateMode
    {
        ByEveryDay
    }

    public class LogNet
    {
        private static readonly object fileLock = new object();
        private readonly string _folder;

        public LogNet(string folder, GenerateMode mode)
        {
            _folder = folder;
        }

        public void WriteException(string keyword, Exception ex)
        {
            lock (fileLock)
            {
                Directory.CreateDirectory(_folder);
                File.AppendAllText(Path.Combine(_folder, DateTime.Now.ToString("yyyy-MM-dd") + ".txt"),
                    $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{keyword}] {ex}{Environment.NewLine}");
            }
        }
    }

    public static class LogNetManager
    {
        public static LogNet LogNet { get; set; }
    }
}
