/*
 * Configures log4net in code instead of from a file. InitializeLog4net takes a LogContext, gives
 * that assembly's repository a console appender and a rolling file appender, and sets INFO.
 * SetLogLevelDebug only changes the root level afterwards.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;
using log4net;
using log4net.Appender;
using log4net.Core;
using log4net.Layout;
using log4net.Repository.Hierarchy;

namespace Utilities
{
    public static class LogUtils
    {
        public class LogContext
        {
            public LogContext(string name, string url, string configPath, Assembly assembly)
            {
                Name = name;
                Url = url;
                ConfigPath = configPath;
                Assembly = assembly;
            }

            public string Name { get; set; }

            public string Url { get; set; }

            public string ConfigPath { get; set; }

            public Assembly Assembly { get; set; }
        }

        /// <summary>
        /// Root logger at INFO, writing to the console and to {name}.log in the config folder
        /// (the current folder when there is none).
        /// </summary>
        public static void InitializeLog4net(LogContext context)
        {
            // SetLogLevelDebug looks the repository up from its calling assembly instead, so a
            // level change reaches this setup only when both give the same repository.
            var hierarchy = (Hierarchy)LogManager.GetRepository(context.Assembly);

            var layout = new PatternLayout("%date [%thread] %-5level %logger - %message%newline");
            // log4net layouts and appenders must have ActivateOptions called after their
            // properties are set and before they are used.
            layout.ActivateOptions();

            var console = new ConsoleAppender { Layout = layout };
            console.ActivateOptions();

            string folder = context.ConfigPath ?? Directory.GetCurrentDirectory();
            // The file rolls at 10MB and keeps 5 backups, name.log.1 to name.log.5, so there are
            // at most six files. StaticLogFileName keeps the active file always named name.log.
            var file = new RollingFileAppender
            {
                File = Path.Combine(folder, context.Name + ".log"),
                AppendToFile = true,
                RollingStyle = RollingFileAppender.RollingMode.Size,
                MaximumFileSize = "10MB",
                MaxSizeRollBackups = 5,
                StaticLogFileName = true,
                Encoding = new UTF8Encoding(false),
                Layout = layout
            };
            file.ActivateOptions();

            // Removing all appenders first means a second call replaces the output instead of
            // doubling every line.
            hierarchy.Root.RemoveAllAppenders();
            hierarchy.Root.AddAppender(console);
            hierarchy.Root.AddAppender(file);
            hierarchy.Root.Level = Level.Info;
            // Marking the repository configured and raising the change event makes existing
            // loggers use the new appenders and level.
            hierarchy.Configured = true;
            hierarchy.RaiseConfigurationChanged(EventArgs.Empty);
        }

        public static void SetLogLevelDebug(bool debug)
        {
            var hierarchy = (Hierarchy)LogManager.GetRepository(Assembly.GetCallingAssembly());
            // Passing false brings the level back to INFO, the level InitializeLog4net sets.
            hierarchy.Root.Level = debug ? Level.Debug : Level.Info;
            hierarchy.RaiseConfigurationChanged(EventArgs.Empty);
        }
    }
}
