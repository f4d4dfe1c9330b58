using System;
using log4net;

namespace Reader_VHD
{
    /// <summary>
    /// Class VHDHelper is used to handle all 
    /// the methods related to any pre-requisite, 
    /// pre and post processing in VHD.
    /// </summary>
    [Serializable]
    internal class VHDHelper
    {
        static ILog m_objLogFile;
        static VHDHelper m_objHelper;

        /// <summary>
        /// Initializes a new instance of the VHDHelper class.
        /// </summary>
        VHDHelper()
        {
            // The logger is created in the constructor but stored in a static field, so it exists
            // only once GetInstance has been called.
            m_objLogFile = log4net.LogManager.GetLogger("VHD Reader");
        }

        /// <summary>
        /// Returns the object of the current class.
        /// </summary>
        /// <returns>Returns the object of the current class.</returns>
        internal static VHDHelper GetInstance()
        {

            // This lazy check has no lock, so two threads calling at the same moment could each
            // build an instance.
            if (m_objHelper == null)
            {
                m_objHelper = new VHDHelper();
            }

            return m_objHelper;
        }

        /// <summary>
        /// Logs the error.
        /// </summary>
        /// <param name="ex">The ex.</param>
        internal void LogError(Exception ex)
        {
            // The message and the stack trace go out as two separate error entries, so one failure
            // writes two log lines.
            m_objLogFile.Error(ex.Message);
            m_objLogFile.Error(ex.StackTrace);
        }

        /// <summary>
        /// Logs Debug Messages.
        /// </summary>
        /// <param name="p_strMessage">String Message.</param>
        internal void LogDebug(string p_strMessage)
        {
            m_objLogFile.Debug(p_strMessage);
        }
    }
}
