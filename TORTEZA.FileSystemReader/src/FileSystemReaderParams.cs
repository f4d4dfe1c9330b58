using System;

namespace TORTEZA.FileSystemReader
{
    /// <summary>
    /// What a file system reader is made from: the image, the reader's id, and the partition's
    /// offset, name and boot sector.
    /// </summary>
    [Serializable]
    public class FileSystemReaderParams
    {
        public string DriveFilePath { get; set; }

        public string ReaderID { get; set; }

        public long PartitionStartOffset { get; set; }

        public string PartitionName { get; set; }

        /// <summary>
        /// FileSystemReaderManager reads the type name at offset 82; a null block or one under 90
        /// bytes gets no reader.
        /// </summary>
        public byte[] BootSectorBlock { get; set; }
    }
}
