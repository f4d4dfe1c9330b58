/*
 * Lazily creates one shared helper that writes errors and debug messages to the log4net logger
 * named VMwareReader.
 */
using System;
using log4net;

namespace TORTEZA.VMwareCommonStructures
{
    [Serializable]
    class VMwareHelper
    {
        static ILog m_objLogFile;
        private static VMwareHelper m_objHelper = null;

        private VMwareHelper()
        {
            // The static logger is set in the instance constructor, so it exists only after the
            // first GetInstance call.
            m_objLogFile = LogManager.GetLogger("VMwareReader");
        }

        internal static VMwareHelper GetInstance()
        {
            if (m_objHelper == null)
                m_objHelper = new VMwareHelper();
            return m_objHelper;
        }

        internal void LogError(Exception ex)
        {
            // An error is written as two separate entries: the message, then the stack trace.
            m_objLogFile.Error(ex.Message);
            m_objLogFile.Error(ex.StackTrace);
        }

        internal void LogDebug(string p_strMessage)
        {
            m_objLogFile.Debug(p_strMessage);
        }
    }
}
