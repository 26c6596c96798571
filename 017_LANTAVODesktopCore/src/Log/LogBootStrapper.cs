/*
 * Configures the log4net root logger in code with a size-rolling text file, whose path depends on
 * the startup mode, plus an in-memory appender. The root level is set to Debug. Events logged
 * before Init runs do not reach these appenders.
 */
using log4net;
using log4net.Appender;
using log4net.Layout;
using log4net.Repository;
using log4net.Repository.Hierarchy;

namespace LANTAVO.Desktop.Core.Log
{
    public class LogBootStrapper
    {
        public static void Init()
        {
            Hierarchy hierarchy = (Hierarchy)LogManager.GetRepository();

            PatternLayout patternLayout = new PatternLayout();
            patternLayout.ConversionPattern = "%date [%thread] %-5level %logger - %message%newline";
            patternLayout.ActivateOptions();


            RollingFileAppender roller = new RollingFileAppender();
            // Each start overwrites the current log file instead of appending to it.
            roller.AppendToFile = false;
            if (ApplicationContext.Current.StartupMode == Enums.EnumStartupMode.Local)
            {
                roller.File = @"Logs\Eventlog.txt";
            }
            else
            {
                // Remote startups write under a folder named by the context's unique id, so each
                // id gets its own log file.
                roller.File = @"Logs\Remote\" + ApplicationContext.Current.UniqueId + @"\Eventlog.txt";
            }
            roller.Layout = patternLayout;
            roller.MaxSizeRollBackups = 5;
            roller.MaximumFileSize = "1GB";
            // A file reaching 1GB is rolled into numbered backups, and at most five backups are
            // kept.
            roller.RollingStyle = RollingFileAppender.RollingMode.Size;
            roller.StaticLogFileName = true;
            roller.ActivateOptions();
            hierarchy.Root.AddAppender(roller);

            MemoryAppender memory = new MemoryAppender();
            memory.ActivateOptions();
            hierarchy.Root.AddAppender(memory);

            // Debug level lets events at Debug and above reach both appenders.
            hierarchy.Root.Level = log4net.Core.Level.Debug;
            hierarchy.Configured = true;
        }
    }
}
