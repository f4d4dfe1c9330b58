using System;

namespace TORTEZA.FileSystemItems
{
    /// <summary>
    /// A folder found by a file system reader.
    /// </summary>
    [Serializable]
    public class SysFolder
    {
        public string Name { get; set; }

        public DateTime Created { get; set; }

        public DateTime Modified { get; set; }

        public DateTime LastAccess { get; set; }

        public bool Deleted { get; set; }

        public FolderID FolderID { get; set; }

        /// <summary>
        /// A bare long, unlike FolderID, so it carries no reader ID of its own.
        /// </summary>
        public long ParentFolderID { get; set; }

        public string FolderPath { get; set; }
    }
}
