using System;
using System.Diagnostics;
using System.IO;
using Nordalio;
using Nordalio.Config;
using LogLevel = Nordalio.LogLevel;

namespace PRILATO.Common.Utils.Logger
{
    /// <summary>
    /// The add-in's log. Lines go through Nordalio's file logger into &lt;add-in folder&gt;\Logs\&lt;yyyyMMdd&gt;,
    /// one sub-folder a day, which is where the bug report collects today's logs from.
    /// Errors are always written; debug and info lines only when Nordalio's configured level lets them.
    /// </summary>
    public static class LogHelper
    {
        private const string LogFolderName = "Logs";
        private const string ModuleName = "GarteLix";

        private static readonly object SyncRoot = new object();
        private static NordalioFileLogger fileLogger;
        /// <summary>
        /// Stays Warning until the first write reads the configured level.
        /// </summary>
        private static LogLevel minLevel = LogLevel.Warning;

        /// <summary>The folder the log files are written under.</summary>
        private static string LogFolder
        {
            get { return Path.Combine(DllPathHelper.GetDllLocation(), LogFolderName); }
        }

        public static void LogDebugMsg(string msg, params object[] args)
        {
            Write(LogLevel.Debug, "DEBUG", Format(msg, args));
        }

        public static void LogDebugMsg(Exception ex, string msg = null, params object[] args)
        {
            Write(LogLevel.Debug, "DEBUG", Join(Format(msg, args), ex));
        }

        public static void LogInfoMsg(string msg, params object[] args)
        {
            Write(LogLevel.Information, "INFO", Format(msg, args));
        }

        public static void LogErrMsg(string msg, params object[] args)
        {
            Write(null, "ERROR", Format(msg, args));
        }

        public static void LogErrMsg(string msg, Exception ex)
        {
            Write(null, "ERROR", Join(msg, ex));
        }

        /// <summary>Also reached as <c>ex.LogErrMsg()</c>.</summary>
        public static void LogErrMsg(this Exception ex, string msg = null, params object[] args)
        {
            Write(null, "ERROR", Join(Format(msg, args), ex));
        }

        private static string Format(string msg, object[] args)
        {
            // Without args, msg is used as is, so a brace in it is never taken as a placeholder.
            if (msg == null || args == null || args.Length == 0)
                return msg;
            try
            {
                return string.Format(msg, args);
            }
            catch (FormatException)
            {
                // A malformed format string still gets logged: "a {x}" with args 1, 2 gives "a {x}
                // 1, 2".
                return msg + " " + string.Join(", ", args);
            }
        }

        private static string Join(string msg, Exception ex)
        {
            if (ex == null)
                return msg;
            return string.IsNullOrEmpty(msg) ? ex.ToString() : msg + Environment.NewLine + ex;
        }

        /// <param name="level">null for errors, which are always written.</param>
        private static void Write(LogLevel? level, string levelName, string msg)
        {
            try
            {
                lock (SyncRoot)
                {
                    // The logger is fetched before the level check because the first GetLogger
                    // call sets minLevel. Checking first would compare against the Warning
                    // default.
                    NordalioFileLogger logger = GetLogger();
                    // Lines below the configured level are dropped. A null level (errors) always
                    // passes.
                    if (level.HasValue && level.Value < minLevel)
                        return;

                    var data = new NordalioData();
                    if (logger.IsNeedSwitch(data))
                        logger.Switch(data);
                    else if (logger.IsNeedSwitch())
                        logger.Switch();

                    string file;
                    int line;
                    GetCaller(out file, out line);
                    var caller = new NordalioCaller(ModuleName, file, line);
                    logger.Write(string.Format("{0} [{1}] {2}\r\n", caller, levelName, msg), true);
                }
            }
            catch
            {
                // Logging never breaks the add-in.
            }
        }

        private static NordalioFileLogger GetLogger()
        {
            // Created lazily. Only Write calls this, and only inside SyncRoot, so it runs once.
            if (fileLogger == null)
            {
                var config = new NordalioConfig();
                try
                {
                    // The level name is matched case-insensitively. A missing or unknown level
                    // falls back to Warning.
                    minLevel = (LogLevel)Enum.Parse(typeof(LogLevel), config.LogLevel.Level, true);
                }
                catch
                {
                    minLevel = LogLevel.Warning;
                }
                config.LogPath = new LogPath() { Path = LogFolder, Description = "" };
                // One folder a day: the bug report takes the sub-folders of Logs written today.
                config.FolderMode = new Nordalio.Config.FolderMode() { Mode = Nordalio.FolderMode.Daily.ToString(), Description = "" };
                config.LogEncoding = new LogEncoding() { Encoding = "UTF-8", Description = "" };

                var logger = new NordalioFileLogger(config, ModuleName);
                logger.Open();
                // Assigned only after Open succeeds, so a failed Open is retried on the next
                // write.
                fileLogger = logger;
            }
            return fileLogger;
        }

        /// <summary>The first frame outside the logging classes.</summary>
        private static void GetCaller(out string file, out int line)
        {
            file = null;
            line = 0;
            // Skipping 2 frames drops GetCaller and Write. The public Log method's frame is then
            // skipped by the type check below.
            var frames = new StackTrace(2, true).GetFrames();
            if (frames == null)
                return;
            foreach (StackFrame frame in frames)
            {
                var type = frame.GetMethod()?.DeclaringType;
                if (type == typeof(LogHelper) || type == typeof(ProcessTimer) || type == typeof(PRILATO.Common.WordAddin.ProxyCountLogger))
                    continue;
                string path = frame.GetFileName();
                // Without debug symbols the file name is empty, so the type name is used and the
                // line is 0.
                file = string.IsNullOrEmpty(path) ? type?.Name : Path.GetFileName(path);
                line = frame.GetFileLineNumber();
                return;
            }
        }
    }
}
