/*
 * Wraps two named log4net loggers in static methods: warnings, errors and fatal entries go to the
 * ErrorAppender logger, and debug and info entries go to the DebugAppender logger. The static
 * constructor runs before the first call to any of these methods, so log4net has already read
 * l4n.config from the application base folder when anything is logged.
 */
using log4net;
using System;
using System.IO;
using log4net.Config;

namespace EVMETOR.DataImportSevice
{
    public static class Logger
    {
        //若要添加日志则必须在log4配置文件中添加相应的记录器（logger）
        public static readonly ILog _errorlogger;//错误日志
        public static readonly ILog _debugLogger;//调试日志
        static Logger()
        {
            _errorlogger = LogManager.GetLogger("ErrorAppender");
            _debugLogger = LogManager.GetLogger("DebugAppender");
            //read the config file using the full path including file name
            var xmlconfig = new FileInfo(Path.Combine(AppDomain.CurrentDomain.SetupInformation.ApplicationBase, "l4n.config"));
            // ConfigureAndWatch reloads the settings whenever the file changes, so levels and
            // appenders can be adjusted without restarting the process.
            XmlConfigurator.ConfigureAndWatch(xmlconfig);
        }

        public static void Warn(string msg, Exception ex = null)
        {
            _errorlogger.Warn(msg, ex);
        }

        public static void Error(string msg, Exception ex = null)
        {
            _errorlogger.Error(msg, ex);
        }

        public static void Error(Exception ex, string msg = "")
        {
            _errorlogger.Error(msg, ex);
        }

        public static void Fatal(Exception ex, string msg = "")
        {
            _errorlogger.Fatal(msg, ex);
        }

        public static void Debug(string msg, Exception ex = null)
        {
            _debugLogger.Debug(msg, ex);
        }

        public static void Info(string msg)
        {
            _debugLogger.Info(msg);
        }
    }
}
