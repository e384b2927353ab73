/*
 * Implements ILogger with method bodies that do nothing, so every message, value and exception
 * passed in is discarded.
 */
using log4net;
using System;
using System.Diagnostics;

namespace EVVETIA.SYMELOR.Logging
{
    public class DiagnosticsDebugLogger : ILogger
    {
        private ILog _logger;

        public DiagnosticsDebugLogger()
        {
            _logger = LogManager.GetLogger("Logger");
        }

        #region ILogger Members

        public void Info(string message)
        {
            // Just make away with the info
        }

        /// <summary>
        /// The format values are never applied, so a message whose placeholders do not match its
        /// values cannot throw here.
        /// </summary>
        public void Info(string message, params object[] values)
        {
            // Just make away with the info
        }

        public void Warn(string message)
        {
           
        }

        public void Warn(string message, params object[] values)
        {
            
        }

        public void Debug(string message, Exception e = null)
        {
            
        }

        public void Debug(string message, params object[] values)
        {
           
        }

        public void Error(string message, Exception e = null)
        {
           
        }

        #endregion
    }
}
