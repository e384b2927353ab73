/*
 * Sends ILogger calls to the log4net logger named "Logger", which the constructor fetches once.
 * The single-string Info and Warn pass the text through unchanged. The other overloads prefix the
 * current local time and a level tag, then either format the message with the given values or
 * append the exception message.
 */
using log4net;
using System;
using System.Diagnostics;

namespace EVVETIA.SYMELOR.Logging
{
    public class Log4NetLogger : ILogger
    {
        private ILog _logger;

        public Log4NetLogger()
        {
            _logger = LogManager.GetLogger("Logger");
        }

        #region ILogger Members

        public void Info(string message)
        {
            if (_logger != null)
                _logger.Info(message);
        }

        public void Info(string message, params object[] values)
        {
            // string.Format throws FormatException when the message has more placeholders than
            // values. For example, "{0} of {1}" with values 3 and 5 logs "time:INFO 3 of 5".
            if (_logger != null)
                _logger.Info(string.Format("{0}:INFO {1}",
                                System.DateTime.Now,
                                string.Format(message, values)));
        }

        public void Warn(string message)
        {
            if (_logger != null)
                _logger.Warn(message);
        }

        public void Warn(string message, params object[] values)
        {
            if (_logger != null)
                _logger.Warn(string.Format("{0}:WARN {1}",
                                System.DateTime.Now,
                                string.Format(message, values)));
        }

        public void Debug(string message, Exception e = null)
        {
            // The exception message is appended with no separator, and "*" marks a missing
            // exception. For example, Debug("load", null) logs "time:DEBUG load*".
            if (_logger != null)
                _logger.Debug(string.Format("{0}:DEBUG {1}",
                                System.DateTime.Now,
                                message + ((e == null) ? "*" : e.Message)));
        }

        public void Debug(string message, params object[] values)
        {
            if (_logger != null)
                _logger.Debug(string.Format("{0}:DEBUG {1}",
                                System.DateTime.Now,
                                string.Format(message, values)));
        }

        public void Error(string message, Exception e = null)
        {
            if (_logger != null)
                _logger.Error(string.Format("{0}:ERROR {1}",
                                System.DateTime.Now,
                                message + ((e == null) ? "*" : e.Message)));
        }

        #endregion
    }
}
