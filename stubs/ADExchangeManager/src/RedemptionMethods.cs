// STAND-IN: not Redemption, and no Exchange server is reached. Neither can be had here, so this
// class keeps the mailbox as folders and files under the writer's temp path: a logon makes the
// mailbox <temp path>/<server>/<account>, a folder is a directory, an item is a file holding the
// item binary-serialized. It stores what it is given and refuses what it cannot store.
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using TORTEZA.SysMessagingItems;
using TORTEZA.Writer;

namespace ADExchangeManager.ADExchangeManager.TORTEZAMailBox
{
    /// <summary>
    /// Stand-in mailbox on disk. A folder's id is its path in the mailbox: a folder is stored
    /// under the folder its m_parentFolderID names (empty for the mailbox root), and an item's
    /// entry id is the name of its file in its folder.
    /// </summary>
    public class RedemptionMethods
    {
        #region Fields

        private string m_strTempPath;
        // Null while not logged on.
        private string m_strMailboxPath;

        #endregion Fields

        #region Constructors

        public RedemptionMethods(string p_strTempPath)
        {
            m_strTempPath = p_strTempPath;
        }

        #endregion Constructors

        #region Methods

        public bool LogonExchangeMailbox(string p_SamAccountName, string p_ServerName)
        {
            if (String.IsNullOrEmpty(p_SamAccountName) || String.IsNullOrEmpty(p_ServerName))
            {
                return false;
            }
            try
            {
                string strMailboxPath = Path.Combine(m_strTempPath, p_ServerName, p_SamAccountName);
                Directory.CreateDirectory(strMailboxPath);
                m_strMailboxPath = strMailboxPath;
                return true;
            }
            catch (IOException)
            {
                return false;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
        }

        /// <summary>
        /// Stores the folder under its parent; false when not logged on, when the mailbox holds
        /// no such parent, or when the name cannot be a folder name.
        /// </summary>
        public bool AddFolder(Folder p_objFolder)
        {
            string strFolderPath = GetFolderPath(p_objFolder);
            if (strFolderPath == null || !Directory.Exists(Path.GetDirectoryName(strFolderPath)))
            {
                return false;
            }
            Directory.CreateDirectory(strFolderPath);
            return true;
        }

        /// <summary>
        /// Stores the item in the folder as a file and fills in its entry id; false when not logged
        /// on, when the mailbox holds no such folder, or when the item cannot be serialized.
        /// </summary>
        public bool addItem(Folder p_objFolder, object p_objItem, ref ItemInfo p_objInfo)
        {
            string strFolderPath = GetFolderPath(p_objFolder);
            if (strFolderPath == null || !Directory.Exists(strFolderPath) || p_objItem == null)
            {
                return false;
            }
            byte[] arrItem;
            try
            {
                using (MemoryStream objStream = new MemoryStream())
                {
                    new BinaryFormatter().Serialize(objStream, p_objItem);
                    arrItem = objStream.ToArray();
                }
            }
            catch (SerializationException)
            {
                return false;
            }
            string strEntryID = Guid.NewGuid().ToString("N");
            File.WriteAllBytes(Path.Combine(strFolderPath, strEntryID), arrItem);
            p_objInfo.EntryID = strEntryID;
            return true;
        }

        /// <summary>
        /// Logs off; what was stored stays in the mailbox.
        /// </summary>
        public void Release()
        {
            m_strMailboxPath = null;
        }

        /// <summary>
        /// The folder's directory: its name under the folder its parent id names; null when not
        /// logged on or when the name cannot be a folder name.
        /// </summary>
        private string GetFolderPath(Folder p_objFolder)
        {
            if (m_strMailboxPath == null || p_objFolder == null || String.IsNullOrEmpty(p_objFolder.m_strFolderName)
                || p_objFolder.m_strFolderName.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
            {
                return null;
            }
            return Path.Combine(m_strMailboxPath, p_objFolder.m_parentFolderID ?? String.Empty, p_objFolder.m_strFolderName);
        }

        #endregion Methods
    }
}
