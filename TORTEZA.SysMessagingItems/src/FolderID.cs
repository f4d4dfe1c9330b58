using System;


namespace TORTEZA.SysMessagingItems
{
    /// <summary>
    /// Identifies a messaging folder by its entry ID; serializable like Folder, which holds it.
    /// </summary>
    [Serializable]
    public class FolderID
    {
        public string m_strEntryID;

        public FolderID()
        {
            // Empty rather than null until an entry ID is assigned.
            m_strEntryID = string.Empty;
        }
    }
}
