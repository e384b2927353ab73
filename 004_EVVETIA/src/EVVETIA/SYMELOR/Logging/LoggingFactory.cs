/*
 * Holds one process-wide ILogger. GetLogger returns null until some Initialize overload has run.
 */
using log4net;
using log4net.Config;

namespace EVVETIA.SYMELOR.Logging
{
    public static class LoggingFactory
    {
        private static ILogger _loggerAdapter;

        public static void Initialize()
        {
            // Loads log4net settings from the application's XML configuration before the
            // Log4NetLogger is created.
            XmlConfigurator.Configure();
            Initialize(new Log4NetLogger());
        }

        public static void Initialize(ILogger adapter)
        {
            _loggerAdapter = adapter;
        }

        public static void Reset()
        {
            Initialize();
            // Reset always reinstalls a Log4NetLogger, even if a different adapter was set before.
            _loggerAdapter.Info("Logger has been reset with new configuration");
        }


        public static ILogger GetLogger()
        {
            return _loggerAdapter;
        }
    }
}
