/*
 * Implements a mailbox writer that hands folder creation, item writes, mailbox logon and release
 * to a RedemptionMethods helper built from a temp path. Each item write is stamped with this
 * writer's GUID and reported to subscribers through a success or failure event. Exceptions during
 * an item write are written to a shared logger and turn into a false result.
 */
using System;
using TORTEZA.Writer.IMailboxWriter;
using TORTEZA.Writer;
using ADExchangeManager.ADExchangeManager.TORTEZAMailBox;
using Logger;
namespace TORTEZA.ExchangeWriter
{
    class ExchangeWriter : IMailboxWriter
    {
        /// <summary>
        /// Static, so all writer instances write to this one logger.
        /// </summary>
        public static ExceptionLogger m_objLogFile = new ExceptionLogger("");        
        private RedemptionMethods m_redemptionMethods;
        public event ExportDriveFull OnExportDriveFull;
        public event ExportFailure OnExportFailure;
        public event ExportSuccess OnExportSuccess;
        /// <summary>
        /// Set once per instance in the constructor; copied into each ItemInfo as ReaderID and
        /// returned by GetWriterID.
        /// </summary>
        internal Guid m_writerGUID;

        private string m_tempPath;
        internal ExchangeWriter(string p_tempPath)
        {
            m_writerGUID = System.Guid.NewGuid();
            m_tempPath = p_tempPath;
            m_redemptionMethods = new RedemptionMethods(p_tempPath);
        }

        public bool AddFolder(TORTEZA.SysMessagingItems.Folder p_objFolder)
        {
            return m_redemptionMethods.AddFolder(p_objFolder);
        }

        public bool AddItem(TORTEZA.SysMessagingItems.Folder p_objFolder, TORTEZA.Writer.CreateParams p_objParams)
        {
            bool blnResult = false;
            try
            {
                // A null folder or null params makes the method return false without raising
                // either event.
                if (p_objFolder != null && p_objParams != null)                
                {
                    TORTEZA.Writer.ItemInfo objInfo;
                    objInfo = new TORTEZA.Writer.ItemInfo();
                    objInfo.ReaderID = m_writerGUID.ToString();
                    // objInfo is passed by ref, so the event handlers receive it after addItem has
                    // had the chance to change it.
                    if (m_redemptionMethods.addItem(p_objFolder, p_objParams.objGenericMsgItem, ref objInfo))
                    {
                        
                        blnResult = true;
                        RaiseOnExportSuccess(objInfo);
                    }
                    else
                    {
                        // An exception thrown inside the try skips both events; it is only logged
                        // and returns false.
                        RaiseOnExportFailure(objInfo);
                    }
                 }
            }
            catch (Exception objException)
            {
                // Message and stack trace go in as two separate log entries under the same class
                // and method names.
                m_objLogFile.LogError("ExchangeWriter", "AddItem", objException.Message);
                m_objLogFile.LogError("ExchangeWriter", "AddItem", objException.StackTrace);
                return false;
            }
            return blnResult;
        }

        public System.Guid GetWriterID()
        {
            return m_writerGUID;
        }

        public void RaiseOnExportDriveFull()
        {
            // Raising is skipped when no handler is subscribed.
            if (OnExportDriveFull != null)
            OnExportDriveFull();
        }

        public void RaiseOnExportFailure(TORTEZA.Writer.ItemInfo p_Info)
        {
            if (OnExportFailure != null)
            OnExportFailure(p_Info);
        }

        public void RaiseOnExportSuccess(TORTEZA.Writer.ItemInfo p_Info)
        {
            if (OnExportSuccess != null)
            OnExportSuccess(p_Info);
        }

        public void Release()
        {
            m_redemptionMethods.Release();
        }

        internal bool LogonExchangeMailbox(string p_SamAccountName, string p_ServerName)
        {
            return m_redemptionMethods.LogonExchangeMailbox(p_SamAccountName, p_ServerName);
        }

        /// <summary>
        /// The body is empty, so this class never raises onExportFileNameChanged.
        /// </summary>
        public void RaiseOnFileNameChanged(ExportFileInfo p_objEptFileInfo)
        {
        }

        public event ExportFileNameChanged onExportFileNameChanged;
    }

    internal static class Constants
    {
        public class General
        {
        }

        public class ExchangeExceptions : Exception
        {
        }

    }

}
