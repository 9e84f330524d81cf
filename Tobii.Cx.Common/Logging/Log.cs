/*
 * Wraps one log4net logger behind static methods that every program calls. Configure must run
 * first, because it installs the rolling file appender on the repository of this assembly. Every
 * entry goes through the single logger named after Log, whichever class writes it.
 */
using System;
using System.IO;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Layout;
using log4net.Repository.Hierarchy;

namespace Tobii.Cx.HWConfigurationTool.Logging
{
    /// <summary>
    /// The one log of every program: a log4net file per application, in a folder named after the
    /// application under the common application data folder. Before Configure nothing is written.
    /// Not static, so the service can give it its own name by deriving from it.
    /// </summary>
    public class Log
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(Log));

        public static void Configure(string applicationName)
        {
            // For example, application "X" writes to X\X.log inside the common application data
            // folder.
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), applicationName);
            Directory.CreateDirectory(folder);

            var layout = new PatternLayout("%date [%thread] %-5level %message%newline%exception");
            // log4net components take their settings only in ActivateOptions, so each call follows
            // the property assignments.
            layout.ActivateOptions();
            // The file rolls by size: at 5 MB it is renamed to a numbered backup, older backups
            // shift up, and at most 5 are kept. MinimalLock holds the file open only during each
            // write, so several processes can append to it at some cost in speed.
            var appender = new RollingFileAppender
            {
                File = Path.Combine(folder, applicationName + ".log"),
                AppendToFile = true,
                RollingStyle = RollingFileAppender.RollingMode.Size,
                MaximumFileSize = "5MB",
                MaxSizeRollBackups = 5,
                LockingModel = new FileAppender.MinimalLock(),
                Layout = layout
            };
            appender.ActivateOptions();

            var hierarchy = (Hierarchy)LogManager.GetRepository(typeof(Log).Assembly);
            // Clears any earlier appenders, so a second Configure replaces the file target rather
            // than adding a second one.
            hierarchy.ResetConfiguration();
            BasicConfigurator.Configure(hierarchy, appender);
        }

        public static void Debug(string message) { _log.Debug(message); }
        public static void Debug(string message, Exception exception) { _log.Debug(message, exception); }
        public static void Info(string message) { _log.Info(message); }
        public static void Info(string message, Exception exception) { _log.Info(message, exception); }
        public static void Warn(string message) { _log.Warn(message); }
        public static void Warn(string message, Exception exception) { _log.Warn(message, exception); }
        public static void Error(string message) { _log.Error(message); }
        public static void Error(string message, Exception exception) { _log.Error(message, exception); }
        public static void Fatal(string message) { _log.Fatal(message); }
        public static void Fatal(string message, Exception exception) { _log.Fatal(message, exception); }

        public static void DebugFormat(string format, params object[] args) { _log.DebugFormat(format, args); }
        public static void InfoFormat(string format, params object[] args) { _log.InfoFormat(format, args); }
        public static void WarnFormat(string format, params object[] args) { _log.WarnFormat(format, args); }
        public static void ErrorFormat(string format, params object[] args) { _log.ErrorFormat(format, args); }

        /// <summary>
        /// string.Format runs here even when the level is disabled. It throws a FormatException
        /// when the format refers to more arguments than args holds, and ErrorFormat below does the
        /// same.
        /// </summary>
        public static void WarnFormat(Exception exception, string format, params object[] args)
        {
            _log.Warn(string.Format(format, args), exception);
        }

        public static void ErrorFormat(Exception exception, string format, params object[] args)
        {
            _log.Error(string.Format(format, args), exception);
        }
    }
}
