/*
 * Writes a DebugLogger snapshot to a new text file under the user's roaming AppData folder and
 * returns the full path. The file holds the indented JSON of the logger, two blank lines, then the
 * text of the in-memory log.
 */
using System;
using System.IO;
using NorvoNia.Logging;

namespace NorvoNia.DebugLog
{
    public class DebugLogFileSystemStore
    {
        public string Save(DebugLogger log)
        {
            var jsonfy = new RestSharp.Serialization.Json.JsonSerializer();
            string json = jsonfy.Serialize(log);

            string directory = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            // The folder is created on first use, so Save works on a machine that has never
            // written a log.
            directory = Path.Combine(directory, "NorvoNia\\DebugLogs");
            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }

            // The name is the local time to the second, for example 20240101_093005.txt.
            // StreamWriter(path) overwrites an existing file, so two saves within the same second
            // leave one file.
            string fileName = Path.Combine(directory, DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".txt");
            using (StreamWriter sw = new StreamWriter(fileName))
            {
                sw.Write(JsonHelper.FormatJson(json));
                sw.WriteLine();
                sw.WriteLine();
                sw.WriteLine(ZenDebugger.InMemoryLog.ToString());
            }

            return fileName;
        }
        
    }
}
