using System;

namespace TORTEZA.FileSystemItems
{
    /// <summary>
    /// Identifies a file by its node number and the folder that holds it.
    /// </summary>
    [Serializable]
    public class FileID
    {
        public long FileNodeNumber { get; set; }

        /// <summary>
        /// Its FolderID also carries ReaderID, naming the reader that numbered the folder.
        /// </summary>
        public FolderID ParentFolderID { get; set; }
    }
}
