/*
 * A do-nothing ILogger that discards every call without touching log4net.
 */
using System;

namespace EVVETIA.SYMELOR.Logging
{
    public class NoLogger : ILogger
    {
        #region ILogger Members

        public void Info(string message)
        {
            
        }

        /// <summary>
        /// The values are not formatted, so a bad format string is ignored without error.
        /// </summary>
        public void Info(string message, params object[] values)
        {
            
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
