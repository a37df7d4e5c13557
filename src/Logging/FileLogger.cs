/*
 * Writes timestamped lines to a log file in a NorvoNia\logs folder under the user's
 * application-data folder, using one writer that is opened in the constructor and kept until
 * Close. The file name is the one given or, when that is null, a per-day name built from today's
 * date. Failures while creating the folder, opening the file, writing or closing are caught and
 * dropped, so Log and Close do not throw to callers.
 */
namespace NorvoNia.Logging
{
    using System;
    using System.IO;

    public class FileLogger : IEventLogger
    {
        /// <summary>
        /// The lock is static, so writes from all FileLogger instances are serialized, not only
        /// writes from one instance.
        /// </summary>
        private static readonly object lockObj = new object();
        private StreamWriter logWriter;

        public string FileName { get; private set; }

        public FileLogger(string fileName = null, bool append = true)
        {
            this.FileName = fileName;
            
            try {
                this.logWriter = new StreamWriter(this.LogPath, append);
            }
            catch {}
        }

        private string LogPath {
            get {
                var folderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "NorvoNia\\logs");
                if (!Directory.Exists(folderPath))
                    try { Directory.CreateDirectory(folderPath); } catch{}

                // With no name given, the file is "log_" plus today's date as year, month and day
                // digits, plus ".txt", so a new file starts each day.
                return this.FileName != null ? Path.Combine(folderPath, this.FileName) : Path.Combine(folderPath, string.Format("log_{0}.txt", DateTime.Today.ToString("yyyyMMdd")));
            }
        }

        public override void Close()
        {
            try
            {
                this.logWriter.Close();
            }
            catch { }
        }

        /// <summary>
        /// Null or empty messages are skipped. If the writer failed to open, WriteLine throws
        /// inside the try and the message is dropped.
        /// </summary>
        public override void Log(string message)
        {
            if (string.IsNullOrEmpty(message))
                return;

            lock (lockObj) {
                try {
                    this.logWriter.WriteLine(string.Format("[{0}] - {1}", DateTime.Now.ToString("HH:mm:ss"), message));
                    // Flushing after every line puts each message in the file before Log returns.
                    this.logWriter.Flush();
                }
                catch {}
            }
        }
    }
}
