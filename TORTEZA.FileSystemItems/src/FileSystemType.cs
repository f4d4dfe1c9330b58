using System;

namespace TORTEZA.FileSystemItems
{
    /// <summary>
    /// File system found on a partition.
    /// </summary>
    [Serializable]
    public enum FileSystemType
    {
        /// <summary>
        /// Implicit values are NTFS = 0 and FAT32 = 1; reordering changes the numbers serialized
        /// objects hold.
        /// </summary>
        NTFS,
        FAT32
    }
}
