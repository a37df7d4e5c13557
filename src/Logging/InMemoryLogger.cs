/*
 * Keeps only the most recent log lines in a thread-safe queue capped at 500. ToString renders
 * these lines, oldest first, under an "Application Log:" heading. Close does nothing, because no
 * resource is held.
 */
namespace NorvoNia.Logging
{
    using System;
    using System.Collections.Concurrent;
    using System.Text;

    public class InMemoryLogger : IEventLogger
    {
        private int maxMemoryLogLines = 500;

        private ConcurrentQueue<String> memoryLog = new ConcurrentQueue<string>();

        public override void Log(string message)
        {
            // Unlike FileLogger, null and empty messages are still queued with a timestamp.
            var logMessage = string.Format("[{0}] - {1}", DateTime.Now.ToString("HH:mm:ss"), message);

            this.memoryLog.Enqueue(logMessage);

            string retVal = null;
            
            // After each enqueue, the oldest entries are dequeued until the count is back at the
            // cap. For example, at 501 lines one dequeue removes the oldest. If TryDequeue fails,
            // the loop ends instead of spinning.
            while (this.memoryLog.Count > this.maxMemoryLogLines)
            {
                if (!this.memoryLog.TryDequeue(out retVal))
                {
                    break;
                }
            }
        }

        public override void Close()
        {
        }

        public override string ToString()
        {
            var sb = new StringBuilder();

            sb.AppendLine("Application Log:");

            // ToArray takes a snapshot, so lines added while the text is built are not included.
            var log = this.memoryLog.ToArray();

            if (log != null)
            {
                try
                {
                    foreach (var line in log)
                        sb.AppendLine(line);
                }
                catch (System.ArgumentOutOfRangeException)
                {
                }
            }

            return sb.ToString();
        }
    }
}
