using System;

namespace TORTEZA.FileSystemItems
{
    /// <summary>
    /// Identifies a folder by its node number within the reader that found it.
    /// </summary>
    [Serializable]
    public class FolderID
    {
        public long FolderNodeNumber { get; set; }

        /// <summary>
        /// Names the reader whose numbering FolderNodeNumber follows.
        /// </summary>
        public string ReaderID { get; set; }
    }
}
