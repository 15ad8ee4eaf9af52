// Stand-in for the maker's Logger library: hands each entry on to log4net
// (<name>.log in the program's folder, and the console when logToConsole is set).
using System;
using System.IO;
using System.Reflection;
using log4net.Appender;
using log4net.Core;
using log4net.Layout;
using log4net.Repository.Hierarchy;

namespace Logger
{
    public interface ILog
    {
        void Info(string message);
        void Error(Exception exception);
        void Error(string message, Exception exception);
    }

    public class Logger : ILog
    {
        private readonly log4net.ILog log;

        public Logger(string name, bool logToConsole)
        {
            Hierarchy hierarchy = (Hierarchy)log4net.LogManager.GetRepository(Assembly.GetExecutingAssembly());
            log4net.Repository.Hierarchy.Logger logger = (log4net.Repository.Hierarchy.Logger)hierarchy.GetLogger(name);

            PatternLayout layout = new PatternLayout("%date %-5level %message%newline%exception");
            layout.ActivateOptions();

            FileAppender fileAppender = new FileAppender
            {
                File = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name + ".log"),
                AppendToFile = true,
                Layout = layout
            };
            fileAppender.ActivateOptions();
            logger.AddAppender(fileAppender);

            if (logToConsole)
            {
                ConsoleAppender consoleAppender = new ConsoleAppender { Layout = layout };
                consoleAppender.ActivateOptions();
                logger.AddAppender(consoleAppender);
            }

            logger.Level = Level.All;
            hierarchy.Configured = true;

            log = log4net.LogManager.GetLogger(Assembly.GetExecutingAssembly(), name);
        }

        public void Info(string message)
        {
            log.Info(message);
        }

        public void Error(Exception exception)
        {
            log.Error(exception.Message, exception);
        }

        public void Error(string message, Exception exception)
        {
            log.Error(message, exception);
        }
    }
}
