using System;
using System.Collections.Generic;
using TORTEZA.FileSystemItems;
using TORTEZA.FileSystemReader;

namespace TORTEZA.FAT32Reader
{
    /// <summary>
    /// The state of a FAT32 reader: the partition's geometry and the scan's maps. It is what a
    /// saved scan holds.
    /// </summary>
    [Serializable]
    internal class FAT32AppVariables
    {
        #region Partition
        /// <summary>
        /// This is a long byte offset of the partition on the device, despite the int prefix. Every
        /// buffer read adds it to a partition-relative offset.
        /// </summary>
        internal string m_strPartitionName;
        internal long m_intPartitionOffset;
        internal byte[] m_btBootSectorBlock;
        internal string m_strReaderID;
        #endregion

        #region Geometry
        internal short m_shrtBytesPerSector;
        internal byte m_btSectorsPerCluster;
        internal int m_intBytesPerCluster;
        internal int m_intNoOfReservedSectors;
        internal byte m_btNoOfFATs;
        internal int m_intSectorsPerFAT;
        internal int m_intRootDirFirstCluster;
        internal long m_lngRootDirOffset;
        internal int m_intMFTStartOffset;
        internal int m_intTotalMFTEntries;
        internal int m_intNoOfMFTEntries;
        #endregion

        #region Scan
        internal SCAN_FILTER m_stScanFilter;
        /// <summary>
        /// Only the reader's constructors set this to false. Because it is saved with the rest of
        /// the state, a stopped or restored scan keeps it set.
        /// </summary>
        internal bool m_blStopScan;
        internal bool m_blDataExceedInNextCluster;
        /// <summary>
        /// Keyed by the file's FileNodeNumber written as a decimal string.
        /// </summary>
        internal Dictionary<string, object> m_dictFileIDToFileObjMap;
        /// <summary>
        /// Keyed by the folder's FolderNodeNumber cast to int.
        /// </summary>
        internal Dictionary<int, SysFolder> m_dictFolderIDToFolderObjMap;
        /// <summary>
        /// Keyed by sector number. A folder's own node number maps to its children, and a parent id
        /// maps to the items filed under it.
        /// </summary>
        internal Dictionary<long, List<object>> m_dictFolderToSubObjectsMap;
        internal Queue<SysFolder> m_objSubDirectories;
        #endregion

        /// <summary>
        /// Every field starts at its default. FAT32Reader's constructors or a restored scan fill
        /// them in.
        /// </summary>
        public FAT32AppVariables()
        {

        }
    }
}
