/*
 * Holds one mailbox folder's identity, name, parent link and flags as public fields, marked
 * serializable; three constructors fill different subsets of those fields, and none sets the path
 * or folder type.
 */
using System;


namespace TORTEZA.SysMessagingItems
{
    [Serializable]
    public class Folder
    {
        public string m_strMailboxName;
        public string m_strFolderName;
        public string m_parentFolderID;
        public string m_folderPath;
        public FolderID m_objFolderID;
        public FolderType m_FolderType;
        public bool m_isSystemFolder;

        /// <summary>
        /// Only the three name strings become empty; the path, ID, type and system flag keep their
        /// defaults.
        /// </summary>
        public Folder() 
        {
            m_strMailboxName = string.Empty;
            m_strFolderName = string.Empty;
            m_parentFolderID = string.Empty;
        }

        /// <summary>
        /// Leaves the system-folder flag false, the bool default.
        /// </summary>
        public Folder(FolderID p_objFolderID, string p_strMailboxName, string p_parentFolderID, string p_strFolderName)
        {
            m_objFolderID = p_objFolderID;
            m_strMailboxName = p_strMailboxName;
            m_parentFolderID = p_parentFolderID;
            m_strFolderName = p_strFolderName;
        }

        public Folder(FolderID p_objFolderID, string p_strMailboxName, string p_parentFolderID, string p_strFolderName, bool p_isSystemFolder)
        {
            m_objFolderID = p_objFolderID;
            m_strMailboxName = p_strMailboxName;
            m_parentFolderID = p_parentFolderID;
            m_strFolderName = p_strFolderName;
            m_isSystemFolder = p_isSystemFolder;
        }
    }
}
