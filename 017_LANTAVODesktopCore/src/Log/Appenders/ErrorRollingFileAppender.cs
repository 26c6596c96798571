/*
 * A rolling file appender that passes only Error-level events, since the filter's minimum and
 * maximum are both Error. Each line carries timestamp, thread, level, logger and context, and a
 * new file is started per day, named by the date followed by Error.txt.
 */
using log4net.Appender;
using log4net.Core;
using log4net.Filter;
using log4net.Layout;

namespace LANTAVO.Desktop.Core.Log.Appenders
{
    internal class ErrorRollingFileAppender : RollingFileAppender
    {
        public ErrorRollingFileAppender()
        {
            File = "";
            AppendToFile = true;
            RollingStyle = RollingMode.Date;
            DatePattern = @"yyyy-MM-dd.'Error.txt'";
            StaticLogFileName = false;
            Layout = new PatternLayout("%d [%t] %-5p %c [%x]  - %m%n");
            AddFilter(new LevelRangeFilter {LevelMin = Level.Error, LevelMax = Level.Error});
        }
    }
}
