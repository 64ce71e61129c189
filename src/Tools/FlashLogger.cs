using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using log4net;
using log4net.Appender;
using log4net.Core;
using log4net.Layout;
using log4net.Repository.Hierarchy;

namespace ValdeTec.Tools
{
    /// <summary>
    /// 日志（log4net）：调用方只入队，后台线程写入 &lt;AppPath&gt;/logs/log.txt，首次使用时配置
    /// </summary>
    public static class FlashLogger
    {
        /// <summary>
        /// Unbounded, so Add never blocks a caller; one worker thread writes the entries in queue
        /// order.
        /// </summary>
        private static readonly BlockingCollection<(Level level, string message, Exception ex)> queue = new();
        private static readonly ILog log;

        static FlashLogger()
        {
            var hierarchy = (Hierarchy)LogManager.GetRepository(typeof(FlashLogger).Assembly);
            // An existing log4net configuration is kept; the file appender is added only when none
            // is set.
            if (!hierarchy.Configured)
            {
                var layout = new PatternLayout("%date [%thread] %-5level %message%newline%exception");
                layout.ActivateOptions();
                var appender = new RollingFileAppender
                {
                    File = Path.Combine(AppContext.BaseDirectory, "logs", "log.txt"),
                    AppendToFile = true,
                    RollingStyle = RollingFileAppender.RollingMode.Composite,
                    DatePattern = "yyyyMMdd",
                    MaximumFileSize = "10MB",
                    MaxSizeRollBackups = 10,
                    StaticLogFileName = true,
                    LockingModel = new FileAppender.MinimalLock(),
                    Layout = layout
                };
                appender.ActivateOptions();
                hierarchy.Root.AddAppender(appender);
                hierarchy.Root.Level = Level.Debug;
                hierarchy.Configured = true;
            }
            log = LogManager.GetLogger(typeof(FlashLogger).Assembly, "ValdeTec");

            // A background thread never keeps the process alive, so ProcessExit gives the queue a
            // short chance to drain.
            var worker = new Thread(Write) { IsBackground = true, Name = "FlashLogger" };
            worker.Start();
            AppDomain.CurrentDomain.ProcessExit += (_, _) => Flush();
        }

        private static void Write()
        {
            foreach (var (level, message, ex) in queue.GetConsumingEnumerable())
            {
                // Any level other than Error and Info is written as Debug.
                if (level == Level.Error) log.Error(message, ex);
                else if (level == Level.Info) log.Info(message, ex);
                else log.Debug(message, ex);
            }
        }

        /// <summary>
        /// 等待队列写完（退出时）
        /// </summary>
        private static void Flush()
        {
            // Waits at most 2 seconds; entries still queued after that are not written.
            var end = DateTime.Now.AddSeconds(2);
            while (queue.Count > 0 && DateTime.Now < end)
            {
                Thread.Sleep(20);
            }
        }

        public static void Error(string message, Exception ex = null)
        {
            queue.Add((Level.Error, message, ex));
        }

        public static void Info(string message, Exception ex = null)
        {
            queue.Add((Level.Info, message, ex));
        }

        public static void Debug(string message, Exception ex = null)
        {
            queue.Add((Level.Debug, message, ex));
        }
    }
}
