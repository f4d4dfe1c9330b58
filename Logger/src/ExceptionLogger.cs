using System;
using log4net;

namespace Logger
{
    /// <summary>
    /// Writes the readers' and writers' errors and notes through log4net, under the logger named
    /// by the constructor (the assembly's default logger when the name is empty).
    /// </summary>
    [Serializable]
    public class ExceptionLogger
    {
        /// <summary>
        /// NonSerialized, so after deserialization the field is null and Log fetches the logger
        /// again by the stored name.
        /// </summary>
        [NonSerialized]
        private ILog m_objLog;
        private string m_strLoggerName;

        public ExceptionLogger(string p_strLoggerName)
        {
            // A null or empty name falls back to the logger named "Logger".
            m_strLoggerName = string.IsNullOrEmpty(p_strLoggerName) ? "Logger" : p_strLoggerName;
        }

        private ILog Log
        {
            get
            {
                if (m_objLog == null)
                {
                    m_objLog = LogManager.GetLogger(m_strLoggerName);
                }
                return m_objLog;
            }
        }

        public void LogError(string p_strClass, string p_strMethod, Exception p_objException)
        {
            // p_objException must not be null, since its Message is read here; passing it on lets
            // log4net record its stack trace.
            Log.Error(p_strClass + "." + p_strMethod + ": " + p_objException.Message, p_objException);
        }

        public void LogError(string p_strClass, string p_strMethod, string p_strText)
        {
            Log.Error(p_strClass + "." + p_strMethod + ": " + p_strText);
        }

        public void LogInformation(string p_strText)
        {
            Log.Info(p_strText);
        }
    }
}
