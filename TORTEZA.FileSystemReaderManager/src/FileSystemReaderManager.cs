using System;
using System.Text;
using TORTEZA.FAT32Reader;
using TORTEZA.FileSystemReader;

namespace TORTEZA.FileSystemReaderManager
{
    /// <summary>
    /// Picks the file system reader for a partition from the boot sector its params carry.
    /// </summary>
    [Serializable]
    public class FileSystemReaderManager
    {
        #region Public Methods

        /// <summary>
        /// Returns the reader made by the factory of the partition's file system (FAT32), or null
        /// where no reader is held for it.
        /// </summary>
        public IFileSystemReader GetFileSystemReader(FileSystemReaderParams p_objFSReaderParams)
        {
            IFileSystemReaderFactory objFactory = null;
            // A null block, or one under 90 bytes, skips the check: bytes 82 to 89 are read, and
            // GetString would throw past the end.
            byte[] btBootSector = p_objFSReaderParams.BootSectorBlock;

            // A FAT32 boot sector names its file system type at offset 82.
            if (btBootSector != null && btBootSector.Length >= 90 &&
                Encoding.ASCII.GetString(btBootSector, 82, 8).StartsWith("FAT32", StringComparison.Ordinal))
            {
                objFactory = new FAT32ReaderFactory();
            }

            // Null for NTFS and every other type, not an exception; callers must check it.
            return objFactory == null ? null : objFactory.CreateInstance(p_objFSReaderParams);
        }

        #endregion
    }
}
