using System;
using log4net;

namespace TORTEZA.FAT32Reader
{
    /// <summary>
    /// Class FAT32Helper logs the errors and debug messages of the FAT32 reader.
    /// </summary>
    [Serializable]
    internal class FAT32Helper
    {
        /// <summary>
        /// These are static, so every FAT32Reader logs through the same logger and shares one
        /// helper.
        /// </summary>
        static ILog m_objLogFile;
        static FAT32Helper m_objHelper;

        /// <summary>
        /// Initializes a new instance of the FAT32Helper class.
        /// </summary>
        FAT32Helper()
        {
            // The logger is stored statically but assigned in this constructor, so it exists only
            // after the first GetInstance call.
            m_objLogFile = log4net.LogManager.GetLogger("FAT32 Reader");
        }

        /// <summary>
        /// Returns the object of the current class.
        /// </summary>
        internal static FAT32Helper GetInstance()
        {
            if (m_objHelper == null)
            {
                m_objHelper = new FAT32Helper();
            }

            return m_objHelper;
        }

        /// <summary>
        /// Logs the error.
        /// </summary>
        internal void LogError(Exception ex)
        {
            // The message and the stack trace are written as two separate error entries.
            m_objLogFile.Error(ex.Message);
            m_objLogFile.Error(ex.StackTrace);
        }

        /// <summary>
        /// Logs Debug Messages.
        /// </summary>
        internal void LogDebug(string p_strMessage)
        {
            m_objLogFile.Debug(p_strMessage);
        }
    }
}
