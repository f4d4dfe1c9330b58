/*
 * Presents a VMware virtual disk as a storage reader. The parameter constructor opens the disk
 * through a VMReaderManager from the factory, reads the MBR partition table and creates a file
 * system reader for each partition whose file system is recognized. Those readers call back into
 * this class to find disk positions and read buffers; when the manager's type name contains
 * MonolithicSparse, each offset is mapped through the grain table into the extent file, and other
 * disks use offsets as given. Found files and folders go on to this object's event subscribers,
 * and found files are kept in FileIDToFileObjMap so GetAllFiles can raise them again. State lives
 * in m_objAppVar and in the shared StreamObjects and VMStreamObjects, which the constructor or
 * GetAllFiles sets up and Scan points at the current partition's reader.
 */
using TORTEZA;
using TORTEZA.DiskReader;
using TORTEZA.FileSystemItems;
using TORTEZA.FileSystemReader;
using TORTEZA.FileSystemReaderManager;
using TORTEZA.Storage;
using TORTEZA.VMReader;
using TORTEZA.VMwareCommon;
using TORTEZA.VMwareCommonStructures;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace TORTEZA.VMWareReader
{
    /// <summary>
    /// Serializable because each partition reader's event handlers are bound to methods of this
    /// object, so BinaryFormatter writes this object along with the reader list in Serialize. The
    /// three outward delegate fields are NonSerialized, so subscribers of this reader are not
    /// written with it.
    /// </summary>
    [Serializable]
    public class VMwareReader : IStorageReader
    {
        #region Members

        /// <summary>
        /// Instance from VMwareHelper.GetInstance, used here only to write debug lines and log
        /// exceptions.
        /// </summary>
        private TORTEZA.VMwareCommonStructures.VMwareHelper m_objHelper = null;
        /// <summary>
        /// Holds every value the properties below wrap, plus the stop flag and the per-reader
        /// partition list. Each constructor creates it first, since every property dereferences it
        /// and would throw while it is null.
        /// </summary>
        private TORTEZA.VMwareCommonStructures.VMwareAppVariables m_objAppVar = null;
        /// <summary>
        /// Taken from the scan parameters at the start of each Scan call.
        /// </summary>
        private SCAN_FILTER m_objScanFilter = null;
        private FileSystemReaderParams m_objFSReaderParams = null;

        /// <summary>
        /// Subscribers of eFileFound. It stays null until someone subscribes, so every call site
        /// checks it first. f_objFSReader_eFileFoundEvent also skips its offset mapping while it is
        /// null.
        /// </summary>
        [NonSerialized]
        private FileFound m_delFileFound;
        /// <summary>
        /// Subscribers of eFolderFound, reached only through f_objFSReader_eFolderFoundEvent.
        /// </summary>
        [NonSerialized]
        private FolderFound m_delFolderFound;
        [NonSerialized]
        private UpdateProgress m_delUpdatePercent;

        #endregion

        #region Properties

        /// <summary>
        /// Each property below only reads or writes a field of m_objAppVar, so the reader's state
        /// lives in that one object.
        /// </summary>
        public string ReaderID
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return m_objAppVar.m_strReaderID; }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set { m_objAppVar.m_strReaderID = value; }
        }

        /// <summary>
        /// Keyed by the file node number as a string. It is filled by
        /// f_objFSReader_eFileFoundEvent, which keeps the first file per key, and GetAllFiles
        /// raises its files again.
        /// </summary>
        public Dictionary<string, object> FileIDToFileObjMap
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return m_objAppVar.m_dictFileIDToFileObjMap; }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set { m_objAppVar.m_dictFileIDToFileObjMap = value; }
        }

        /// <summary>
        /// Path given to the parameter constructor and left as given there; GetAllFiles may replace
        /// it with the first extent's path.
        /// </summary>
        public string FilePath
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return m_objAppVar.m_strFilePath; }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set { m_objAppVar.m_strFilePath = value; }
        }

        /// <summary>
        /// One file system reader per MBR slot whose file system the manager recognized, in slot
        /// order. Entries are cast to IFileSystemReader wherever they are iterated, and this list
        /// is all that Serialize writes.
        /// </summary>
        public List<object> FileSystemReaderLst
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return m_objAppVar.m_objFileSystemReaderLst; }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set { m_objAppVar.m_objFileSystemReaderLst = value; }
        }

        /// <summary>
        /// All MBR slots read by InitializeFileSystemReaders, empty slots included, so an index
        /// here is the slot number.
        /// </summary>
        public List<object> PartInfoLst
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return m_objAppVar.m_objPartInfoLst; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { m_objAppVar.m_objPartInfoLst = value; }
        }

        /// <summary>
        /// Partition whose reader is scanning now. The grain lookups in the buffer, offset and
        /// file-found callbacks start from its start sector, so Scan sets it before each
        /// NormalScan.
        /// </summary>
        public TORTEZA.VMwareCommonStructures.PartitionInfo CurrentScanningPart
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return m_objAppVar.m_objCurrentScanningPart; }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set { m_objAppVar.m_objCurrentScanningPart = value; }
        }

        /// <summary>
        /// Partition-relative offsets recorded by f_objFSReader_eGetActualOffset between two found
        /// files. f_objFSReader_eFileFoundEvent takes its entries as run starts and then clears it.
        /// </summary>
        public List<long> CurrentFileOffsets
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return m_objAppVar.m_lngCurrentFileOffsets; }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set { m_objAppVar.m_lngCurrentFileOffsets = value; }
        }

        public TORTEZA.FileSystemItems.SysFile FileToPreview
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return m_objAppVar.m_objFileToPreview; }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set { m_objAppVar.m_objFileToPreview = value; }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Builds an empty reader: no disk is opened, FilePath and both lists are null, and no
        /// partition reader exists. Methods that iterate the lists need them set first, for example
        /// the reader list by DeSerialize.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public VMwareReader()
        {
            m_objHelper = VMwareCommonStructures.VMwareHelper.GetInstance();
            m_objAppVar = new VMwareCommonStructures.VMwareAppVariables();
            FilePath = null;
            FileSystemReaderLst = null;
            PartInfoLst = null;
            ReaderID = Guid.NewGuid().ToString();
        }

        /// <summary>
        /// Opens the disk named in the parameters, reads its partition table and builds the
        /// partition readers. It writes the new ReaderID and, when an extent is found, the extent
        /// file's path back into the caller's parameter object. If the factory returns null, the
        /// constructor logs and returns with empty lists, no readers and the shared stream objects
        /// untouched.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public VMwareReader(FileSystemReaderParams p_objFSReaderParams)
        {
            m_objHelper = VMwareCommonStructures.VMwareHelper.GetInstance();
            m_objAppVar = new VMwareCommonStructures.VMwareAppVariables();
            m_objAppVar.m_blStopScan = false;
            FilePath = p_objFSReaderParams.DriveFilePath;
            ReaderID = Guid.NewGuid().ToString();
            p_objFSReaderParams.ReaderID = ReaderID;
            FileSystemReaderLst = new List<object>();
            PartInfoLst = new List<object>();
            CurrentFileOffsets = new List<long>();
            FileIDToFileObjMap = new Dictionary<string, object>();
            IDiskReaderFactory l_objVMReaderFactory = new VMReaderFactory();
            VMwareCommon.InstanceParams l_objIP = new VMwareCommon.InstanceParams();
            // A .vmdk path is cut back to its folder for the factory, e.g. C:\VMs\disk.vmdk
            // becomes C:\VMs; any other path is passed as is. The path must hold a directory
            // separator; otherwise LastIndexOf gives -1 and Substring throws.
            if (p_objFSReaderParams.DriveFilePath.EndsWith(".vmdk", StringComparison.OrdinalIgnoreCase))
            {
                l_objIP.m_DiskLocationOrInfo = p_objFSReaderParams.DriveFilePath.Substring(0, p_objFSReaderParams.DriveFilePath.LastIndexOf(Path.DirectorySeparatorChar));
            }
            else
            {
                l_objIP.m_DiskLocationOrInfo = p_objFSReaderParams.DriveFilePath;
            }
            l_objIP.m_Key = "VMREADER-LICENSE-KEY-PLACEHOLDER";
            IDiskReader l_objDiskReader = l_objVMReaderFactory.CreateInstance(l_objIP);
            if (l_objDiskReader != null)
                m_objHelper.LogDebug("VMDK Type : " + l_objDiskReader.GetType().ToString());
            else
            {
                m_objHelper.LogDebug("VMDK reader null...!!!");
                return;
            }
            // The cast throws InvalidCastException if the factory returns any other IDiskReader
            // type.
            VMReaderManager l_objVmReaderMgr = (VMReaderManager)l_objDiskReader;
            ArrayList l_objExtArr = l_objVmReaderMgr.GetVMExtents();
            // Only the first extent is used; with no extents the parameter path stays as given.
            if (l_objExtArr != null && l_objExtArr.Count > 0)
            {
                VMExtent l_objExt = (VMExtent)l_objExtArr[0];
                if (p_objFSReaderParams.DriveFilePath.EndsWith(".vmdk", StringComparison.OrdinalIgnoreCase))
                {
                    p_objFSReaderParams.DriveFilePath = p_objFSReaderParams.DriveFilePath.Substring(0, p_objFSReaderParams.DriveFilePath.LastIndexOf(Path.DirectorySeparatorChar));
                }
                // The parameter path becomes the folder plus the first extent's file name. For
                // example, C:\VMs\disk.vmdk with extent disk-flat.vmdk becomes
                // C:\VMs\disk-flat.vmdk, while FilePath keeps the original.
                p_objFSReaderParams.DriveFilePath = p_objFSReaderParams.DriveFilePath + Path.DirectorySeparatorChar + l_objExt.FileName;
            }
            // Order matters here. The stream on the extent file and the registered manager must
            // exist before InitializeFileSystemReaders, which reads the MBR through the manager
            // and reads boot sectors and grain tables through StreamObjects.
            VMwareCommonStructures.StreamObjects.CreateInstance(p_objFSReaderParams.DriveFilePath);
            VMwareCommonStructures.VMStreamObjects.CreateInstance();
            VMwareCommonStructures.VMStreamObjects.SetVMReaderMgr(l_objVmReaderMgr);
            InitializeFileSystemReaders(p_objFSReaderParams);
        }

        #endregion

        #region IStorageReader Members

        /// <summary>
        /// Sets the stop flag first; Scan checks it between partitions, and the file-found callback
        /// checks it per run and per grain. It then asks every partition reader to stop. An
        /// exception from one reader is logged and ends the loop, so readers after it are not
        /// asked.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void StopScan()
        {
            if (m_objAppVar != null)
            {
                m_objAppVar.m_blStopScan = true;
                try
                {
                    foreach (IFileSystemReader l_objReader in FileSystemReaderLst)
                    {
                        l_objReader.StopScan();
                    }
                }
                catch (Exception ex)
                {
                    m_objHelper.LogError(ex);
                }
            }
        }
        
        /// <summary>
        /// Asks each partition reader in order and returns the first non-null result; an empty
        /// array counts as found and stops the search. Returns null when no reader answers or the
        /// reader list is null.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public SysFile[] GetFiles(FileID[] p_objFileIDs)
        {
            SysFile[] l_objFiles = null;
            if (FileSystemReaderLst != null)
            {
                foreach (IFileSystemReader l_objFSReader in FileSystemReaderLst)
                {
                    l_objFiles = l_objFSReader.ReadFileNodes(p_objFileIDs);
                    if (l_objFiles != null)
                        break;
                }
            }
            return l_objFiles;
        }

        /// <summary>
        /// Finds the first reader that returns a non-null object array for the folder, then raises
        /// eFileFound for each file in it; folders in the array are skipped. Returns true in every
        /// case, including when no reader knows the folder. The reader list must not be null.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool GetFolderFiles(FolderID p_objFolderID)
        {
            object[] l_objFolderObjs = null;
            SysFile l_objFile = null;

            foreach (IFileSystemReader l_objFSReader in FileSystemReaderLst)
            {
                l_objFolderObjs = l_objFSReader.GetFolderObjects(p_objFolderID);
                if (l_objFolderObjs != null)
                    break;
            }
            if (l_objFolderObjs != null)
            {
                foreach (object l_obj in l_objFolderObjs)
                {
                    if (l_obj != null)
                    {
                        // These are exact type tests, so subclasses of SysFile other than EDBFile
                        // are skipped. The cast below relies on EDBFile being a SysFile.
                        if (l_obj.GetType() == typeof(SysFile) || l_obj.GetType() == typeof(EDBFile))
                        {
                            l_objFile = (SysFile)l_obj;
                            if (m_delFileFound != null)
                                m_delFileFound(l_objFile);
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Reopens the disk from FilePath and reattaches the shared stream objects. It then raises
        /// eFileFound for every file recorded in FileIDToFileObjMap, in dictionary enumeration
        /// order, without asking the partition readers.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void GetAllFiles()
        {
            IDiskReaderFactory l_objVMReaderFactory = new VMReaderFactory();
            VMwareCommon.InstanceParams l_objIP = new VMwareCommon.InstanceParams();
            // Same folder rule as the constructor: a .vmdk path becomes its folder for the
            // factory.
            if (FilePath.EndsWith(".vmdk", StringComparison.OrdinalIgnoreCase))
            {
                l_objIP.m_DiskLocationOrInfo = FilePath.Substring(0, FilePath.LastIndexOf(Path.DirectorySeparatorChar));
            }
            else
            {
                l_objIP.m_DiskLocationOrInfo = FilePath;
            }
            l_objIP.m_Key = "VMREADER-LICENSE-KEY-PLACEHOLDER";
            IDiskReader l_objDiskReader = l_objVMReaderFactory.CreateInstance(l_objIP);
            VMReaderManager l_objVmReaderMgr = (VMReaderManager)l_objDiskReader;
            // FilePath is resolved to the first extent only when it is not an existing file, and
            // the new path is kept in FilePath for later calls. In that case a null manager ends
            // the call before any stream is replaced.
            if (!File.Exists(FilePath))
            {
                if (l_objVmReaderMgr == null)
                    return;
                ArrayList l_objExtArr = l_objVmReaderMgr.GetVMExtents();
                if (l_objExtArr != null && l_objExtArr.Count > 0)
                {
                    VMExtent l_objExt = (VMExtent)l_objExtArr[0];
                    if (FilePath.EndsWith(".vmdk", StringComparison.OrdinalIgnoreCase))
                    {
                        FilePath = FilePath.Substring(0, FilePath.LastIndexOf(Path.DirectorySeparatorChar));
                    }
                    FilePath = FilePath + Path.DirectorySeparatorChar + l_objExt.FileName;
                }
            }
            // These replace the stream and manager the constructor registered.
            VMwareCommonStructures.StreamObjects.CreateInstance(FilePath);
            VMwareCommonStructures.VMStreamObjects.CreateInstance();
            VMwareCommonStructures.VMStreamObjects.SetVMReaderMgr(l_objVmReaderMgr);

            SysFile l_objFile = null;
            // Each value must be a SysFile or the cast throws; a null value is passed to
            // subscribers as it is.
            if (FileIDToFileObjMap != null)
            {
                foreach (string strKey in FileIDToFileObjMap.Keys)
                {
                    l_objFile = (SysFile)FileIDToFileObjMap[strKey];
                    if (m_delFileFound != null)
                        m_delFileFound(l_objFile);
                    l_objFile = null;
                }
            }
            l_objFile = null;
        }
        
        /// <summary>
        /// Turns the MBR slots into partition descriptions, skipping slots whose start sector is 0.
        /// Offset and TotalSpace are in sectors, not bytes.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public TORTEZA.FileSystemItems.PartitionInfo[] GetPartitions()
        {
            List<TORTEZA.FileSystemItems.PartitionInfo> l_objPartLst = new List<TORTEZA.FileSystemItems.PartitionInfo>();
            for (int l_intPartIdx = 0; l_intPartIdx < PartInfoLst.Count; l_intPartIdx++)
            {
                VMwareCommonStructures.PartitionInfo l_objPartInfo = (VMwareCommonStructures.PartitionInfo)PartInfoLst[l_intPartIdx];
                if (l_objPartInfo.PartStartOff.Sectors == 0)
                    continue;
                TORTEZA.FileSystemItems.PartitionInfo l_objPartition = new TORTEZA.FileSystemItems.PartitionInfo();
                // Only the NTFS and FAT32 type bytes set FileSystemType; any other type byte
                // leaves the default of a new PartitionInfo.
                if (l_objPartInfo.driveType == (int)TORTEZA.SysDiskItems.PartType.NTFS)
                    l_objPartition.FileSystemType = FileSystemType.NTFS;
                if (l_objPartInfo.driveType == (int)TORTEZA.SysDiskItems.PartType.FAT32)
                    l_objPartition.FileSystemType = FileSystemType.FAT32;
                // Labels use the slot index, so gaps remain. For example, slots 0 and 2 in use
                // give Partition0 and Partition2, the same names InitializeFileSystemReaders gives
                // their readers.
                l_objPartition.PartitionLabel = "Partition" + l_intPartIdx;
                l_objPartition.Offset = l_objPartInfo.PartStartOff.Sectors;
                l_objPartition.TotalSpace = l_objPartInfo.PartSize.Sectors;
                l_objPartLst.Add(l_objPartition);
            }
            return l_objPartLst.ToArray();
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void GetRootDirectoryFiles()
        {
        }
        
        /// <summary>
        /// Returns null when no reader returns objects for the folder. Otherwise it returns a list,
        /// possibly empty, of the entries whose exact type is SysFolder.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public List<SysFolder> GetSubFolders(FolderID p_objFolderID)
        {
            List<SysFolder> l_objFolderLst = null;
            object[] l_objFolderObjs = null;
            SysFolder l_objFolder = null;

            foreach (IFileSystemReader l_objFSReader in FileSystemReaderLst)
            {
                l_objFolderObjs = l_objFSReader.GetFolderObjects(p_objFolderID);
                if (l_objFolderObjs != null)
                    break;
            }
            if (l_objFolderObjs != null)
            {
                if (l_objFolderLst == null) l_objFolderLst = new List<SysFolder>();
                foreach (object l_obj in l_objFolderObjs)
                {
                    l_objFolder = null;
                    if (l_obj != null && l_obj.GetType() == typeof(SysFolder))
                    {
                        l_objFolder = (SysFolder)l_obj;
                        l_objFolderLst.Add(l_objFolder);
                    }
                }
            }
            return l_objFolderLst;
        }
        
        /// <summary>
        /// Scans each partition reader in turn and returns true if any NormalScan reported true.
        /// Readers are paired by index with m_objReaderPartInfoLst, which
        /// InitializeFileSystemReaders fills in step with the reader list, so a reader without a
        /// matching entry makes the index throw. The stop flag is read only between partitions.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Scan(FSReaderScanParams p_objScanParams)
        {
            bool l_blResult = false;
            m_objScanFilter = p_objScanParams.ScanFilter;
            int l_intReaderIdx = 0;
            foreach (IFileSystemReader l_objFSReader in FileSystemReaderLst)
            {
                if (m_objAppVar.m_blStopScan) break;
                CurrentScanningPart = (VMwareCommonStructures.PartitionInfo)m_objAppVar.m_objReaderPartInfoLst[l_intReaderIdx];
                // Registers the reader whose PartitionOffset the offset and buffer callbacks
                // subtract. It must be set before NormalScan starts calling them.
                VMwareCommonStructures.StreamObjects.SetFileSysReader(l_objFSReader);
                if (l_objFSReader.NormalScan(p_objScanParams))
                    l_blResult = true;
                l_intReaderIdx++;
            }
            return l_blResult;
        }
        
        /// <summary>
        /// Raises eFileFound for files in the given folders that pass the time filter and the name
        /// filter. Nothing happens when the parameters or the folder list are null, or when From is
        /// DateTime.MinValue or DateTime.MaxValue, even with FilterType none.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Search(SearchReaderParams p_objSearchReaderParams)
        {
            object[] l_objFiles = null;
            DateTime l_objFileTime = DateTime.MinValue;
            SysFile l_objSysFile = null;
            EDBFile l_objEdbFile = null;
            if (p_objSearchReaderParams == null || p_objSearchReaderParams.FoldersToSearch == null
                || p_objSearchReaderParams.From.Equals(DateTime.MinValue) || p_objSearchReaderParams.From.Equals(DateTime.MaxValue))
                return;
            try
            {
                foreach (SysFolder l_objFolder in p_objSearchReaderParams.FoldersToSearch)
                {
                    try
                    {
                        l_objFiles = null;
                        // As in GetFolderFiles, the first reader returning non-null objects for
                        // the folder answers for it.
                        foreach (IFileSystemReader l_objFSReader in FileSystemReaderLst)
                        {
                            l_objFiles = l_objFSReader.GetFolderObjects(l_objFolder.FolderID);
                            if (l_objFiles != null)
                                break;
                        }
                        if (l_objFiles != null && l_objFiles.Length > 0)
                        {
                            foreach (object l_objFile in l_objFiles)
                            {
                                try
                                {
                                    if (l_objFile != null && l_objFile.GetType() == typeof(SysFile))
                                    {
                                        l_objSysFile = (SysFile)l_objFile;
                                        // FilterType is matched by its ToString name, ignoring
                                        // case. The name none skips the time test, while created,
                                        // modified and lastaccess pick which timestamp is
                                        // compared.
                                        if (!p_objSearchReaderParams.FilterType.ToString().Equals("none", StringComparison.OrdinalIgnoreCase))
                                        {
                                            if (p_objSearchReaderParams.FilterType.ToString().Equals("created", StringComparison.OrdinalIgnoreCase))
                                                l_objFileTime = l_objSysFile.Created;
                                            else if (p_objSearchReaderParams.FilterType.ToString().Equals("modified", StringComparison.OrdinalIgnoreCase))
                                                l_objFileTime = l_objSysFile.Modified;
                                            else if (p_objSearchReaderParams.FilterType.ToString().Equals("lastaccess", StringComparison.OrdinalIgnoreCase))
                                                l_objFileTime = l_objSysFile.LastAccess;

                                            // Both bounds of the time range are inclusive.
                                            if (l_objFileTime >= p_objSearchReaderParams.From && l_objFileTime <= p_objSearchReaderParams.To)
                                            {
                                                // Name matching is a case-insensitive substring
                                                // test, e.g. the text report matches Q1_Report.docx.
                                                // An empty TextToSearch passes every file, while a
                                                // non-empty text never matches a file with an empty
                                                // name.
                                                if (!string.IsNullOrEmpty(l_objSysFile.Name) && !string.IsNullOrEmpty(p_objSearchReaderParams.TextToSearch))
                                                {
                                                    if (l_objSysFile.Name.ToLower().Contains(p_objSearchReaderParams.TextToSearch.ToLower()))
                                                    {
                                                        if (m_delFileFound != null)
                                                            m_delFileFound(l_objSysFile);
                                                    }
                                                }
                                                else if (string.IsNullOrEmpty(p_objSearchReaderParams.TextToSearch))
                                                {
                                                    if (m_delFileFound != null)
                                                        m_delFileFound(l_objSysFile);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            if (!string.IsNullOrEmpty(l_objSysFile.Name) && !string.IsNullOrEmpty(p_objSearchReaderParams.TextToSearch))
                                            {
                                                if (l_objSysFile.Name.ToLower().Contains(p_objSearchReaderParams.TextToSearch.ToLower()))
                                                {
                                                    if (m_delFileFound != null)
                                                        m_delFileFound(l_objSysFile);
                                                }
                                            }
                                            else if (string.IsNullOrEmpty(p_objSearchReaderParams.TextToSearch))
                                            {
                                                if (m_delFileFound != null)
                                                    m_delFileFound(l_objSysFile);
                                            }
                                        }
                                    }
                                    else if (l_objFile != null && l_objFile.GetType() == typeof(EDBFile))
                                    {
                                        // Same time and name filtering as the SysFile branch,
                                        // applied to the EDBFile's own fields.
                                        l_objEdbFile = (EDBFile)l_objFile;
                                        if (!p_objSearchReaderParams.FilterType.ToString().Equals("none", StringComparison.OrdinalIgnoreCase))
                                        {
                                            if (p_objSearchReaderParams.FilterType.ToString().Equals("created", StringComparison.OrdinalIgnoreCase))
                                                l_objFileTime = l_objEdbFile.Created;
                                            else if (p_objSearchReaderParams.FilterType.ToString().Equals("modified", StringComparison.OrdinalIgnoreCase))
                                                l_objFileTime = l_objEdbFile.Modified;
                                            else if (p_objSearchReaderParams.FilterType.ToString().Equals("lastaccess", StringComparison.OrdinalIgnoreCase))
                                                l_objFileTime = l_objEdbFile.LastAccess;

                                            if (l_objFileTime >= p_objSearchReaderParams.From && l_objFileTime <= p_objSearchReaderParams.To)
                                            {
                                                if (!string.IsNullOrEmpty(l_objEdbFile.Name) && !string.IsNullOrEmpty(p_objSearchReaderParams.TextToSearch))
                                                {
                                                    if (l_objEdbFile.Name.ToLower().Contains(p_objSearchReaderParams.TextToSearch.ToLower()))
                                                    {
                                                        if (m_delFileFound != null)
                                                            m_delFileFound(l_objEdbFile);
                                                    }
                                                }
                                                else if (string.IsNullOrEmpty(p_objSearchReaderParams.TextToSearch))
                                                {
                                                    if (m_delFileFound != null)
                                                        m_delFileFound(l_objEdbFile);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            if (!string.IsNullOrEmpty(l_objEdbFile.Name) && !string.IsNullOrEmpty(p_objSearchReaderParams.TextToSearch))
                                            {
                                                if (l_objEdbFile.Name.ToLower().Contains(p_objSearchReaderParams.TextToSearch.ToLower()))
                                                {
                                                    if (m_delFileFound != null)
                                                        m_delFileFound(l_objEdbFile);
                                                }
                                            }
                                            else if (string.IsNullOrEmpty(p_objSearchReaderParams.TextToSearch))
                                            {
                                                if (m_delFileFound != null)
                                                    m_delFileFound(l_objEdbFile);
                                            }
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // A failure on one file is logged and the loop moves on to the
                                    // next file.
                                    m_objHelper.LogDebug("Exception iterating File Collection..!!!");
                                    LogError(ex);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failure on one folder is logged and the next folder is searched.
                        m_objHelper.LogDebug("Exception iterating Folder Collection..!!!");
                        LogError(ex);
                    }
                }
            }
            catch (Exception ex)
            {
                LogError(ex);
            }
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Reads the boot sector block at the given byte offset through StreamObjects, in the file
        /// that stream was opened on.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private byte[] GetBootSectorBlock(long p_lngOffset)
        {
            return StreamObjects.GetBootSector(p_lngOffset);
        }

        /// <summary>
        /// Reads the four primary MBR entries, records every slot in PartInfoLst and, for each slot
        /// with a non-zero start sector, asks the file system reader manager for a reader over that
        /// partition. Recognized readers get this object's four callbacks and are added to the
        /// reader list together with their slot's partition info. An exception is logged and stops
        /// the remaining slots, but readers added before it stay.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void InitializeFileSystemReaders(FileSystemReaderParams p_objReaderParams)
        {
            MemoryStream l_objMemoryStream = null;
            BinaryReader l_objBinaryReader = null;
            IFileSystemReader l_objFSReader = null;
            FileSystemReaderManager.FileSystemReaderManager l_objFSReaderMgr = null;
            byte[] l_objMBRSect = null;
            UInt64 l_ui64Offset = 0;

            try
            {
                VMStreamObjects.GetVMReaderMgr().GetMBR(out l_objMBRSect);
                l_objMemoryStream = new MemoryStream(l_objMBRSect);
                l_objBinaryReader = new BinaryReader(l_objMemoryStream);
                // The partition table starts at byte 446 of the MBR sector.
                l_objMemoryStream.Position = 446;// 0x1BE;
                l_objFSReaderMgr = new FileSystemReaderManager.FileSystemReaderManager();
                // Each 16-byte entry holds the boot flag, start head, start sector and start
                // cylinder bytes, then the type byte and three skipped end-address bytes. After
                // those come the start sector and the sector count as little-endian 32-bit values.
                for (int l_intPartIdx = 0; l_intPartIdx < 4; l_intPartIdx++)
                {
                    TORTEZA.VMwareCommonStructures.PartitionInfo l_objPartInfo = new VMwareCommonStructures.PartitionInfo();
                    l_objPartInfo.BootIndicator = l_objBinaryReader.ReadByte();
                    l_objPartInfo.StartHead = l_objBinaryReader.ReadByte();
                    l_objPartInfo.StartSector = l_objBinaryReader.ReadByte();
                    l_objPartInfo.StartCylinder = l_objBinaryReader.ReadByte();
                    l_objPartInfo.driveType = l_objBinaryReader.ReadByte();
                    l_objBinaryReader.BaseStream.Position += 3;
                    l_objPartInfo.PartStartOff.Sectors = l_objBinaryReader.ReadUInt32();
                    l_objPartInfo.PartSize.Sectors = l_objBinaryReader.ReadUInt32();
                    // Added before the empty-slot test, so there is one entry per slot read, empty
                    // or not.
                    PartInfoLst.Add(l_objPartInfo);
                    if (l_objPartInfo.PartStartOff.Sectors != 0)
                    {
                        // The disk type is chosen by the manager's type name. A name containing
                        // MonolithicSparse is mapped through its grain table; any other is treated
                        // as flat.
                        if (VMStreamObjects.GetVMReaderMgr().GetType().ToString().Contains("MonolithicSparse"))
                        {
                            int l_iGrainOff = 0;
                            int l_i32Idx = 0;
                            Int64 l_intTableOff = 0;
                            // Maps the partition's virtual byte offset, its start sector times
                            // 512, to a grain-table position and an offset inside the grain.
                            l_i32Idx = VMStreamObjects.GetVMReaderMgr().virtualOffToGrainPos((l_objPartInfo.PartStartOff.Sectors) * 512L, out l_iGrainOff);
                            // The position returned is added to the first grain table entry's file
                            // offset as a byte offset into the extent file.
                            l_intTableOff = VMStreamObjects.GetVMReaderMgr().m_FirstGrainEntry.EntryFileOffset + l_i32Idx;
                            StreamObjects.GetBinReader().BaseStream.Position = l_intTableOff;
                            // The 32-bit table entry gives the grain's start sector in the extent
                            // file.
                            l_intTableOff = StreamObjects.GetBinReader().ReadUInt32();
                            // This is the byte offset in the extent file. For example, a grain at
                            // sector 4096 with in-grain offset 2048 gives 4096*512 + 2048 =
                            // 2099200.
                            l_ui64Offset = (UInt64)(l_intTableOff * 512 + l_iGrainOff);
                        }
                        else
                        {
                            // On flat disks the offset is simply the start sector times 512, e.g.
                            // start sector 2048 gives byte offset 1048576.
                            l_ui64Offset = l_objPartInfo.PartStartOff.Sectors * 512UL;
                        }
                        // The same parameter object is overwritten for each slot, so the manager
                        // must take these values while GetFileSystemReader runs.
                        p_objReaderParams.BootSectorBlock = GetBootSectorBlock((Int64)l_ui64Offset);
                        p_objReaderParams.PartitionStartOffset = (long)l_ui64Offset;
                        p_objReaderParams.PartitionName = "Partition" + l_intPartIdx;

                        // Returns null for a partition whose file system the manager does not
                        // recognize, and that slot then gets no reader.
                        l_objFSReader = l_objFSReaderMgr.GetFileSystemReader(p_objReaderParams);
                        if (l_objFSReader != null)
                        {
                            m_objHelper.LogDebug(l_objFSReader.GetType().ToString());
                            // The reader reports found files and folders through these callbacks
                            // and reads disk data through the buffer and offset callbacks, so its
                            // offsets pass through this class's grain mapping.
                            l_objFSReader.eFileFoundEvent += new DelFileFound(f_objFSReader_eFileFoundEvent);
                            l_objFSReader.eFolderFoundEvent += new DelFolderFound(f_objFSReader_eFolderFoundEvent);
                            l_objFSReader.eGetBufferEvent += new DelGetBuffer(f_objFSReader_eGetBufferEvent);
                            l_objFSReader.eGetActualOffset += new DelGetActualOffset(f_objFSReader_eGetActualOffset);
                            if (l_objFSReader != null)
                            {
                                // A reader already in the list is not added twice, and the
                                // partition info is added only with it, which keeps both lists
                                // index-aligned for Scan.
                                if (FileSystemReaderLst != null && !FileSystemReaderLst.Contains(l_objFSReader))
                                {
                                    FileSystemReaderLst.Add(l_objFSReader);
                                    m_objAppVar.m_objReaderPartInfoLst.Add(l_objPartInfo);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogError(ex);
            }
        }

        /// <summary>
        /// Called by a partition reader to turn an offset into a position in the disk file. It
        /// first records the offset relative to the current reader's partition for the next found
        /// file. On sparse disks the result comes from the grain table, while other disks get the
        /// offset back unchanged.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private Int64 f_objFSReader_eGetActualOffset(Int64 p_lngOffset)
        {
            int l_intGrainOff = 0;
            int l_i32Idx = 0;
            long l_intTableOff = 0;
            long l_i64RealoffToUse = 0;
            CurrentFileOffsets.Add(p_lngOffset - StreamObjects.GetFileSysReader().PartitionOffset);

            if (VMStreamObjects.GetVMReaderMgr().GetType().ToString().Contains("MonolithicSparse"))
            {
                // Locates the grain-table position for the current partition's start; this becomes
                // the base for the lookup below.
                l_i32Idx = VMStreamObjects.GetVMReaderMgr().virtualOffToGrainPos((long)(CurrentScanningPart.PartStartOff.SectToBytes), out l_intGrainOff);
                l_i64RealoffToUse = l_i32Idx + VMStreamObjects.GetVMReaderMgr().m_FirstGrainEntry.EntryFileOffset;

                // The requested offset is made partition-relative and mapped, and its position is
                // added to the partition's table base.
                p_lngOffset -= StreamObjects.GetFileSysReader().PartitionOffset;
                l_i32Idx = VMStreamObjects.GetVMReaderMgr().virtualOffToGrainPos(p_lngOffset, out l_intGrainOff);
                l_intTableOff = l_i64RealoffToUse + l_i32Idx;
                StreamObjects.GetBinReader().BaseStream.Position = l_intTableOff;
                l_intTableOff = StreamObjects.GetBinReader().ReadUInt32();
                // The result is the grain's start sector times 512 plus the in-grain offset of the
                // requested offset.
                return l_intTableOff * 512 + l_intGrainOff;
            }
            return p_lngOffset;
        }

        /// <summary>
        /// Writes only the reader list with BinaryFormatter, replacing any existing file. Because
        /// the readers' event handlers point at this object, the formatter also writes this
        /// object's serializable fields. Returns false for an empty path or on any exception, which
        /// is logged, and the stream is closed in every case.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Serialize(string p_filePath)
        {
            Stream l_objStream = null;
            try
            {
                BinaryFormatter l_objBinFormatter = new BinaryFormatter();
                if (string.IsNullOrEmpty(p_filePath))
                    return false;
                l_objStream = File.Open(p_filePath, FileMode.Create);
                l_objBinFormatter.Serialize(l_objStream, m_objAppVar.m_objFileSystemReaderLst);
                return true;
            }
            catch (Exception ex)
            {
                LogError(ex);
                return false;
            }
            finally
            {
                if (l_objStream != null)
                    l_objStream.Close();
            }
        }

        /// <summary>
        /// Replaces the reader list with the one read from the file. Returns false for an empty or
        /// missing path or on any exception. The list is assigned only after Deserialize returns,
        /// so a rejected type leaves the current list in place. m_objReaderPartInfoLst and the
        /// shared stream objects are not restored.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool DeSerialize(string p_filePath)
        {
            Stream l_objStream = null;
            try
            {
                BinaryFormatter l_objBinFormatter = new BinaryFormatter();
                // Set before Deserialize so that every type name in the stream goes through
                // BindToType.
                l_objBinFormatter.Binder = new ScanTypeBinder();
                if (string.IsNullOrEmpty(p_filePath))
                    return false;
                if (!File.Exists(p_filePath))
                    return false;
                l_objStream = File.Open(p_filePath, FileMode.Open);
                m_objAppVar.m_objFileSystemReaderLst = (List<object>)l_objBinFormatter.Deserialize(l_objStream);
                return true;
            }
            catch (Exception ex)
            {
                LogError(ex);
                return false;
            }
            finally
            {
                if (l_objStream != null)
                    l_objStream.Close();
            }
        }

        /// <summary>
        /// Reads p_lngSize bytes for a partition reader at the disk position the offset maps to,
        /// using the same grain lookup as f_objFSReader_eGetActualOffset on sparse disks. It
        /// returns the number of bytes in the buffer, or 0 when none came back. The size is cast to
        /// int before the read.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        int f_objFSReader_eGetBufferEvent(out byte[] p_btBuffer, long p_lngOffset, long p_lngSize)
        {
            int l_iRet = 0;
            ulong l_ui64Offset = 0;
            int l_intGrainOff = 0;
            int l_i32Idx = 0;
            long l_intTableOff = 0;
            long l_i64RealoffToUse = 0;
            p_btBuffer = null;
            if (VMStreamObjects.GetVMReaderMgr().GetType().ToString().Contains("MonolithicSparse"))
            {
                l_i32Idx = VMStreamObjects.GetVMReaderMgr().virtualOffToGrainPos((long)(CurrentScanningPart.PartStartOff.SectToBytes), out l_intGrainOff);
                l_i64RealoffToUse = l_i32Idx + VMStreamObjects.GetVMReaderMgr().m_FirstGrainEntry.EntryFileOffset;

                p_lngOffset -= StreamObjects.GetFileSysReader().PartitionOffset;
                l_i32Idx = VMStreamObjects.GetVMReaderMgr().virtualOffToGrainPos(p_lngOffset, out l_intGrainOff);
                l_intTableOff = l_i64RealoffToUse + l_i32Idx;
                StreamObjects.GetBinReader().BaseStream.Position = l_intTableOff;
                l_intTableOff = StreamObjects.GetBinReader().ReadUInt32();
                l_ui64Offset = (ulong)(l_intTableOff * 512 + l_intGrainOff);
            }
            else
                l_ui64Offset = (ulong)p_lngOffset;
            VMStreamObjects.GetVMReaderMgr().getBuffer((Int64)l_ui64Offset, (int)p_lngSize, out p_btBuffer);
            if(p_btBuffer !=null)
                l_iRet = p_btBuffer.Length;
            return l_iRet;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void LogError(Exception p_objEx)
        {
            m_objHelper.LogError(p_objEx);
        }

        /// <summary>
        /// Forwards each found folder unchanged to eFolderFound subscribers.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        void f_objFSReader_eFolderFoundEvent(SysFolder p_objFolder)
        {
            if (m_delFolderFound != null)
                m_delFolderFound(p_objFolder);
        }

        /// <summary>
        /// Runs when a partition reader finds a file. When there are subscribers, it rebuilds the
        /// file's offset and size lists on sparse disks by mapping each run through the grain
        /// table, sets the file's stream and raises eFileFound. The file is then recorded in
        /// FileIDToFileObjMap and CurrentFileOffsets is cleared. With no subscriber, the file is
        /// recorded with the offsets its reader gave.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        void f_objFSReader_eFileFoundEvent(SysFile p_objFile)
        {
            UInt64 l_ui64Offset = 0;
            int l_intGrainOff = -1;
            int l_i32Idx = 0;
            Int64 l_lngTotalSize = 0;
            Int64 l_intTableOffRead = 0;
            long l_i64RealoffToUse = 0;
            long l_lngGrainEnd = 0;
            int l_intSizeInGrain = 0;
            uint l_SecondEntry = 0;
            UInt64 l_ui64SecondOffset = 0;
            long l_Fillsize = 0;
            if (m_delFileFound != null)
            {
                if (CurrentFileOffsets.Count > p_objFile.Offsets.Count)
                {
                    for (int l_Iter = (CurrentFileOffsets.Count - 1) - p_objFile.Offsets.Count; l_Iter >= p_objFile.Offsets.Count; l_Iter--)
                    {
                        CurrentFileOffsets.Remove(CurrentFileOffsets[l_Iter]);
                    }
                }
                // For a one-run file with several recorded offsets, the earliest is dropped, so
                // index 0, used as the run's start below, is a later lookup.
                if (p_objFile.Offsets.Count == 1 && CurrentFileOffsets.Count > 1)
                {
                    CurrentFileOffsets.Remove(CurrentFileOffsets[0]);
                }

                if (VMStreamObjects.GetVMReaderMgr().GetType().ToString().Contains("MonolithicSparse"))
                {
                    // Each run the FAT32 reader gave (its start in CurrentFileOffsets) is mapped grain by grain.
                    List<long> l_lstRunSizes = new List<long>(p_objFile.Sizes);
                    // Offsets and sizes are rebuilt from scratch; the run sizes were copied first
                    // because the original list is cleared here.
                    p_objFile.Offsets.Clear();
                    p_objFile.Sizes.Clear();
                    l_lngTotalSize = 0;
                    // l_lngTotalSize counts bytes mapped across all runs, so each run covers the
                    // range from l_lngRunStart up to l_lngRunEnd in that count. A stop between
                    // runs breaks out and still raises the file with the part mapped so far.
                    for (int l_intOffItr = 0; l_intOffItr < l_lstRunSizes.Count; l_intOffItr++)
                    {
                        if (m_objAppVar.m_blStopScan)
                            break;

                        long l_lngRunStart = l_lngTotalSize, l_lngRunEnd = l_lngTotalSize + l_lstRunSizes[l_intOffItr];
                        while (l_lngTotalSize < l_lngRunEnd)
                        {
                            // A stop inside a run returns at once: the file is not raised or
                            // recorded in the map, and CurrentFileOffsets is not cleared.
                            if (m_objAppVar.m_blStopScan)
                                return;

                            // The virtual offset looked up is the partition start in bytes, plus
                            // the run's recorded start, plus the bytes already mapped in this run.
                            l_i32Idx = VMStreamObjects.GetVMReaderMgr().virtualOffToGrainPos((long)(CurrentScanningPart.PartStartOff.SectToBytes) + CurrentFileOffsets[l_intOffItr] + l_lngTotalSize - l_lngRunStart, out l_intGrainOff);
                            // The whole virtual offset is looked up here, unlike in the buffer and
                            // offset callbacks, so the position is added straight to the first
                            // grain entry's file offset.
                            l_i64RealoffToUse = l_i32Idx + VMStreamObjects.GetVMReaderMgr().m_FirstGrainEntry.EntryFileOffset;
                            StreamObjects.GetBinReader().BaseStream.Position = l_i64RealoffToUse;
                            l_intTableOffRead = StreamObjects.GetBinReader().ReadUInt32();

                            // l_ui64Offset is where this piece starts in the extent file, and
                            // l_lngGrainEnd is the end of its grain.
                            l_ui64Offset = (UInt64)(l_intTableOffRead * 512 + l_intGrainOff);
                            l_lngGrainEnd = (l_intTableOffRead * 512) + VMStreamObjects.GetVMReaderMgr().m_iGrainSize;
                            // Both sides share the grain's start plus the grain size, so the test
                            // holds exactly when the in-grain offset is zero or more.
                            if (l_lngGrainEnd <= (long)(l_ui64Offset) + VMStreamObjects.GetVMReaderMgr().m_iGrainSize)
                            {
                                // Bytes taken from this grain are whichever is less of what is
                                // left in the grain and what is left in the run. For example,
                                // grain size 65536, in-grain offset 4096 and 200000 bytes left in
                                // the run give 61440.
                                l_intSizeInGrain = (int)Math.Min(l_lngGrainEnd - (long)(l_ui64Offset), l_lngRunEnd - l_lngTotalSize);
                                p_objFile.Offsets.Add((long)l_ui64Offset);
                                p_objFile.Sizes.Add(l_intSizeInGrain);
                                l_lngTotalSize += l_intSizeInGrain;

                                l_Fillsize = VMStreamObjects.GetVMReaderMgr().m_iGrainSize - l_intSizeInGrain;
                                // With less than a full grain left in the run, the next pass looks
                                // that part up again instead of reading the neighbouring table
                                // entry.
                                if (l_lngRunEnd - l_lngTotalSize < VMStreamObjects.GetVMReaderMgr().m_iGrainSize)
                                    continue;

                                // Otherwise the table entry four bytes on is read as the grain
                                // that follows, and that grain is taken whole. Continuing the
                                // example, 138560 bytes remain, so the next grain adds 65536 and
                                // leaves 73024 for the next pass.
                                StreamObjects.GetBinReader().BaseStream.Position = l_i64RealoffToUse + 4;
                                l_SecondEntry = StreamObjects.GetBinReader().ReadUInt32();
                                l_ui64SecondOffset = (UInt64)l_SecondEntry * 512;

                                l_lngGrainEnd = (l_SecondEntry * 512L) + VMStreamObjects.GetVMReaderMgr().m_iGrainSize;
                                l_ui64Offset = l_ui64SecondOffset;
                                // Since l_ui64Offset is the second grain's start, l_Fillsize here
                                // equals the grain size.
                                l_Fillsize = (int)(l_lngGrainEnd - (long)(l_ui64Offset));

                                p_objFile.Offsets.Add((long)l_ui64SecondOffset);
                                if (l_Fillsize == VMStreamObjects.GetVMReaderMgr().m_iGrainSize)
                                {
                                    p_objFile.Sizes.Add(l_Fillsize);
                                    l_lngTotalSize += l_Fillsize;
                                }
                                else
                                {
                                    p_objFile.Sizes.Add(l_Fillsize - l_intSizeInGrain);
                                    l_lngTotalSize += l_Fillsize - l_intSizeInGrain;
                                }
                            }
                            else
                            {
                                // Reached only for a negative in-grain offset, and each pass then
                                // advances the count by one grain.
                                if (0 != l_lngTotalSize)
                                {
                                    p_objFile.Offsets.Add((long)l_ui64Offset);
                                    p_objFile.Sizes.Add(VMStreamObjects.GetVMReaderMgr().m_iGrainSize);
                                }
                                if (0 == l_lngTotalSize)
                                {
                                    p_objFile.Sizes.Add(VMStreamObjects.GetVMReaderMgr().m_iGrainSize);
                                }
                                l_lngTotalSize += VMStreamObjects.GetVMReaderMgr().m_iGrainSize;
                            }
                        }
                    }
                }

                // Sets the stream the file's data is read from before subscribers see the file.
                p_objFile.VMReaderStream = StreamObjects.GetVMStmReader();
                m_delFileFound(p_objFile);
            }

            // Only the first file seen for a node number is kept.
            if (!FileIDToFileObjMap.ContainsKey(p_objFile.FileID.FileNodeNumber.ToString()))
                FileIDToFileObjMap.Add(p_objFile.FileID.FileNodeNumber.ToString(), p_objFile);

            // Cleared so that offsets recorded from now on belong to the next found file.
            CurrentFileOffsets.Clear();
        }

        /// <summary>
        /// Restricts the types that may be read back from a saved scan to what a scan holds:
        /// primitives, generic collections and this product's namespace. The partition readers'
        /// event handlers saved with them are built again only on this product's types.
        /// </summary>
        private sealed class ScanTypeBinder : SerializationBinder
        {
            /// <summary>
            /// Maps the three framework names used for a saved delegate to the private classes
            /// below, so handlers are rebuilt by HandlerHolder. Any other name is resolved from its
            /// type and assembly names and must pass IsAllowedType. If it fails that test or cannot
            /// be resolved, a SerializationException ends the read.
            /// </summary>
            public override Type BindToType(string assemblyName, string typeName)
            {
                if (typeName == "System.DelegateSerializationHolder")
                    return typeof(HandlerHolder);
                if (typeName == "System.DelegateSerializationHolder+DelegateEntry")
                    return typeof(HandlerEntry);
                if (typeName == "System.Reflection.MemberInfoSerializationHolder")
                    return typeof(HandlerMethod);
                Type l_objType = Type.GetType(typeName + ", " + assemblyName, false);
                if (l_objType == null || !IsAllowedType(l_objType))
                    throw new SerializationException("Type not allowed: " + typeName);
                return l_objType;
            }

            /// <summary>
            /// Allows primitives, enums, string, object, DateTime and Guid, and types whose
            /// namespace is System.Collections.Generic or starts with TORTEZA and a dot. Types
            /// directly in the TORTEZA namespace, System.Collections types such as ArrayList, and
            /// types like decimal or TimeSpan fail.
            /// </summary>
            internal static bool IsAllowedType(Type p_objType)
            {
                // Arrays are judged by their element type, e.g. SysFile[] passes if SysFile does.
                if (p_objType.IsArray)
                    return IsAllowedType(p_objType.GetElementType());
                // A closed generic passes only if every type argument passes and then its
                // definition does. For example, List<SysFile> checks SysFile, then List`1 by its
                // namespace.
                if (p_objType.IsGenericType && !p_objType.IsGenericTypeDefinition)
                {
                    foreach (Type l_objArgType in p_objType.GetGenericArguments())
                    {
                        if (!IsAllowedType(l_objArgType))
                            return false;
                    }
                    p_objType = p_objType.GetGenericTypeDefinition();
                }
                // Delegate types fail here, both as values and as type arguments; saved handlers
                // come through HandlerHolder instead.
                if (typeof(Delegate).IsAssignableFrom(p_objType))
                    return false;
                if (p_objType.IsPrimitive || p_objType.IsEnum || p_objType == typeof(string) || p_objType == typeof(object)
                    || p_objType == typeof(DateTime) || p_objType == typeof(Guid))
                    return true;
                // A type without a namespace gets an empty string and fails the test below.
                string l_strNamespace = p_objType.Namespace ?? string.Empty;
                return l_strNamespace == "System.Collections.Generic" || l_strNamespace.StartsWith("TORTEZA.", StringComparison.Ordinal);
            }
        }

        /// <summary>
        /// Stands for a saved event handler: built again from its entries, each an instance
        /// method of a target whose type, like the handler's, is this product's.
        /// </summary>
        [Serializable]
        private sealed class HandlerHolder : ISerializable, IObjectReference
        {
            private readonly HandlerEntry m_objEntry;

            /// <summary>
            /// Run by the formatter in place of the framework's delegate holder; it reads the first
            /// entry of the handler chain.
            /// </summary>
            private HandlerHolder(SerializationInfo info, StreamingContext context)
            {
                m_objEntry = (HandlerEntry)info.GetValue("Delegate", typeof(HandlerEntry));
                // Each entry names the value of the holder that keeps its target.
                for (HandlerEntry l_objEntry = m_objEntry; l_objEntry != null; l_objEntry = l_objEntry.m_objNext)
                {
                    if (l_objEntry.m_objTarget is string)
                        l_objEntry.m_objTarget = info.GetValue((string)l_objEntry.m_objTarget, typeof(object));
                }
            }

            /// <summary>
            /// Instances are only read, never written, so writing one throws.
            /// </summary>
            public void GetObjectData(SerializationInfo info, StreamingContext context)
            {
                throw new NotSupportedException();
            }

            /// <summary>
            /// Called by the formatter to swap this holder for the real handler. It walks the chain
            /// in order, checks each entry and combines the bound delegates, giving null for an
            /// empty chain.
            /// </summary>
            public object GetRealObject(StreamingContext context)
            {
                Delegate l_objHandler = null;
                for (HandlerEntry l_objEntry = m_objEntry; l_objEntry != null; l_objEntry = l_objEntry.m_objNext)
                {
                    // Resolves the delegate type from the saved type and assembly names.
                    Type l_objType = Type.GetType(l_objEntry.m_strType + ", " + l_objEntry.m_strAssembly, false);
                    // Rejects an entry whose delegate type is unknown or outside a namespace
                    // starting with TORTEZA and a dot, whose target is null, or whose target type
                    // fails IsAllowedType.
                    if (l_objType == null || l_objEntry.m_objTarget == null
                        || !l_objType.Namespace.StartsWith("TORTEZA.", StringComparison.Ordinal) || !ScanTypeBinder.IsAllowedType(l_objEntry.m_objTarget.GetType()))
                        throw new SerializationException("Handler not allowed: " + l_objEntry.m_strType);
                    // Looks up an instance method, public or not, by name on the target's type. A
                    // name that is overloaded there makes GetMethod throw, and a name that is not
                    // found makes CreateDelegate throw.
                    System.Reflection.MethodInfo l_objMethod = l_objEntry.m_objTarget.GetType().GetMethod(l_objEntry.m_strMethod,
                        System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
                    // Combine with a null first argument returns the second, so the first entry
                    // starts the chain.
                    l_objHandler = Delegate.Combine(l_objHandler, Delegate.CreateDelegate(l_objType, l_objEntry.m_objTarget, l_objMethod));
                }
                return l_objHandler;
            }
        }

        /// <summary>
        /// One link of a saved handler's chain, read in place of the framework's delegate entry.
        /// </summary>
        [Serializable]
        private sealed class HandlerEntry : ISerializable
        {
            internal readonly string m_strType;
            internal readonly string m_strAssembly;
            /// <summary>
            /// Not readonly, because HandlerHolder swaps a string name for the target it names.
            /// </summary>
            internal object m_objTarget;
            internal readonly string m_strMethod;
            internal readonly HandlerEntry m_objNext;

            private HandlerEntry(SerializationInfo info, StreamingContext context)
            {
                m_strType = info.GetString("type");
                m_strAssembly = info.GetString("assembly");
                m_objTarget = info.GetValue("target", typeof(object));
                m_strMethod = info.GetString("methodName");
                // The next link, which is null at the end of the chain.
                m_objNext = (HandlerEntry)info.GetValue("delegateEntry", typeof(HandlerEntry));
            }

            /// <summary>
            /// Like the holder, an entry is only read, so writing one throws.
            /// </summary>
            public void GetObjectData(SerializationInfo info, StreamingContext context)
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Stands for a saved handler's method, which its entry names: not read.
        /// </summary>
        [Serializable]
        private sealed class HandlerMethod : ISerializable
        {
            /// <summary>
            /// Ignores its data, because GetRealObject finds the method by the name saved in the
            /// entry.
            /// </summary>
            private HandlerMethod(SerializationInfo info, StreamingContext context) { }

            /// <summary>
            /// Writing throws, as with the other two classes.
            /// </summary>
            public void GetObjectData(SerializationInfo info, StreamingContext context)
            {
                throw new NotSupportedException();
            }
        }

        #endregion

        #region IStorageReader Members


        /// <summary>
        /// The three events store their handlers in the NonSerialized fields. The accessors are
        /// Synchronized, which locks this instance while a handler is added or removed. Removing a
        /// handler that is not there changes nothing, and removing the last one leaves null.
        /// </summary>
        public event FileFound eFileFound
        {
            [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.Synchronized)]
            add
            {
                m_delFileFound = (FileFound)Delegate.Combine(m_delFileFound, value);
            }

            [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.Synchronized)]
            remove
            {
                m_delFileFound = (FileFound)Delegate.Remove(m_delFileFound, value);
            }
        }

        public event FolderFound eFolderFound
        {
            [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.Synchronized)]
            add
            {
                m_delFolderFound = (FolderFound)Delegate.Combine(m_delFolderFound, value);
            }

            [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.Synchronized)]
            remove
            {
                m_delFolderFound = (FolderFound)Delegate.Remove(m_delFolderFound, value);
            }
        }

        public event UpdateProgress eUpdatePercent
        {
            [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.Synchronized)]
            add
            {
                m_delUpdatePercent = (UpdateProgress)Delegate.Combine(m_delUpdatePercent, value);
            }

            [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.Synchronized)]
            remove
            {
                m_delUpdatePercent = (UpdateProgress)Delegate.Remove(m_delUpdatePercent, value);
            }
        }

        #endregion
    }
}
