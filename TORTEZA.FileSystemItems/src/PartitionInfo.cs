using System;

namespace TORTEZA.FileSystemItems
{
    /// <summary>
    /// A partition of a disk image: its file system, label, size and offset.
    /// </summary>
    [Serializable]
    public class PartitionInfo
    {
        /// <summary>
        /// Only NTFS and FAT32 can be recorded, since FileSystemType holds just these two.
        /// </summary>
        public FileSystemType FileSystemType { get; set; }

        public string PartitionLabel { get; set; }

        public long TotalSpace { get; set; }

        public long Offset { get; set; }
    }
}
