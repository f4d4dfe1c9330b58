/*
 * Bundles serializable state for a VMware reading session as plain fields with no behaviour.
 */
using System;
using System.Collections.Generic;

using TORTEZA.FileSystemItems;
using TORTEZA.VMwareCommonStructures;

namespace TORTEZA.VMwareCommonStructures
{
    [Serializable]
    class VMwareAppVariables
    {
        internal string m_strFilePath;
        /// <summary>
        /// Starts null, unlike the reader-partition list below, so it must be assigned before use.
        /// </summary>
        internal List<object> m_objFileSystemReaderLst=null;
        internal List<object> m_objPartInfoLst=null;
        // The partition each file system reader reads, in the readers' order.
        internal List<object> m_objReaderPartInfoLst = new List<object>();
        internal PartitionInfo m_objCurrentScanningPart = new PartitionInfo();
        internal SysFile m_objFileToPreview = null;
        internal string m_strReaderID;
        /// <summary>
        /// Starts as None, and the stop flag below starts as false.
        /// </summary>
        internal VMDKType m_VMDiskType = VMDKType.None;
        internal bool m_blStopScan = false;
        internal List<long> m_lngCurrentFileOffsets;
        internal Dictionary<string, object> m_dictFileIDToFileObjMap;
    }
}
