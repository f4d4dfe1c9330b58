using TORTEZA.FileSystemItems;
using System;
namespace Reader_VHD
{
    /// <summary>
    /// Class used to store the VHD variables which have been used in almost all the files.
    /// </summary>
    [Serializable]
    internal class VHDAppVariables
    {
        /// <summary>
        /// The numeric values are fixed on purpose, so a disk type number read from the image can
        /// be cast straight to this enum.
        /// </summary>
        internal enum VHDtype { Fixed = 2, Dynamic = 3 }
        internal string m_strFilePath;
        internal string m_strReaderID;
        internal SysFile m_objFileToPreview;                                   
        /// <summary>
        /// The raw byte buffers keep their header field widths: eight bytes for offsets and four
        /// for sizes and counts.
        /// </summary>
        internal byte[] m_TableOffset = new byte[8];
        /// <summary>
        /// After byte reversal this holds the block size in bytes; m_BlockSizeInSectors is that
        /// value / 512, e.g. 2,097,152 gives 4096.
        /// </summary>
        internal byte[] m_BlockSize = new byte[4];
        internal int m_BlockSizeInBytes;
        internal int m_BlockSizeInSectors;
        internal byte[] m_DataOffset = new byte[8];
        internal byte[] m_MaxTableEntries = new byte[4];
        internal VHDtype m_fileType;
        /// <summary>
        /// Taken from only the low four bytes of m_TableOffset.
        /// </summary>
        internal int m_BATStartOffset;
        /// <summary>
        /// File position of the first block's data; a dynamic image's MBR is read from there.
        /// </summary>
        internal long m_LBATOffset;
        internal PartitionInfo[] m_Partitions;
        /// <summary>
        /// Its file system type steers offset mapping; Scan sets it per partition.
        /// </summary>
        internal PartitionInfo m_objPartition;
        internal bool m_blStopScan;
        /// <summary>
        /// Set while Scan runs: only then are found files' offsets mapped through the block table,
        /// so files raised again (GetAllFiles) keep the offsets mapped once.
        /// </summary>
        internal bool m_blScanning;

        public VHDAppVariables()
        {

        }
    }
}
