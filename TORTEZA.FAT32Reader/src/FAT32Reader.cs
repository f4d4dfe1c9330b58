/*
 * Reads a FAT32 partition's directory tree and file data through host callbacks, and every disk
 * read adds PartitionOffset to a partition-relative position. The parameterized constructor parses
 * the boot sector into sector, cluster and FAT geometry. NormalScan then reads the root directory
 * cluster and drains the SubDirectories queue breadth-first; ReadNode decodes each 32-byte entry,
 * follows directory cluster chains through the FAT and raises the folder and file events. Found
 * items are indexed in three maps keyed by directory sector numbers and entry offsets, which the
 * query methods read afterwards, while Read rereads a file's directory entry and walks its chain.
 * All of this state sits in one FAT32AppVariables object, which Serialize and DeSerialize save and
 * restore, the latter through a binder that refuses types outside its allowed set.
 */
using System;
using System.IO;
using log4net;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using TORTEZA.FileSystemItems;
using TORTEZA.FileSystemReader;

namespace TORTEZA.FAT32Reader
{
    /// <summary>
    /// Marked serializable, yet Serialize writes only m_objAppVar; the event delegates and
    /// m_dictVisitedOffsets live on the reader itself and never reach the saved file.
    /// </summary>
    [Serializable]
    public class FAT32Reader : IFileSystemReader
    {
        #region Member Variables

        /// <summary>
        /// Holds all scan state that the properties below expose: geometry, the three lookup maps,
        /// the subdirectory queue, the scan filter and the stop flag. Serialize writes exactly this
        /// object and DeSerialize replaces it, so anything kept here survives a save and restore.
        /// </summary>
        FAT32AppVariables m_objAppVar;

        /// <summary>
        /// Helper used to log errors and debug messages
        /// </summary>
        private FAT32Helper m_objHelper;

        UpdatePercent m_delUpdatePercent;

        DelFileFound m_delFileFound;

        DelFolderFound m_delFolderFound;

        /// <summary>
        /// Host callback behind every disk read: it fills its out buffer from the given offset,
        /// which already includes PartitionOffset, and returns the byte count. With no handler
        /// attached, ReadNode returns false and Read returns 0, and ReadClusterEntryFromFATTable
        /// treats a zero count as failure.
        /// </summary>
        DelGetBuffer m_delGetBuffer;

        /// <summary>
        /// Optional host mapping applied to the start of each cluster run in CalculateFileInfo;
        /// only a positive result replaces the computed offset.
        /// </summary>
        DelGetActualOffset m_delGetActualOffset;

        /// <summary>
        /// Directory offsets already read during the current scan
        /// </summary>
        [NonSerialized]
        private Dictionary<long, bool> m_dictVisitedOffsets;

        #endregion

        #region Constructors

        /// <summary>
        /// Creates empty maps but reads no geometry: both sizes stay -1, there is no boot sector
        /// and SubDirectories is not assigned. DeSerialize replaces m_objAppVar and with it
        /// everything set here.
        /// </summary>
        public FAT32Reader()
        {
            this.m_objHelper = FAT32Helper.GetInstance();
            this.m_objAppVar = new FAT32AppVariables();

            BootSectorBlock = null;
            BytesPerSector = -1;
            BytesPerCluster = -1;
            FolderToSubObjectsMap = new Dictionary<long, List<object>>();
            FileIDToFileObjMap = new Dictionary<string, object>();
            ReaderID = string.Empty;
            this.m_objAppVar.m_blStopScan = false;
        }

        /// <summary>
        /// This constructor defines all required paramenters for proper functioning
        /// of FAT32Reader.
        /// </summary>
        /// <param name="p_objFSReaderParams"></param>
        public FAT32Reader(FileSystemReaderParams p_objFSReaderParams)
        {           
            this.m_objHelper = FAT32Helper.GetInstance();
            this.m_objAppVar = new FAT32AppVariables();
            BootSectorBlock = p_objFSReaderParams.BootSectorBlock;
            // Must run after BootSectorBlock is assigned, because it parses that block into
            // BytesPerSector, SectorsPerCluster, the FAT layout and RootDirOffset. With an empty
            // or invalid block those fields are not assigned and the error only reaches the log.
            ReadMetaData();
            FolderToSubObjectsMap = new Dictionary<long, List<object>>();
            FileIDToFileObjMap = new Dictionary<string, object>();
            SubDirectories = new Queue<SysFolder>();
            // PartitionOffset is added to each partition-relative offset just before it is handed
            // to the buffer callback, so RootDirOffset, the FAT position and all cluster offsets
            // computed in this class are relative to the partition start.
            PartitionOffset = p_objFSReaderParams.PartitionStartOffset;
            PartitionName = p_objFSReaderParams.PartitionName;
            ReaderID = p_objFSReaderParams.ReaderID;
            this.m_objAppVar.m_blStopScan = false;
        }

        #endregion Constructors

        #region Properties        

        public string PartitionName
        {
            get { return m_objAppVar.m_strPartitionName; }
            set { m_objAppVar.m_strPartitionName = value; }
        }

        public long PartitionOffset
        {
            get { return m_objAppVar.m_intPartitionOffset; }
            set { m_objAppVar.m_intPartitionOffset = value; }
        }

        /// <summary>
        /// To get/set the boot sector block of the partition
        /// </summary>
        public Byte[] BootSectorBlock
        {
            get { return m_objAppVar.m_btBootSectorBlock; }
            set { m_objAppVar.m_btBootSectorBlock = value; }
        }


        /// <summary>
        /// to hold readerID 
        /// </summary>
        public string ReaderID
        {
            get { return m_objAppVar.m_strReaderID; }
            set { m_objAppVar.m_strReaderID = value; }
        }

        /// <summary>
        /// Read by ReadNode during a scan and by GetAllFiles afterwards. ALL admits every file, and
        /// otherwise only the enabled extensions pass. NormalScan overwrites it when it is given
        /// parameters.
        /// </summary>
        public SCAN_FILTER ScanFilter
        {
            get { return m_objAppVar.m_stScanFilter; }
            set { m_objAppVar.m_stScanFilter = value; }
        }


        /// <summary>
        /// Keyed by the decimal string of a file's FileNodeNumber, the byte offset of its directory
        /// entry as built in ReadNode. ReadFileNodes and AddFileInCollection use the same key form.
        /// </summary>
        public Dictionary<String, Object> FileIDToFileObjMap
        {
            get { return m_objAppVar.m_dictFileIDToFileObjMap; }
            set { m_objAppVar.m_dictFileIDToFileObjMap = value; }
        }

        /// <summary>
        /// Maps a folder's FolderNodeNumber, cast to int, to its SysFolder; GetParentName walks it
        /// upward to build paths. Neither constructor creates it, and AddObjectInCollection does so
        /// when it records the first folder.
        /// </summary>
        public Dictionary<int, SysFolder> FolderIDToFolderObjMap
        {
            get { return m_objAppVar.m_dictFolderIDToFolderObjMap; }
            set { m_objAppVar.m_dictFolderIDToFolderObjMap = value; }
        }

        /// <summary>
        /// Breadth-first work queue: ReadNode enqueues each non-deleted subfolder, and
        /// ProcessChildNodes dequeues one per NormalScan iteration. Only the parameterized
        /// constructor assigns it.
        /// </summary>
        public Queue<SysFolder> SubDirectories
        {
            get { return m_objAppVar.m_objSubDirectories; }
            set { m_objAppVar.m_objSubDirectories = value; }
        }

        /// <summary>
        /// Keys are directory sector numbers, meaning the partition-relative offset divided by
        /// BytesPerSector; each list holds the folders and files found directly in that directory.
        /// Example: with RootDirOffset 1040384 and 512-byte sectors the root's key is 2032.
        /// </summary>
        public Dictionary<long, List<object>> FolderToSubObjectsMap
        {
            get { return m_objAppVar.m_dictFolderToSubObjectsMap; }
            set { m_objAppVar.m_dictFolderToSubObjectsMap = value; }
        }

        /// <summary>
        /// To get/set BytesPerSector
        /// </summary>
        public short BytesPerSector
        {
            // Divisor for every sector number in this class, including folder ids and map keys, so
            // it has to be set before any scan; the parameterless constructor leaves it at -1.
            get { return m_objAppVar.m_shrtBytesPerSector; }
            set { m_objAppVar.m_shrtBytesPerSector = value; }
        }

        /// <summary>
        /// ReadNode sets it just before recursing into a directory's continuation cluster and
        /// clears it when a ReadNode call finishes its loop normally. CalculateFolderInfo reads it
        /// to choose how a folder's parent id is set.
        /// </summary>
        public Boolean DataExceedInNextCluster
        {
            get { return m_objAppVar.m_blDataExceedInNextCluster; }
            set { m_objAppVar.m_blDataExceedInNextCluster = value; }
        }

        /// <summary>
        /// To Get/Set RootDirFirstCluster
        /// </summary>
        public int RootDirFirstCluster
        {
            get { return m_objAppVar.m_intRootDirFirstCluster; }
            set { m_objAppVar.m_intRootDirFirstCluster = value; }
        }

        /// <summary>
        /// To get/set SectorsPerFAT 
        /// </summary>
        public int SectorsPerFAT
        {
            get { return m_objAppVar.m_intSectorsPerFAT; }
            set { m_objAppVar.m_intSectorsPerFAT = value; }
        }

        /// <summary>
        /// To get/set NoOfFATs 
        /// </summary>
        public byte NoOfFATs
        {
            get { return m_objAppVar.m_btNoOfFATs; }
            set { m_objAppVar.m_btNoOfFATs = value; }
        }

        /// <summary>
        /// To get/set NoOfReservedSectors 
        /// </summary>
        public int NoOfReservedSectors
        {
            // Reserved sectors come before the first FAT. ReadClusterEntryFromFATTable reads from
            // right after them, and RootDirOffset adds all FAT copies on top.
            get { return m_objAppVar.m_intNoOfReservedSectors; }
            set { m_objAppVar.m_intNoOfReservedSectors = value; }
        }

        public byte SectorsPerCluster
        {
            get { return m_objAppVar.m_btSectorsPerCluster; }
            set { m_objAppVar.m_btSectorsPerCluster = value; }
        }

        /// <summary>
        /// To get/set BytesPerCluster
        /// </summary>
        public int BytesPerCluster
        {
            // BytesPerSector times SectorsPerCluster, set by ReadMetaData, for example 512 * 8 =
            // 4096. It is the read size for directory clusters and the step in every conversion
            // from cluster to offset.
            get { return m_objAppVar.m_intBytesPerCluster; }
            set { m_objAppVar.m_intBytesPerCluster = value; }
        }

        /// <summary>
        /// To Get/Set RootDirOffset
        /// </summary>
        public long RootDirOffset
        {
            // Cluster n maps to RootDirOffset + (n - 2) * BytesPerCluster everywhere in this
            // class, so this value is the offset of cluster 2.
            get { return m_objAppVar.m_lngRootDirOffset; }
            set { m_objAppVar.m_lngRootDirOffset = value; }
        }

        /// <summary>
        /// To get/set Offset Of MFT Start 
        /// </summary>
        public int MFTStartOffset
        {
            get { return m_objAppVar.m_intMFTStartOffset; }
            set { m_objAppVar.m_intMFTStartOffset = value; }
        }

        /// <summary>
        /// To get/set Total MFT Entries
        /// </summary>
        public int TotalMFTEntries
        {
            get { return m_objAppVar.m_intTotalMFTEntries; }
            set { m_objAppVar.m_intTotalMFTEntries = value; }
        }

        public int NoOfMFTEntries
        {
            get { return m_objAppVar.m_intNoOfMFTEntries; }
            set { m_objAppVar.m_intNoOfMFTEntries = value; }
        }
        #endregion Properites

        #region Events & Delegates

        #region IminFSASPI Events

        /// <summary>
        /// To update the percentage in the application
        /// </summary>
        public event UpdatePercent eUpdatePercent
        {
            add { m_delUpdatePercent += value; }
            remove { m_delUpdatePercent -= value; }
        }

        #endregion IminFSASPI Events

        #region IFileSystemReader Events

        /// <summary>
        /// To initiate when ever file found within the given node based upon 
        /// the search parameter
        /// </summary>
        public event DelFileFound eFileFoundEvent
        {
            add { m_delFileFound += value; }
            remove { m_delFileFound -= value; }
        }

        /// <summary>
        /// To initiate when ever folder found within the given node
        /// </summary>
        public event DelFolderFound eFolderFoundEvent
        {
            add { m_delFolderFound += value; }
            remove { m_delFolderFound -= value; }
        }

        /// <summary>
        /// To initiate when ever gets read data in buffer
        /// </summary>
        public event DelGetBuffer eGetBufferEvent
        {
            // Handlers are combined with +=; with several attached, the out buffer and the return
            // value come from the last handler invoked.
            add { m_delGetBuffer += value; }
            remove { m_delGetBuffer -= value; }
        }

        public event DelGetActualOffset eGetActualOffset
        {
            add { m_delGetActualOffset += value; }
            remove { m_delGetActualOffset -= value; }
        }

        #endregion Events

        #endregion Events & Delegates

        #region IfileSystemReader Methods

        /// <summary>
        /// This method returns all subfolders(both system and deleted) and list of 
        /// files from Root Directory
        /// </summary>
        /// <returns>List containing all files present in root directory</returns>
        public List<SysFile> GetRootDirectoryFiles()
        {
            List<SysFile> objRootDirFiles = null;

            List<object> objSubObjects = null;

            SysFile objFile = null;

            // The root listing is keyed by the root folder's sector. Only the files recorded
            // under that key are returned. Names beginning with "$" are left out, and the result
            // is null when there is none.
            if (FolderToSubObjectsMap.TryGetValue(RootDirOffset / BytesPerSector, out objSubObjects))
            {
                foreach (var subObject in objSubObjects)
                {
                    // The comparison is on the exact type, so EDBFile entries in the root list
                    // fail it and are not returned.
                    if (subObject != null && subObject.GetType() == typeof(SysFile))
                    {
                        objFile = (SysFile)subObject;
                        if (objFile != null && !string.IsNullOrEmpty(objFile.Name) && !objFile.Name.StartsWith("$"))
                        {
                            if (objRootDirFiles == null)
                            {
                                objRootDirFiles = new List<SysFile>();
                            }
                            objRootDirFiles.Add(objFile);
                        }
                    }

                }//end of for
            }

            // Returns null rather than an empty list when the root key is missing or no file
            // qualifies.
            return objRootDirFiles;
        }

        /// <summary>
        /// This method scans file system in normal scan mode
        /// </summary>
        /// <param name="p_objScanParams"></param>
        /// <returns></returns>
        public bool NormalScan(FSReaderScanParams p_objScanParams)
        {
            bool blResult = false;
            try
            {
                // A null parameter keeps the current ScanFilter.
                if (p_objScanParams != null)
                {
                    ScanFilter = p_objScanParams.ScanFilter;
                }

                // A fresh visited set for each scan; ReadDirEntry and ReadNode consult it so no
                // directory start or continuation cluster is read twice, which also stops FAT
                // chains that loop back on themselves.
                this.m_dictVisitedOffsets = new Dictionary<long, bool>();
                // The result reflects only the root read; the child directories read in the loop
                // below do not change it.
                blResult = this.ReadDirEntry(this.RootDirOffset);

                // Each iteration dequeues one folder. ProcessChildNodes returns false once the
                // queue is empty, and StopScan ends the loop through the flag, with ReadNode also
                // clearing the queue.
                while (blResult && !this.m_objAppVar.m_blStopScan && this.ProcessChildNodes())
                {
                }

            }
            catch (Exception exp)
            {
                // Any exception during the scan is logged and reported as false; maps filled so
                // far remain.
                blResult = false;
                this.m_objHelper.LogError(exp);
            }
            return blResult;
        }

        /// <summary>
        /// To get the file objects for the given file ids.
        /// </summary>
        /// <param name="p_objFileIDs">list of file ids</param>
        /// <returns>File objects found for the given ids</returns>
        public SysFile[] ReadFileNodes(FileID[] p_objFileIDs)
        {
            SysFile[] objSubEntries = null;
            int intCounter = 0;
            // Returns null for a null or empty id list. Otherwise the array has the same length
            // and order as the input, with null wherever an id's FileNodeNumber is not in
            // FileIDToFileObjMap.
            if (p_objFileIDs != null && p_objFileIDs.Length > 0 && FileIDToFileObjMap != null)
            {
                objSubEntries = new SysFile[p_objFileIDs.Length];
                foreach (FileID objFileID in p_objFileIDs)
                {
                    if (this.FileIDToFileObjMap.ContainsKey(objFileID.FileNodeNumber.ToString()))
                    {
                        objSubEntries[intCounter] = (SysFile)this.FileIDToFileObjMap[objFileID.FileNodeNumber.ToString()];
                    }
                    intCounter++;
                }
            }
            return objSubEntries;
        }

        /// <summary>
        /// To do exit the operation.
        /// </summary>
        public void StopScan()
        {
            // Only raises the flag: ReadNode checks it before each entry and NormalScan before
            // each child. Only the constructors set it back to false, so a later NormalScan on the
            // same instance stops at its first entry and reads nothing.
            if (this.m_objAppVar != null)
            {
                m_objAppVar.m_blStopScan = true;
            }
        }

        /// <summary>
        /// This method returns folder contents for the given folder id
        /// </summary>
        /// <param name="p_objFolderID"></param>
        /// <returns></returns>
        public object[] GetFolderObjects(FolderID p_objFolderID)
        {
            object[] objFolderObjects = null;
            List<object> containerFolderObjects = null;

            // p_objFolderID.FolderNodeNumber has to be a directory sector number as used by
            // FolderToSubObjectsMap. An unknown folder gives null and a known empty one gives an
            // empty array, because AddObjectInCollection registers an empty list for each folder
            // it records.
            if (p_objFolderID != null && FolderToSubObjectsMap != null && FolderToSubObjectsMap.ContainsKey(p_objFolderID.FolderNodeNumber))
            {
                containerFolderObjects = FolderToSubObjectsMap[p_objFolderID.FolderNodeNumber];

                if (containerFolderObjects != null)
                {
                    // ToArray hands the caller a snapshot, so later additions to the folder's list
                    // do not show up in it.
                    objFolderObjects = containerFolderObjects.ToArray();
                }
            }
            containerFolderObjects = null;
            return objFolderObjects;
        }

        /// <summary>
        /// Reads the user supplied bytes of file into memory
        /// </summary>
        /// <param name="p_objFileID">File NodeNumber to access from file system</param>
        /// <param name="p_btBuffer">Buffer to hold the accessed data</param>
        /// <param name="p_lngOffset">Ofsset from which the access should happen</param>
        /// <param name="p_intSize">Size of the bytes to be read</param>
        /// <returns>Total bytes that are read</returns>
        public int Read(FileID p_objFileID, out byte[] p_btBuffer, long p_lngOffset, int p_intSize)
        {
            int intReadBytes = 0;

            long lngEntryOffset = 0;
            byte[] btData = null;
            int intActiualReadBytes = 0;
            MemoryStream objStream = null;
            BinaryReader objReader = null;
            ushort usHigh;
            ushort usLow;
            long lngDataAreaOffset;
            uint uiNodeFirstCluster;
            uint uClusterOffset;
            long lngClusterOffset = 0;
            uint nextClusterNo = 0;
            int intReadSize = 0;
            byte[] buffer = null;

            p_btBuffer = null;

            try
            {

                lngEntryOffset = p_objFileID.FileNodeNumber;// Ex: lngEntryOffset = 3200

                if (m_delGetBuffer != null)
                {
                    // First reads only the 32-byte directory entry at FileNodeNumber. If there is
                    // no callback or it returns nothing, the method returns 0 and p_btBuffer stays
                    // null.
                    intActiualReadBytes = m_delGetBuffer(out btData, ((lngEntryOffset + this.PartitionOffset)), 32);
                }

                if (intActiualReadBytes > 0)
                {

                    objStream = new MemoryStream(btData);
                    objReader = new BinaryReader(objStream);
                    // The entry's high cluster word is at byte 20, and after the 4-byte skip below
                    // the low word is at byte 26 (20, plus 2 bytes read, plus 4).
                    objStream.Position = 20;
                    usHigh = objReader.ReadUInt16();


                    objStream.Position += 4;
                    usLow = objReader.ReadUInt16();

                    // With a zero high word the low word alone is the start cluster; otherwise the
                    // high word is shifted up 16 bits and OR-ed in. Example: high 0x0001 and low
                    // 0x0003 give cluster 0x00010003 = 65539.
                    if (usHigh == 0)
                    {
                        uiNodeFirstCluster = usLow;
                        lngDataAreaOffset = ((usLow - 2) * BytesPerCluster) + RootDirOffset; // Ex: lngDataAreaOffset = ((3 - 2) * 256) + 32768 = 33024 (null's till 33064)
                    }
                    else
                    {
                        uint uiClusterNo = 0;
                        uiClusterNo = usLow;
                        uint uiHighPart = Convert.ToUInt32(usHigh);
                        uiHighPart <<= 0x10;
                        uiClusterNo |= uiHighPart;
                        uiNodeFirstCluster = uiClusterNo;
                        lngDataAreaOffset = ((uiClusterNo - 2) * BytesPerCluster) + RootDirOffset;

                    }

                    // For an offset at or past the first cluster, the chain is followed once per
                    // whole cluster in the offset. Example: offset 9000 with 4096-byte clusters
                    // takes two steps. The read then starts 808 bytes into the cluster it lands
                    // on, and a request that runs past that cluster follows the chain below.
                    if (p_lngOffset >= BytesPerCluster)/*normal case*/
                    {
                        uClusterOffset = (uint)BytesPerCluster;
                        for (; uClusterOffset <= p_lngOffset; uClusterOffset += (uint)BytesPerCluster)
                        {
                            if (nextClusterNo == 0)
                            {
                                // The first step starts from the file's first cluster and later
                                // steps from the cluster just reached; each FAT lookup returns the
                                // next cluster in the chain.
                                nextClusterNo = this.CalculateNextClusterNumberFromFAT(ref uiNodeFirstCluster);
                            }
                            else
                            {
                                nextClusterNo = this.CalculateNextClusterNumberFromFAT(ref nextClusterNo);
                            }

                            lngClusterOffset = (this.RootDirOffset + ((long)(nextClusterNo - 2) * this.BytesPerCluster));
                        }

                        // After skipping, the read starts in the cluster reached, the chain
                        // restarts from that cluster (nextClusterNo is reset), and only the
                        // remainder within that cluster is kept as the offset.
                        lngDataAreaOffset = lngClusterOffset;
                        uiNodeFirstCluster = nextClusterNo;
                        nextClusterNo = 0;
                        p_lngOffset %= BytesPerCluster;
                    }
                    // Example: offset 100 and size 200 with 4096-byte clusters stay inside one
                    // cluster and need a single callback read at the cluster start plus 100.
                    if (p_lngOffset + p_intSize <= BytesPerCluster)/*normal case*/
                    {
                        if (m_delGetBuffer != null)
                        {
                            intActiualReadBytes = m_delGetBuffer(out p_btBuffer, (lngDataAreaOffset + p_lngOffset) + PartitionOffset, p_intSize);
                        }

                        intReadBytes = intActiualReadBytes;
                    }
                    else
                    {
                        intReadSize = this.BytesPerCluster;
                        // A read that runs past the end of its cluster goes cluster by cluster
                        // and appends each piece. It stops when the total equals p_intSize, or
                        // when the callback gives fewer bytes than asked (past the chain's or the
                        // device's end).
                        while (intReadBytes != p_intSize)
                        {
                            // Each piece is limited by what is still wanted and by what is left of
                            // the current cluster. Example: offset 1000 and size 6000 with
                            // 4096-byte clusters read 3096 bytes from the first cluster and then
                            // 2904 from the next.
                            intReadSize = (int)Math.Min(p_intSize - intReadBytes, this.BytesPerCluster - p_lngOffset);
                            // Only pieces after the first move along the chain; the first piece
                            // uses the cluster found above.
                            if (intReadBytes != 0)
                            {
                                if (nextClusterNo == 0)
                                {
                                    nextClusterNo = this.CalculateNextClusterNumberFromFAT(ref uiNodeFirstCluster);
                                }
                                else
                                {
                                    nextClusterNo = this.CalculateNextClusterNumberFromFAT(ref nextClusterNo);
                                }

                                lngDataAreaOffset = (this.RootDirOffset + ((long)(nextClusterNo - 2) * this.BytesPerCluster));
                            }

                            if (m_delGetBuffer != null)
                            {
                                intActiualReadBytes = m_delGetBuffer(out buffer, lngDataAreaOffset + p_lngOffset + PartitionOffset, intReadSize);
                            }

                            // Pieces are appended in read order, and each one grows p_btBuffer by
                            // the length the callback's buffer actually has.
                            if (p_btBuffer == null)
                            {
                                p_btBuffer = new byte[buffer.Length];
                                buffer.CopyTo(p_btBuffer, 0);
                            }
                            else
                            {
                                Array.Resize(ref p_btBuffer, p_btBuffer.Length + buffer.Length);
                                buffer.CopyTo(p_btBuffer, p_btBuffer.Length - buffer.Length);
                            }


                            intReadBytes += intActiualReadBytes;
                            // Every piece after the first starts at the beginning of its cluster.
                            p_lngOffset = 0;
                            if (intActiualReadBytes < intReadSize)
                            {
                                break;
                            }
                        }

                    }

                }
            }
            catch (Exception exp)
            {
                // On an exception the bytes counted so far are returned, and p_btBuffer holds
                // whatever was appended before it.
                this.m_objHelper.LogError(exp);
            }
            finally
            {
                btData = null;
                buffer = null;
                if (objReader != null)
                {
                    // Closing the BinaryReader also closes the MemoryStream beneath it, so the
                    // second Close below has nothing left to release.
                    objReader.Close();
                    objReader = null;
                }

                if (objStream != null)
                {
                    objStream.Close();
                    objStream = null;
                }
            }

            return intReadBytes;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// This method would give partition information for a given boot sector block
        /// </summary>
        /// <param name="p_btBootSector"></param>
        /// <param name="p_lngRelativeOffset"></param>
        /// <returns></returns>
        public PartitionInfo GetPartitionInfo(byte[] p_btBootSector, long p_lngRelativeOffset)
        {
            PartitionInfo objPartInfo = null;
            MemoryStream objMemStream = null;
            BinaryReader objBinReader = null;
            uint uiSectorRead = 0;

            objMemStream = new MemoryStream(p_btBootSector);
            objBinReader = new BinaryReader(objMemStream);
            objPartInfo = new PartitionInfo();
            objPartInfo.FileSystemType = FileSystemType.FAT32;
            objPartInfo.PartitionLabel = "Partition0";
            objMemStream.Position = 32;
            // The 32-bit sector count at byte 32 of the block is multiplied by this reader's own
            // BytesPerSector. A uint times a short widens to long, so 2,000,000 sectors * 512 give
            // 1,024,000,000 bytes. The label is always "Partition0".
            uiSectorRead = objBinReader.ReadUInt32();
            objPartInfo.TotalSpace = uiSectorRead * BytesPerSector;
            objPartInfo.Offset = p_lngRelativeOffset;
            return objPartInfo;
        }

        /// <summary>
        /// Always returns false; NormalScan is the only scan that reads the disk.
        /// </summary>
        public bool FormattedScan(FSReaderScanParams p_objScanParams)
        {
            return false;
        }

        /// <summary>
        /// This method raises the file found event for every collected file
        /// that matches the scan filter.
        /// </summary>        
        public void GetAllFiles()
        {
            SysFile objFile = null;
            string strExt = null;

            // Works only from FileIDToFileObjMap, so it can raise only files a scan stored and
            // reads no disk data. When the scan ran with a narrower filter, files that did not
            // match it were never stored and cannot be raised here.
            if (FileIDToFileObjMap != null)
            {
                foreach (var fileID in FileIDToFileObjMap.Keys)
                {
                    objFile = (SysFile)this.FileIDToFileObjMap[fileID];
                    if (objFile != null)
                    {
                        strExt = null;
                        if (!string.IsNullOrEmpty(objFile.Name) && objFile.Name.Contains("."))
                        {
                            // The extension is the text from the last dot onward, dot included, so
                            // "mail.backup.pst" gives ".pst"; names without a dot keep strExt
                            // null.
                            strExt = objFile.Name.Substring(objFile.Name.LastIndexOf("."));
                        }
                        // Under ALL a name without an extension is raised too, as the scan raises it.
                        if (!string.IsNullOrEmpty(strExt) || ScanFilter.ALL)
                        {
                            if (ScanFilter.ALL)
                            {
                                if (m_delFileFound != null)
                                {
                                    m_delFileFound(objFile);
                                }
                            }
                            else if ((ScanFilter.EDB && strExt.Equals(".edb", StringComparison.OrdinalIgnoreCase)) ||
                                (ScanFilter.OST && strExt.Equals(".ost", StringComparison.OrdinalIgnoreCase)) ||
                                (ScanFilter.PST && strExt.Equals(".pst", StringComparison.OrdinalIgnoreCase)) ||
                                (ScanFilter.BAT && strExt.Equals(".bat", StringComparison.OrdinalIgnoreCase)) ||
                                (ScanFilter.DBX && strExt.Equals(".dbx", StringComparison.OrdinalIgnoreCase)) ||
                                (ScanFilter.EML && strExt.Equals(".eml", StringComparison.OrdinalIgnoreCase)) ||
                                (ScanFilter.MSG && strExt.Equals(".msg", StringComparison.OrdinalIgnoreCase)) ||
                                (ScanFilter.NSF && strExt.Equals(".nsf", StringComparison.OrdinalIgnoreCase)) ||
                                (ScanFilter.OLM && strExt.Equals(".olm", StringComparison.OrdinalIgnoreCase)))
                            {
                                if (m_delFileFound != null)
                                {
                                    m_delFileFound(objFile);
                                }
                            }
                        }
                    }
                }
            }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Registers a SysFile or EDBFile (exact types only; anything else is ignored) under its
        /// FileNodeNumber string, keeping the first object for a key. It then appends the object to
        /// each parent folder's list in FolderToSubObjectsMap; when a parent has no list yet,
        /// p_objList itself becomes that list. Returns the list used last.
        /// </summary>
        private List<object> AddFileInCollection(object p_objGenericFileObj, List<object> p_objList)
        {
            EDBFile objEDBFile = null;
            SysFile objFile = null;

            if (p_objGenericFileObj == null || p_objList == null)
            {
                return p_objList;
            }

            if (FileIDToFileObjMap == null)
            {
                FileIDToFileObjMap = new Dictionary<string, object>();
            }
            if (p_objGenericFileObj.GetType() == typeof(SysFile))
            {
                objFile = (SysFile)p_objGenericFileObj;

                if (!FileIDToFileObjMap.ContainsKey(objFile.FileID.FileNodeNumber.ToString()))
                {
                    FileIDToFileObjMap.Add(objFile.FileID.FileNodeNumber.ToString(), objFile);
                }

                if (objFile.ParentFolderIDs != null)
                {
                    for (int intCount = 0; intCount < objFile.ParentFolderIDs.Count; intCount++)
                    {
                        if (FolderToSubObjectsMap.ContainsKey(objFile.ParentFolderIDs[intCount].FolderNodeNumber))
                        {
                            p_objList = null;
                            p_objList = FolderToSubObjectsMap[objFile.ParentFolderIDs[intCount].FolderNodeNumber];
                            p_objList.Add(objFile);
                            this.FolderToSubObjectsMap[objFile.ParentFolderIDs[intCount].FolderNodeNumber] = p_objList;
                        }
                        else
                        {
                            p_objList.Add(objFile);
                            this.FolderToSubObjectsMap.Add(objFile.ParentFolderIDs[intCount].FolderNodeNumber, p_objList);
                        }
                    }
                }

            }
            else if (p_objGenericFileObj.GetType() == typeof(EDBFile))
            {
                objEDBFile = (EDBFile)p_objGenericFileObj;

                if (!FileIDToFileObjMap.ContainsKey(objEDBFile.FileID.FileNodeNumber.ToString()))
                {
                    FileIDToFileObjMap.Add(objEDBFile.FileID.FileNodeNumber.ToString(), objEDBFile);
                }

                if (objEDBFile.ParentFolderIDs != null)
                {
                    for (int intCount = 0; intCount < objEDBFile.ParentFolderIDs.Count; intCount++)
                    {
                        if (FolderToSubObjectsMap.ContainsKey(objEDBFile.ParentFolderIDs[intCount].FolderNodeNumber))
                        {
                            p_objList = null;
                            p_objList = FolderToSubObjectsMap[objEDBFile.ParentFolderIDs[intCount].FolderNodeNumber];
                            p_objList.Add(objEDBFile);
                            this.FolderToSubObjectsMap[objEDBFile.ParentFolderIDs[intCount].FolderNodeNumber] = p_objList;
                        }
                        else
                        {
                            p_objList.Add(objEDBFile);
                            this.FolderToSubObjectsMap.Add(objEDBFile.ParentFolderIDs[intCount].FolderNodeNumber, p_objList);
                        }
                    }
                }
            }

            return p_objList;

        }

        /// <summary>
        /// To Read Cluster Entry From FATTable.
        /// </summary>
        /// <param name="p_FATEntryBuffer">To store FAT Entries in FAT Table.</param>
        /// <param name="p_uiStartIndexForClusterNumber"></param>
        /// <param name="p_intReadSize"></param>
        /// <returns>to return readdata</returns>
        private bool ReadClusterEntryFromFATTable(out byte[] p_FATEntryBuffer, ref uint p_uiStartIndexForClusterNumber, int p_intReadSize)
        {
            long llOffset = 0;
            bool blResult = false;
            p_FATEntryBuffer = null;
            try
            {
                // The first FAT copy starts right after the reserved sectors, and the start index
                // is a byte offset into it. Example: 32 reserved sectors of 512 bytes and index 20
                // read at 16404.
                llOffset = (long)NoOfReservedSectors * BytesPerSector;
                llOffset += p_uiStartIndexForClusterNumber;
            }
            catch (Exception exp)
            {
                this.m_objHelper.LogError(exp);
            }

            if (m_delGetBuffer != null)
            {
                // Any nonzero byte count counts as success; the count is not compared with
                // p_intReadSize.
                if (Convert.ToBoolean(m_delGetBuffer(out p_FATEntryBuffer, llOffset + this.PartitionOffset, p_intReadSize)))
                {
                    blResult = true;
                }
                else
                {
                    blResult = false;
                }
            }

            return blResult;
        }

        /// <summary>
        /// To Calculate The Next ClusterNumber From FAT.
        /// </summary>
        /// <param name="p_startClusterNumber">To Pass ClusterNumber For which we need to calculate next ClusterNumber</param>
        /// <returns>To Return NextClusterNumber From FAT</returns>
        private uint CalculateNextClusterNumberFromFAT(ref uint p_startClusterNumber)
        {
            byte[] bReadBuffer = null;
            // Each FAT32 entry is 4 bytes, so cluster 5's entry is at byte 20 of the FAT; the
            // entry is read little-endian below.
            uint uiStartIndexForClusterNumber = p_startClusterNumber * 4;
            byte[] bClusterFAT32Entry = new byte[4];
            int intEntrySize = bClusterFAT32Entry.Length;

            try
            {
                if (this.ReadClusterEntryFromFATTable(out bReadBuffer, ref uiStartIndexForClusterNumber, intEntrySize))
                {
                    bClusterFAT32Entry[0] = bReadBuffer[0];
                    bClusterFAT32Entry[1] = bReadBuffer[1];
                    bClusterFAT32Entry[2] = bReadBuffer[2];
                    bClusterFAT32Entry[3] = bReadBuffer[3];
                }
                else
                {
                    this.m_objHelper.LogDebug("Error In CalCulateNextClusterNumberFromFAT");
                }
            }
            catch (Exception exp)
            {
                this.m_objHelper.LogError(exp);
            }
            // If the read fails, the buffer stays all zeros and this returns 0. Callers treat 0 as
            // the end of a chain. The upper four bits are reserved and masked off.
            return BitConverter.ToUInt32(bClusterFAT32Entry, 0) & 0x0FFFFFFF;
        }

        /// <summary>
        /// Reads one directory cluster at partition-relative p_lngOffset and decodes its 32-byte
        /// entries in order. Folders are recorded and queued, files that match ScanFilter are
        /// recorded and raised, long-name pieces wait for the next entry, and at the cluster's end
        /// the FAT chain leads to a recursive read of the next cluster. p_lngParentFolderID is this
        /// directory's sector number, and p_uintStartClusterNumber is the cluster assumed for the
        /// data until a "." entry names the real one.
        /// </summary>
        private bool ReadNode(long p_lngOffset, long p_lngOffsetForRootDirectory, ref uint p_uintStartClusterNumber, long p_lngParentFolderID, string p_strLongFileName)
        {

            bool blResult = false;
            GCHandle objHandle;

            FAT32CommonStructures.FATShortEntry objFATShortEntry;
            FAT32CommonStructures.FATLongEntry objFATLongEntry;
            IntPtr ptrHandler;
            int intOffset = 0;
            int intReadActualBytes = 0;

            byte[] btDataBuffer = null;
            SysFile objFile = null;
            EDBFile objEDBFile = null;
            SysFolder objFolder = null;
            FAT32CommonStructures.FAT32FolderID objFolderID = null;
            // A long name begun at the end of the cluster before goes on in this one.
            bool blisLongName = !string.IsNullOrEmpty(p_strLongFileName);
            string strLongFileName = p_strLongFileName;
            string strFileName = null;
            // Cluster number used to turn entry positions into FileNodeNumbers and to find the
            // next cluster; a "." entry replaces it.
            int intParentClusterNo = (int)p_uintStartClusterNumber;

            try
            {
                if (m_delGetBuffer == null)
                {
                    return blResult;
                }

                // A zero parent id falls back to this cluster's own sector number.
                if (p_lngParentFolderID == 0)
                {
                    p_lngParentFolderID = p_lngOffset / this.BytesPerSector;
                }

                // A whole cluster is read in one call, and intReadActualBytes bounds the entry
                // loop.
                intReadActualBytes = m_delGetBuffer(out btDataBuffer, p_lngOffset + PartitionOffset, BytesPerCluster);

                if (btDataBuffer == null)
                {
                    return blResult;
                }

                if (btDataBuffer.Length == 0)
                {
                    return blResult;
                }


                // Together these three checks admit the cluster only when the attribute byte of
                // its first entry equals exactly one of 0x01, 0x02, 0x04, 0x08, 0x10, 0x20, 0x40,
                // 0x80 or 0x0F. Zero, 0xFF and combined values such as 0x21 return false before
                // any entry is read.
                if ((btDataBuffer[11] & 0x01) != 0x01 && (btDataBuffer[11] & 0x02) != 0x02 && (btDataBuffer[11] & 0x04) != 0x04 && (btDataBuffer[11] & 0x08) != 0x08 &&
                    (btDataBuffer[11] & 0x10) != 0x10 && (btDataBuffer[11] & 0x20) != 0x20 && (btDataBuffer[11] & 0x40) != 0x40 && (btDataBuffer[11] & 0x80) != 0x80 && (btDataBuffer[11] & 0x0f) != 0x0f)
                {
                    return blResult;
                }
                if (btDataBuffer[11] == 0xFF)
                {
                    return blResult;
                }

                if ((btDataBuffer[11] != 0x01) && (btDataBuffer[11] != 0x02) && (btDataBuffer[11] != 0x04) && (btDataBuffer[11] != 0x08) &&
                    (btDataBuffer[11] != 0x10) && (btDataBuffer[11] != 0x20) && (btDataBuffer[11] != 0x40) && (btDataBuffer[11] != 0x80) && (btDataBuffer[11] != 0x0f))
                {
                    return blResult;
                }

                while (intOffset < intReadActualBytes)
                {
                    if (m_objAppVar.m_blStopScan == true)
                    {
                        // A stop request drops all queued subfolders and reports success, which
                        // lets NormalScan's loop end.
                        SubDirectories.Clear();
                        return true;
                    }

                    objFolder = null;
                    objFile = null;
                    // The entry at intOffset is copied over the first 32 bytes of btDataBuffer,
                    // and the pinned start is then read as a FATShortEntry. Only bytes before
                    // intOffset change, so entries not yet visited are untouched.
                    objHandle = GCHandle.Alloc(btDataBuffer, GCHandleType.Pinned);
                    objFATShortEntry = new FAT32CommonStructures.FATShortEntry();
                    ptrHandler = objHandle.AddrOfPinnedObject();
                    Marshal.Copy(btDataBuffer, intOffset, ptrHandler, 32);
                    objFATShortEntry = (FAT32CommonStructures.FATShortEntry)Marshal.PtrToStructure(ptrHandler, typeof(FAT32CommonStructures.FATShortEntry));
                    objHandle.Free();


                    // The loop stops at the first entry whose attribute, start cluster fields and
                    // size are all zero; the first name byte is not consulted here.
                    if (objFATShortEntry.FileAttributes == 0x00 && objFATShortEntry.StartClusterLow == 0x00 && objFATShortEntry.StartClusterHigh[0] == 0x00
                        && objFATShortEntry.StartClusterHigh[1] == 0x00 && objFATShortEntry.SizeOfFile == 0x00)
                    {
                        break;
                    }

                    // For the "." entry, the cluster in the entry is this directory's own cluster.
                    // It becomes intParentClusterNo, which gives the offsets of the entries that
                    // follow in this cluster and the next cluster of the directory.
                    if (objFATShortEntry.FileName[0] == 0x2E && objFATShortEntry.FileName[1] != 0x2E)// fpr rootfolder( fileName = '.')
                    {
                        if (this.CalculateFolderInfo(out objFolder, intOffset + 0x0020, (int)p_lngOffsetForRootDirectory, objFATShortEntry, ".", intParentClusterNo))
                        {
                            this.AddObjectInCollection(objFolder);
                        }
                        // objFolder is null if CalculateFolderInfo failed, and the cast then
                        // throws. The catch below ends this node.
                        objFolderID = (FAT32CommonStructures.FAT32FolderID)objFolder.FolderID;
                        intParentClusterNo = objFolderID.ClusterNo;
                        intOffset += 0x0020;
                    }
                    else if (objFATShortEntry.FileName[0] == 0x2E && objFATShortEntry.FileName[1] == 0x2E)// For root Folder(fileName = '..')
                    {
                        // ".." entries are skipped and recorded nowhere.
                        intOffset += 0x0020;
                        continue;
                    }
                    else
                    {

                        // Volume-label entries, which have bit 0x08 but are not the 0x0F long-name
                        // value, become a folder named ".". AddObjectInCollection ignores that
                        // name, so only folder-found handlers see it, and it is never queued.
                        if ((objFATShortEntry.FileAttributes & 0x08) == 0x08 && objFATShortEntry.FileAttributes != 0x0F)
                        {
                            objFolder = new SysFolder();
                            objFolderID = new FAT32CommonStructures.FAT32FolderID();
                            objFolder.Name = ".";

                            if (objFATShortEntry.CreateDate > 0)
                            {
                                objFolder.Created = System.DateTime.FromFileTime(objFATShortEntry.CreateDate);
                            }

                            if (objFATShortEntry.LastAccessDate > 0)
                            {
                                objFolder.LastAccess = System.DateTime.FromFileTime(objFATShortEntry.LastAccessDate);
                            }

                            if (objFATShortEntry.ModifyDate > 0)
                            {
                                objFolder.Modified = System.DateTime.FromFileTime(objFATShortEntry.ModifyDate);
                            }

                            if (this.CalculateFolderInfo(out objFolder, intOffset + 0x0020, (int)p_lngOffsetForRootDirectory, objFATShortEntry, ".", intParentClusterNo))
                            {
                                this.AddObjectInCollection(objFolder);

                                if (m_delFolderFound != null)
                                {
                                    m_delFolderFound(objFolder);
                                }
                            }
                        }
                        else if ((objFATShortEntry.FileAttributes & 0x10) == 0x10)
                        {
                            // A pending long name that is not empty names the folder; otherwise
                            // the 8.3 name is used without a dot. The pending name is used up
                            // either way.
                            if (blisLongName)
                            {
                                strFileName = string.Empty;
                                if (!string.IsNullOrEmpty(strLongFileName))
                                {
                                    strFileName = strFileName.Trim();
                                    strFileName = strLongFileName;
                                }
                                else
                                {
                                    strFileName = Encoding.ASCII.GetString(this.StringToByteArray(BitConverter.ToString(objFATShortEntry.FileName, 0, 8).Replace("-", "")));
                                    strFileName = strFileName.Trim();
                                    strFileName += Encoding.ASCII.GetString(this.StringToByteArray(BitConverter.ToString(objFATShortEntry.FileExtension, 0, 3).Replace("-", "")));
                                }
                                strLongFileName = "";
                                blisLongName = false;
                            }
                            else
                            {
                                // Without a long name, a non-blank extension is joined with a dot;
                                // a blank one leaves trailing spaces, which RemoveInvalidChars
                                // trims.
                                if ((objFATShortEntry.FileExtension[0] != 0x20) || (objFATShortEntry.FileExtension[1] != 0x20) || (objFATShortEntry.FileExtension[2] != 0x20))
                                {
                                    strLongFileName = Encoding.ASCII.GetString(this.StringToByteArray(BitConverter.ToString(objFATShortEntry.FileName, 0, 8).Replace("-", "")));
                                    strLongFileName = strLongFileName.Trim();
                                    strLongFileName += ".";
                                    strLongFileName += Encoding.ASCII.GetString(this.StringToByteArray(BitConverter.ToString(objFATShortEntry.FileExtension, 0, 3).Replace("-", "")));
                                    strFileName = strLongFileName;
                                    strLongFileName = "";
                                }
                                else
                                {
                                    strFileName = Encoding.ASCII.GetString(this.StringToByteArray(BitConverter.ToString(objFATShortEntry.FileName, 0, 8).Replace("-", "")));
                                    strFileName = strFileName.Trim();
                                    strFileName += Encoding.ASCII.GetString(this.StringToByteArray(BitConverter.ToString(objFATShortEntry.FileExtension, 0, 3).Replace("-", "")));
                                }
                            }

                            // The parent is this directory's sector number; CalculateFolderInfo
                            // derives the folder's own FolderNodeNumber from the entry's start
                            // cluster.
                            if (this.CalculateFolderInfo(out objFolder, (int)(p_lngOffsetForRootDirectory + intOffset + 0x0020), (int)p_lngOffsetForRootDirectory, objFATShortEntry, strFileName, p_lngParentFolderID))
                            {
                                this.AddObjectInCollection(objFolder);

                                if (m_delFolderFound != null)
                                {
                                    m_delFolderFound(objFolder);
                                }
                            }

                            // Deleted folders, whose first name byte is 0xE5, are recorded but not
                            // queued, so their contents are never read.
                            if (!objFolder.Deleted)
                            {
                                SubDirectories.Enqueue(objFolder);
                            }
                        }

                        else
                        {
                            // A file entry needs one of read-only, hidden, system or archive
                            // (0x01, 0x02, 0x04, 0x20) and neither volume label nor directory. An
                            // entry with attribute 0x00 matches neither this branch nor any branch
                            // above it, so it is skipped. The 0x0F long-name value passes the
                            // first test, fails the second and reaches its own block below.
                            if ((objFATShortEntry.FileAttributes & 0x01) == 0x01 || (objFATShortEntry.FileAttributes & 0x02) == 0x02 || (objFATShortEntry.FileAttributes & 0x04) == 0x04 || (objFATShortEntry.FileAttributes & 0x20) == 0x20)
                            {
                                if ((objFATShortEntry.FileAttributes & 0x08) != 0x08 && (objFATShortEntry.FileAttributes & 0x10) != 0x10 && objFATShortEntry.FileAttributes != 0x0F)
                                {
                                    // A pending long name that is not empty becomes the file name;
                                    // otherwise the 8.3 name is joined with a dot even when the
                                    // extension is blank.
                                    if (blisLongName)
                                    {
                                        strFileName = string.Empty;
                                        if (!string.IsNullOrEmpty(strLongFileName))
                                        {
                                            strFileName = strFileName.Trim();
                                            strFileName = strLongFileName;
                                        }
                                        else
                                        {
                                            strFileName = Encoding.ASCII.GetString(this.StringToByteArray(BitConverter.ToString(objFATShortEntry.FileName, 0, 8).Replace("-", "")));
                                            strFileName = strFileName.Trim();
                                            strFileName += ".";
                                            strFileName += Encoding.ASCII.GetString(this.StringToByteArray(BitConverter.ToString(objFATShortEntry.FileExtension, 0, 3).Replace("-", "")));
                                        }

                                        strLongFileName = "";
                                        blisLongName = false;
                                    }
                                    else
                                    {
                                        // A blank extension adds no ".".
                                        strFileName = Encoding.ASCII.GetString(this.StringToByteArray(BitConverter.ToString(objFATShortEntry.FileName, 0, 8).Replace("-", "")));
                                        strFileName = strFileName.Trim();
                                        if ((objFATShortEntry.FileExtension[0] != 0x20) || (objFATShortEntry.FileExtension[1] != 0x20) || (objFATShortEntry.FileExtension[2] != 0x20))
                                        {
                                            strFileName += ".";
                                        }
                                        strFileName += Encoding.ASCII.GetString(this.StringToByteArray(BitConverter.ToString(objFATShortEntry.FileExtension, 0, 3).Replace("-", "")));
                                    }
                                    strFileName = strFileName.Trim();
                                    // FileNodeNumber is the entry's offset inside the current
                                    // cluster plus RootDirOffset plus the byte offset of the
                                    // parent cluster. Note that RootDirOffset is added twice. This
                                    // value is the key in FileIDToFileObjMap. The parent is the
                                    // directory's first cluster, taken from p_lngParentFolderID.
                                    if (this.CalculateFileInfo(out objFile, objFATShortEntry, p_lngOffsetForRootDirectory, intOffset + p_lngOffsetForRootDirectory + ((intParentClusterNo - 2L) * BytesPerCluster), strFileName, (int)((p_lngParentFolderID * BytesPerSector - RootDirOffset) / BytesPerCluster + 2)) && objFile != null)
                                    {
                                        // Under a narrower filter, only files whose extension
                                        // matches an enabled flag are stored and raised. The
                                        // others are dropped entirely, so no later call can find
                                        // them, and names without a dot never match.
                                        if (!ScanFilter.ALL)
                                        {
                                            string strExt = null;
                                            if (!string.IsNullOrEmpty(objFile.Name) && objFile.Name.Contains("."))
                                            {
                                                strExt = objFile.Name.Substring(objFile.Name.LastIndexOf("."));
                                                if (!string.IsNullOrEmpty(strExt))
                                                {
                                                    if ((ScanFilter.EDB && strExt.Equals(".edb", StringComparison.OrdinalIgnoreCase)) ||
                                                    (ScanFilter.OST && strExt.Equals(".ost", StringComparison.OrdinalIgnoreCase)) ||
                                                    (ScanFilter.PST && strExt.Equals(".pst", StringComparison.OrdinalIgnoreCase)) ||
                                                    (ScanFilter.BAT && strExt.Equals(".bat", StringComparison.OrdinalIgnoreCase)) ||
                                                    (ScanFilter.DBX && strExt.Equals(".dbx", StringComparison.OrdinalIgnoreCase)) ||
                                                    (ScanFilter.EML && strExt.Equals(".eml", StringComparison.OrdinalIgnoreCase)) ||
                                                    (ScanFilter.MSG && strExt.Equals(".msg", StringComparison.OrdinalIgnoreCase)) ||
                                                    (ScanFilter.NSF && strExt.Equals(".nsf", StringComparison.OrdinalIgnoreCase)) ||
                                                    (ScanFilter.OLM && strExt.Equals(".olm", StringComparison.OrdinalIgnoreCase)))
                                                    {
                                                        // An .edb match is wrapped in an EDBFile, and the
                                                        // wrapper rather than the SysFile is stored and
                                                        // raised.
                                                        if (objFile.Name.EndsWith("edb", StringComparison.OrdinalIgnoreCase))
                                                        {
                                                            objEDBFile = new EDBFile(objFile);
                                                            this.AddObjectInCollection(objEDBFile);
                                                            if (m_delFileFound != null)
                                                            {
                                                                m_delFileFound(objEDBFile);
                                                            }
                                                        }
                                                        else
                                                        {
                                                            this.AddObjectInCollection(objFile);
                                                            if (m_delFileFound != null)
                                                            {
                                                                m_delFileFound(objFile);
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // Under ALL, any name ending in "edb", with or without
                                            // a dot before it, becomes an EDBFile, for example
                                            // "archive.xedb".
                                            if (objFile.Name.EndsWith("edb", StringComparison.OrdinalIgnoreCase))
                                            {
                                                objEDBFile = new EDBFile(objFile);
                                                this.AddObjectInCollection(objEDBFile);
                                                if (m_delFileFound != null)
                                                {
                                                    m_delFileFound(objEDBFile);
                                                }
                                            }
                                            else
                                            {
                                                this.AddObjectInCollection(objFile);
                                                if (m_delFileFound != null)
                                                {
                                                    m_delFileFound(objFile);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            // A 0x0F entry carries a piece of a long name in three parts. Every
                            // "FF" in their hex text is dropped, the rest is decoded as UTF-16LE,
                            // and NULs are removed.
                            if (objFATShortEntry.FileAttributes == 0x0F)
                            {
                                objHandle = GCHandle.Alloc(btDataBuffer, GCHandleType.Pinned);
                                ptrHandler = objHandle.AddrOfPinnedObject();
                                objFATLongEntry = new FAT32CommonStructures.FATLongEntry();
                                Marshal.Copy(btDataBuffer, intOffset, ptrHandler, 32);
                                objFATLongEntry = (FAT32CommonStructures.FATLongEntry)Marshal.PtrToStructure(ptrHandler, typeof(FAT32CommonStructures.FATLongEntry));
                                objHandle.Free();

                                blisLongName = true;

                                string strPartFileName = Encoding.Unicode.GetString(this.StringToByteArray(BitConverter.ToString(objFATLongEntry.FileNameFirstPart).Replace("-", "").Replace("FF", "")
                                                                            + BitConverter.ToString(objFATLongEntry.FileNameSecondPart).Replace("-", "").Replace("FF", "")
                                                                            + BitConverter.ToString(objFATLongEntry.FileNameThirdPart).Replace("-", "").Replace("FF", ""))).Replace("\0", "");
                                // Long-name entries come before their short entry in reverse
                                // order, so each new piece goes in front, and the last one read
                                // before the short entry supplies the start of the name.
                                strLongFileName = strPartFileName + strLongFileName;
                                strPartFileName = null;
                            }
                        }

                        intOffset += 0x0020;
                        if (intOffset >= BytesPerCluster)
                        {
                            // The next cluster is looked up from intParentClusterNo: the cluster
                            // this node was read from, or the one named by this directory's "."
                            // entry.
                            uint uintStartClusterNumber = (uint)intParentClusterNo;
                            uint uintClusterNumber = CalculateNextClusterNumberFromFAT(ref uintStartClusterNumber);
                            // Values below 2 end the directory, and 0 is among them because a
                            // failed FAT read returns it. The bad-cluster and end-of-chain values
                            // from 0x0FFFFFF7 up end it too.
                            if (uintClusterNumber < 2 || uintClusterNumber >= 0x0FFFFFF7)
                            {
                                break;
                            }
                            // Same cluster-to-offset rule as elsewhere: with RootDirOffset 1040384
                            // and 4096-byte clusters, cluster 7 starts at 1040384 + 5 * 4096 =
                            // 1060864.
                            long lonClusterOffset = (RootDirOffset + ((uintClusterNumber - 2) * BytesPerCluster));
                            // The visited set is shared with directory starts, so a continuation
                            // cluster already read by any route, including a chain that loops, is
                            // not read again.
                            if (!this.MarkOffsetVisited(lonClusterOffset))
                            {
                                break;
                            }
                            // This flag makes CalculateFolderInfo treat folders found in the
                            // continuation cluster as deeper children. The flag is reset to false
                            // after the loop below, so the outer call also clears it once the
                            // recursion returns.
                            DataExceedInNextCluster = true;
                            // The continuation cluster is read recursively with the same root and
                            // parent id and the long name still pending. The outer loop keeps
                            // going with intOffset past BytesPerCluster, which ends it because
                            // intReadActualBytes is only one cluster.
                            ReadNode(lonClusterOffset, p_lngOffsetForRootDirectory, ref uintClusterNumber, p_lngParentFolderID, blisLongName ? strLongFileName : null);
                        }
                    }
                }

                DataExceedInNextCluster = false;

                // Also true when the loop ended at an end entry or at the end of the chain.
                blResult = true;
            }
            catch (Exception exp)
            {
                // An exception ends this node early; entries already recorded and events already
                // raised stay.
                this.m_objHelper.LogError(exp);
            }
            finally
            {
                btDataBuffer = null;
                objFile = null;
                objFolder = null;
                objFolderID = null;
                strLongFileName = null;
                strFileName = null;
            }

            return blResult;
        }

        /// <summary>
        /// This method combines the high bytes with the start cluster.
        /// </summary>
        /// <param name="p_HighByte"></param>
        /// <param name="p_StartCluster"></param>
        /// <returns></returns>
        private uint AddHigherByteToStartCluster(byte[] p_HighByte, ushort p_StartCluster)
        {
            byte[] bClusterArray = null;
            uint uiClusterValue = 0;
            try
            {
                // Builds a 4-byte little-endian value from the low word's two bytes, then
                // p_HighByte[0], then p_HighByte[1] only when both high bytes are nonzero;
                // otherwise byte 3 stays 0. Example: low 0x0003 with high bytes {0x01, 0x00} gives
                // bytes 03 00 01 00, which is 65539.
                byte[] temp = BitConverter.GetBytes(p_StartCluster);
                bClusterArray = new byte[temp.Length + 2];

                for (int i = 0; i < temp.Length; i++)
                {
                    bClusterArray[i] = temp[i];
                }

                bClusterArray[temp.Length] = p_HighByte[0];
                if (p_HighByte[0] != 0 && p_HighByte[1] != 0)
                {
                    bClusterArray[temp.Length + 1] = p_HighByte[1];
                }
                else if (p_HighByte[0] != 0)
                {
                    bClusterArray[temp.Length + 1] = 0;// As p_HighByte[1] = 0
                }
                uiClusterValue = BitConverter.ToUInt32(bClusterArray, 0);
            }
            catch (Exception exp)
            {
                this.m_objHelper.LogError(exp);
            }
            return uiClusterValue;
        }

        /// <summary>
        /// Builds a SysFolder from a short entry. ClusterNo is the start cluster, and
        /// FolderNodeNumber is the sector of that cluster, or the root sector for cluster 0.
        /// ParentFolderID comes from p_lngParentFolderID or the root sector, and FolderPath is
        /// built from the folders already recorded.
        /// </summary>
        internal bool CalculateFolderInfo(out SysFolder p_objFolder, int p_intOffset, int p_offsetforRootDirectory, FAT32CommonStructures.FATShortEntry p_objShortFileEntry, string p_strFolderName, long p_lngParentFolderID)
        {
            string strStartCluster = string.Empty;
            FAT32CommonStructures.FAT32FolderID objFolderID = null;
            bool blResult = false;
            object objGenerics = null;
            p_objFolder = null;

            try
            {
                p_objFolder = new SysFolder();

                // The start cluster goes through a decimal string before it is used as a number; a
                // zero high word uses the low word alone.
                if (p_objShortFileEntry.StartClusterHigh[0] != 0x00 || p_objShortFileEntry.StartClusterHigh[1] != 0x00)
                {
                    strStartCluster = this.AddHigherByteToStartCluster(p_objShortFileEntry.StartClusterHigh, p_objShortFileEntry.StartClusterLow).ToString();
                }
                else
                {
                    strStartCluster = Convert.ToUInt32(p_objShortFileEntry.StartClusterLow).ToString();
                }

                objFolderID = new FAT32CommonStructures.FAT32FolderID();
                objFolderID.ClusterNo = Convert.ToInt32(strStartCluster);
                // Cluster 0 in a directory entry refers to the root, so such a folder gets the
                // root's sector as both its own id and its parent.
                if (strStartCluster.Equals("0")) //Set For Root Folder
                {
                    p_objFolder.ParentFolderID = p_offsetforRootDirectory / BytesPerSector;
                    objFolderID.FolderNodeNumber = Convert.ToUInt32(p_offsetforRootDirectory / BytesPerSector);
                }
                else if (this.DataExceedInNextCluster == false) //Set For Other Folder In Root Directory i.e. Level 1Child
                {

                    if (p_lngParentFolderID != 0)
                    {
                        p_objFolder.ParentFolderID = p_lngParentFolderID;
                    }
                    else
                    {
                        p_objFolder.ParentFolderID = p_offsetforRootDirectory / BytesPerSector;
                    }

                    // Sector number of the folder's first cluster: the root sector plus (cluster -
                    // 2) * SectorsPerCluster. Example: root sector 2032, cluster 5 and 8 sectors
                    // per cluster give 2056, which ProcessChildNodes turns back into 2056 * 512 =
                    // 1052672.
                    objFolderID.FolderNodeNumber = Convert.ToUInt32(p_offsetforRootDirectory / BytesPerSector)
                        + ((Convert.ToUInt32(strStartCluster) - 2) * SectorsPerCluster);
                }
                else //Set For Folder In Child Node i.e Level 2Child,Level 3Child oand So on
                {
                    // Both branches compute the same FolderNodeNumber and differ only in the
                    // parent; here p_lngParentFolderID is used even when it is zero.
                    p_objFolder.ParentFolderID = p_lngParentFolderID;
                    objFolderID.FolderNodeNumber = Convert.ToUInt32(p_offsetforRootDirectory / BytesPerSector)
                    + ((Convert.ToUInt32(strStartCluster) - 2) * SectorsPerCluster);
                }

                // 0xE5 as the first name byte marks a deleted entry.
                if (p_objShortFileEntry.FileName[0] == 0xE5)
                {
                    p_objFolder.Deleted = true;
                }
                else
                {
                    p_objFolder.Deleted = false;
                }

                p_strFolderName = this.RemoveInvalidChars(p_strFolderName);

                p_objFolder.FolderID = objFolderID;
                p_objFolder.Name = p_strFolderName;
                // Last access keeps only a date (time 0), while creation and modification combine
                // date and time.
                p_objFolder.LastAccess = this.GetDateTime(p_objShortFileEntry.LastAccessDate, 0);
                p_objFolder.Created = this.GetDateTime(p_objShortFileEntry.CreateDate, p_objShortFileEntry.CreateTime);
                p_objFolder.Modified = this.GetDateTime(p_objShortFileEntry.ModifyDate, p_objShortFileEntry.ModifyTime);

                objGenerics = p_objFolder;
                // SetPath runs before the folder is added to the maps, so its path comes from its
                // ancestors already in FolderIDToFolderObjMap.
                this.SetPath(ref objGenerics);
                blResult = true;
            }
            catch (Exception exp)
            {
                blResult = false;
                this.m_objHelper.LogError(exp);
            }
            return blResult;
        }

        protected byte[] StringToByteArray(string p_strhexString)
        {
            // Reverses BitConverter.ToString with the dashes removed: each pair of hex digits
            // becomes one byte, so "4142" gives {0x41, 0x42}. An odd-length input makes the last
            // Substring call throw.
            int intNumberChars = p_strhexString.Length;
            byte[] bytes = new byte[intNumberChars / 2];
            for (int i = 0; i < intNumberChars; i += 2)
                bytes[i / 2] = Convert.ToByte(p_strhexString.Substring(i, 2), 16);
            return bytes;
        }

        protected System.DateTime GetDateTime(uint p_uiDate, uint p_uiTime)
        {
            ushort usYear = 0;
            ushort usMonth = 0;
            ushort usDay = 0;
            ushort usHour = 0;
            ushort usMinute = 0;
            ushort usSecond = 0;
            System.DateTime retVal = new DateTime();
            try
            {
                // A zero date yields DateTime.MinValue. An impossible field such as month 0 makes
                // the constructor throw, which is logged and leaves the default DateTime, the same
                // value.
                if (p_uiDate == 0)
                {
                    return System.DateTime.MinValue;
                }
                // FAT date layout: bits 15-9 are years since 1980, bits 8-5 the month and bits 4-0
                // the day. Shifting left inside a ushort drops the higher fields, and the right
                // shift then isolates the one wanted.
                usYear = (ushort)(p_uiDate >> 9);
                usYear += 1980;

                usMonth = (ushort)(p_uiDate << 7);
                usMonth >>= 12;

                usDay = (ushort)(p_uiDate << 11);
                usDay >>= 11;

                // FAT time layout: bits 15-11 are the hour, bits 10-5 the minute and bits 4-0 the
                // seconds in 2-second units. Example: time 31690 (15 << 11 | 30 << 5 | 10) gives
                // 15:30:20.
                usHour = (ushort)(p_uiTime >> 11);

                usMinute = (ushort)(p_uiTime << 5);
                usMinute >>= 10;

                usSecond = (ushort)(p_uiTime << 11);
                usSecond >>= 11;
                usSecond *= 2;

                retVal = new DateTime(usYear, usMonth, usDay, usHour, usMinute, usSecond);
            }
            catch (Exception exp)
            {
                this.m_objHelper.LogError(exp);
            }
            return retVal;
        }

        /// <summary>
        /// Calculate File Info
        /// </summary>
        /// <param name="p_objFile">To Pass Fat Files</param>
        /// <param name="p_objShrotFileEntry">To pass objShrotFileEntry</param>
        private bool CalculateFileInfo(out SysFile p_objFile, FAT32CommonStructures.FATShortEntry p_objShrotFileEntry, long p_lngOffsetForRootDirectory, long p_lngOffset, string p_strFileName, int p_intParentClusterNo)
        {
            uint uiStartCluster = 0;
            FileID objFileID = null;
            FolderID objFolderID = null;
            bool blResult = false;
            long lngDataLen = 0;
            long llClusterLen = 0;
            ulong ulNextCluster = 0;
            object objGenerics = null;
            string strParentFolderName = null;

            long llClusterOffset = 0;
            long llActualOffset = 0;

            p_objFile = null;

            try
            {
                p_objFile = new SysFile();
                objFileID = new FileID();
                if (p_objShrotFileEntry.StartClusterHigh[0] != 0x00 || p_objShrotFileEntry.StartClusterHigh[1] != 0x00)
                {
                    uiStartCluster = AddHigherByteToStartCluster(p_objShrotFileEntry.StartClusterHigh, p_objShrotFileEntry.StartClusterLow);
                }
                else
                {
                    uiStartCluster = Convert.ToUInt32(p_objShrotFileEntry.StartClusterLow);
                }

                p_strFileName = this.RemoveInvalidChars(p_strFileName);
                // FileNodeNumber is the offset computed by ReadNode, and Read later rereads the
                // entry there.
                objFileID.FileNodeNumber = p_lngOffset;
                if (p_objFile.ParentFolderIDs == null)
                {
                    p_objFile.ParentFolderIDs = new List<FolderID>();
                }
                objFolderID = new FolderID();
                // Turns the parent cluster back into its sector number. Example: cluster 5,
                // 4096-byte clusters, RootDirOffset 1040384 and 512-byte sectors give (3 * 4096 +
                // 1040384) / 512 = 2056, which is CalculateFolderInfo's key for that folder.
                objFolderID.FolderNodeNumber = ((p_intParentClusterNo - 2L) * this.BytesPerCluster + this.RootDirOffset) / this.BytesPerSector;
                objFolderID.ReaderID = this.ReaderID;
                p_objFile.ParentFolderIDs.Add(objFolderID);

                if (p_objShrotFileEntry.FileName[0] == 0xE5)
                {
                    p_objFile.Deleted = true;
                }
                else
                {
                    p_objFile.Deleted = false;
                }

                p_objFile.Name = p_strFileName;
                p_objFile.LastAccess = this.GetDateTime(p_objShrotFileEntry.LastAccessDate, 0);
                p_objFile.Modified = this.GetDateTime(p_objShrotFileEntry.ModifyDate, p_objShrotFileEntry.ModifyTime);
                p_objFile.Created = this.GetDateTime(p_objShrotFileEntry.CreateDate, p_objShrotFileEntry.CreateTime);

                p_objFile.ActualSize = p_objShrotFileEntry.SizeOfFile;

                if (p_objShrotFileEntry.SizeOfFile == 0)
                {
                    // A zero-byte file reports 0 on disk.
                    p_objFile.SizeOnDisk = p_objShrotFileEntry.SizeOfFile;
                }
                else
                {
                    // Size on disk is rounded up to whole clusters: 8192 bytes with 4096-byte
                    // clusters gives 8192, 8193 gives 12288.
                    p_objFile.SizeOnDisk = (((long)p_objShrotFileEntry.SizeOfFile + BytesPerCluster - 1) / BytesPerCluster) * BytesPerCluster;
                }

                if (p_objFile.Offsets == null)
                {
                    p_objFile.Offsets = new List<long>();
                }

                if (p_objFile.Sizes == null)
                {
                    p_objFile.Sizes = new List<long>();
                }

                p_objFile.IsDataResident = false;

                // The first run starts at the byte offset of the start cluster, and this offset,
                // unlike FileNodeNumber, includes PartitionOffset.
                llClusterOffset = ((uiStartCluster - 2) * this.BytesPerCluster + this.RootDirOffset) + PartitionOffset;

                if (m_delGetActualOffset != null)
                {
                    // The host may move the offset, and a result of 0 or less keeps the computed
                    // one.
                    llActualOffset = m_delGetActualOffset(llClusterOffset);
                }

                if (llActualOffset > 0)
                {
                    p_objFile.Offsets.Add(llActualOffset);
                }
                else
                {
                    p_objFile.Offsets.Add(llClusterOffset);
                }

                // Walks the FAT chain to build extents: Offsets holds the start of each run of
                // consecutive clusters and Sizes holds its length. The walk stops once a cluster
                // has been counted for every byte of SizeOfFile.
                while (true)
                {
                    if (lngDataLen >= p_objShrotFileEntry.SizeOfFile)
                    {
                        break;
                    }

                    ulNextCluster = uiStartCluster;
                    ulong ulClusterValue = CalculateNextClusterNumberFromFAT(ref uiStartCluster);


                    // The chain ends on an end-of-chain value (0x0FFFFFF8 to 0x0FFFFFFF), on 0
                    // (also returned when a read fails), or on a cluster that points to itself.
                    if (ulClusterValue >= 0x0FFFFFF8 || ulClusterValue == 0 || uiStartCluster == ulClusterValue) //To handle infinite loop
                    {
                        break;
                    }
                    // A cluster that does not directly follow the previous one starts a new run,
                    // and the finished run's size is the clusters counted for it plus the one it
                    // began with. Example: 4096-byte clusters, size 10000 and chain 10, 11, 20
                    // give Offsets for 10 and 20 and Sizes 8192 and, after the loop, 4096.
                    if (Convert.ToBoolean(ulClusterValue) && ((ulClusterValue - ulNextCluster) != 1))
                    {
                        llClusterOffset = (((long)ulClusterValue - 2) * this.BytesPerCluster + this.RootDirOffset) + PartitionOffset;
                        if (m_delGetActualOffset != null)
                        {
                            llActualOffset = m_delGetActualOffset(llClusterOffset);
                        }

                        if (llActualOffset > 0)
                        {
                            p_objFile.Offsets.Add(llActualOffset);
                        }
                        else
                        {
                            p_objFile.Offsets.Add(llClusterOffset);
                        }
                        p_objFile.Sizes.Add((llClusterLen + this.BytesPerCluster));
                        llClusterLen = 0;
                        lngDataLen += this.BytesPerCluster;
                        uiStartCluster = (uint)ulClusterValue;
                    }
                    else
                    {
                        // Consecutive clusters only lengthen the current run.
                        uiStartCluster = (uint)ulClusterValue;
                        llClusterLen += this.BytesPerCluster;
                        lngDataLen += this.BytesPerCluster;
                    }
                }

                // A file in a single run gets its exact size rather than a whole-cluster length,
                // while a fragmented file gets cluster multiples for every run, including the
                // last.
                if (p_objFile.Sizes.Count != 0)
                {
                    p_objFile.Sizes.Add(llClusterLen + this.BytesPerCluster);
                }
                else
                {
                    p_objFile.Sizes.Add(p_objShrotFileEntry.SizeOfFile);
                }

                p_objFile.FileID = objFileID;
                p_objFile.FileID.ParentFolderID = objFolderID;

                if (p_objFile != null)
                {
                    objGenerics = p_objFile;
                    this.SetPath(ref objGenerics);
                }

                if (p_objFile.FilePath != null)
                {
                    if (p_objFile.ParentFolderNames == null)
                    {
                        p_objFile.ParentFolderNames = new List<string>();
                    }
                    // Each path's second-to-last segment is the parent folder name: "P\Docs\a.pst"
                    // gives "Docs", and a root file's "P\a.pst" gives the partition name "P".
                    foreach (var path in p_objFile.FilePath)
                    {
                        if (!string.IsNullOrEmpty(path))
                        {
                            strParentFolderName = path;
                            strParentFolderName = strParentFolderName.Substring(0, strParentFolderName.LastIndexOf(Path.DirectorySeparatorChar));
                            strParentFolderName = strParentFolderName.Substring(strParentFolderName.LastIndexOf(Path.DirectorySeparatorChar) + 1);
                            p_objFile.ParentFolderNames.Add(strParentFolderName);
                            strParentFolderName = string.Empty;
                        }
                    }
                }
                blResult = true;
            }
            catch (Exception exp)
            {
                // On an exception p_objFile is still the partly filled object; ReadNode ignores it
                // because the result is false.
                blResult = false;
                this.m_objHelper.LogError(exp);
            }
            return blResult;
        }

        private bool ProcessChildNodes()
        {
            bool blResult = false;
            SysFolder objFolder;
            long lngOffset = 0;
            FAT32CommonStructures.FAT32FolderID objFolderID;
            // Returns false only on an empty queue or a null entry, which ends NormalScan's loop.
            // A failed directory read still returns true, so the remaining folders are processed.
            if (SubDirectories.Count == 0)
            {
                return blResult;
            }
            objFolder = this.SubDirectories.Dequeue();
            if (objFolder == null)
            {
                return blResult;
            }
            objFolderID = (FAT32CommonStructures.FAT32FolderID)objFolder.FolderID;

            // FolderNodeNumber is a sector number, so multiplying by BytesPerSector gives the
            // directory's partition-relative byte offset, for example 2056 * 512 = 1052672.
            lngOffset = objFolderID.FolderNodeNumber * this.BytesPerSector;
            this.ReadDirEntry(lngOffset);
            blResult = true;
            return blResult;
        }

        private void ReadMetaData()
        {
            MemoryStream objMemoryStream = null;
            BinaryReader objReader = null;
            try
            {
                if (this.BootSectorBlock != null && this.BootSectorBlock.Length > 0)
                {
                    objMemoryStream = new MemoryStream(BootSectorBlock);
                    objReader = new BinaryReader(objMemoryStream);
                    if (objReader != null && objMemoryStream != null)
                    {
                        // Boot-sector fields read in order: bytes per sector at 11, sectors per
                        // cluster at 13, reserved sectors at 14 and FAT count at 16. Skipping 19
                        // bytes from 17 reaches sectors per FAT at 36, and skipping 4 from 40
                        // reaches the root cluster at 44.
                        objMemoryStream.Position = 11;
                        short shrtBytesPerSector = objReader.ReadInt16();
                        byte btSectorsPerCluster = objReader.ReadByte();
                        // Bytes per sector must be a power of two from 512 to 4096, and sectors
                        // per cluster a nonzero power of two. The throw is caught below, so the
                        // reader keeps whatever geometry it already held and only the log records
                        // the failure.
                        if (shrtBytesPerSector < 512 || shrtBytesPerSector > 4096 || (shrtBytesPerSector & (shrtBytesPerSector - 1)) != 0
                            || btSectorsPerCluster == 0 || (btSectorsPerCluster & (btSectorsPerCluster - 1)) != 0)
                        {
                            throw new InvalidDataException("Invalid FAT32 boot sector geometry");
                        }
                        this.BytesPerSector = shrtBytesPerSector;
                        this.SectorsPerCluster = btSectorsPerCluster;
                        this.NoOfReservedSectors = objReader.ReadInt16();
                        this.NoOfFATs = objReader.ReadByte();
                        objMemoryStream.Position += 19;
                        this.SectorsPerFAT = objReader.ReadInt32();
                        objMemoryStream.Position += 4;
                        this.RootDirFirstCluster = objReader.ReadInt32();
                        this.BytesPerCluster = (this.BytesPerSector) * this.SectorsPerCluster;
                        // RootDirOffset is the byte offset of the first data cluster (cluster 2),
                        // computed as reserved sectors plus all FAT copies, multiplied by
                        // BytesPerSector. Example: 32 reserved sectors, 2 FATs of 1000 sectors
                        // each and 512-byte sectors give (32 + 2000) * 512 = 1040384.
                        this.RootDirOffset = ((NoOfReservedSectors + (NoOfFATs * SectorsPerFAT)) * BytesPerSector);
                    }
                }
            }
            catch (Exception exp)
            {
                this.m_objHelper.LogError(exp);
            }
            finally
            {
                if (objReader != null)
                {
                    objReader.Close();
                    objReader = null;
                }
                if (objMemoryStream != null)
                {
                    objMemoryStream.Close();
                    objMemoryStream = null;
                }
            }
        }

        private void AddObjectInCollection(object p_objReadObject)
        {
            SysFolder objFolder = null;
            List<object> containerList = null;
            try
            {
                // A new list for each call. For folders it becomes the parent's list only when the
                // parent has none yet, and for files it is passed to AddFileInCollection for the
                // same purpose.
                containerList = new List<object>();
                if (this.FolderToSubObjectsMap == null)
                {
                    this.FolderToSubObjectsMap = new Dictionary<long, List<object>>();
                }
                if (p_objReadObject.GetType() == typeof(SysFolder))
                {
                    objFolder = (SysFolder)p_objReadObject;

                    // Folders named "." are not recorded; these are a directory's own entry and
                    // volume labels.
                    if (objFolder != null && (!string.IsNullOrEmpty(objFolder.Name)) && objFolder.Name.Equals("."))
                    {
                        return;
                    }

                    if (this.FolderIDToFolderObjMap == null)
                    {
                        this.FolderIDToFolderObjMap = new Dictionary<int, SysFolder>();
                    }

                    // The first folder recorded for a sector number wins, and a later one with the
                    // same number is not stored.
                    if (objFolder.FolderID != null && !this.FolderIDToFolderObjMap.ContainsKey((int)objFolder.FolderID.FolderNodeNumber))
                    {
                        this.FolderIDToFolderObjMap[(int)objFolder.FolderID.FolderNodeNumber] = objFolder;
                    }

                    if (this.FolderToSubObjectsMap == null)
                    {
                        this.FolderToSubObjectsMap = new Dictionary<long, List<object>>();
                    }

                    if (!this.FolderToSubObjectsMap.ContainsKey(objFolder.ParentFolderID))
                    {

                        containerList.Add(objFolder);
                        this.FolderToSubObjectsMap.Add(objFolder.ParentFolderID, containerList);
                    }
                    else
                    {
                        containerList = this.FolderToSubObjectsMap[objFolder.ParentFolderID];
                        containerList.Add(objFolder);
                        this.FolderToSubObjectsMap[objFolder.ParentFolderID] = containerList;
                    }
                    containerList = null;
                    containerList = new List<object>();
                    // Gives every recorded folder its own list, possibly empty, so
                    // GetFolderObjects returns an empty array rather than null for it.
                    if (!this.FolderToSubObjectsMap.ContainsKey(objFolder.FolderID.FolderNodeNumber))
                    {
                        this.FolderToSubObjectsMap.Add(objFolder.FolderID.FolderNodeNumber, containerList);
                    }
                }
                else
                {
                    containerList = AddFileInCollection(p_objReadObject, containerList);                    
                }
            }
            catch (Exception exp)
            {
                this.m_objHelper.LogError(exp);
            }
            finally
            {
                objFolder = null;
                containerList = null;                
            }
        }

        private void SetPath(ref object p_objGeneric)
        {
            SysFile objFile = null;
            SysFolder objFolder = null;
            string strPath = null;
            try
            {
                if (p_objGeneric != null)
                {
                    if (p_objGeneric.GetType() == typeof(SysFile))
                    {
                        objFile = (SysFile)p_objGeneric;
                        // A file's path starts as its own name and gains its folders' names in
                        // front.
                        strPath = objFile.Name;

                        if (objFile.FilePath == null)
                        {
                            objFile.FilePath = new List<string>();
                        }

                        // Produces one path for each parent id.
                        if (objFile.ParentFolderIDs != null && objFile.ParentFolderIDs.Count > 0)
                        {
                            for (int intCount = 0; intCount < objFile.ParentFolderIDs.Count; intCount++)
                            {
                                GetParentName(((int)objFile.ParentFolderIDs[intCount].FolderNodeNumber), ref strPath);
                                strPath = GetCorrectPath(strPath);
                                objFile.FilePath.Add(strPath);
                            }
                        }
                    }
                    else if (p_objGeneric.GetType() == typeof(SysFolder))
                    {
                        objFolder = (SysFolder)p_objGeneric;
                        strPath = objFolder.Name;
                        GetParentName(((int)objFolder.ParentFolderID), ref strPath);
                        strPath = GetCorrectPath(strPath);
                        objFolder.FolderPath = strPath;
                    }
                }
            }
            catch (Exception exp)
            {
                this.m_objHelper.LogError(exp);
            }
        }

        /// <summary>
        /// To Serialize
        /// </summary>        
        /// <returns></returns>
        public bool Serialize(string p_filePath)
        {
            Stream objFileStream = null;
            try
            {
                BinaryFormatter objFormatter = new BinaryFormatter();
                if (string.IsNullOrEmpty(p_filePath))
                {
                    return false;
                }
                // FileMode.Create replaces any existing file. Only m_objAppVar is written, so
                // event handlers and the visited set are not saved.
                objFileStream = File.Open(p_filePath, FileMode.Create);

                objFormatter.Serialize(objFileStream, this.m_objAppVar);

                return true;
            }
            catch (Exception exp)
            {
                this.m_objHelper.LogError(exp);
                return false;
            }
            finally
            {
                if (objFileStream != null)
                {
                    objFileStream.Close();
                }
            }
        }

        public bool DeSerialize(string p_filePath)
        {
            Stream objFileStream = null;
            try
            {
                BinaryFormatter objFormatter = new BinaryFormatter();
                // The binder below limits which types the formatter may create from the file.
                objFormatter.Binder = new AppVariablesBinder();

                if (string.IsNullOrEmpty(p_filePath))
                {
                    return false;
                }
                // A missing file returns false without logging.
                if (!File.Exists(p_filePath))
                {
                    return false;
                }
                objFileStream = File.Open(p_filePath, FileMode.Open);

                // Replaces the whole state object, so geometry, maps, queue, filter and stop flag
                // all come from the file; the visited set and event handlers stay as they were.
                this.m_objAppVar = (FAT32AppVariables)objFormatter.Deserialize(objFileStream);

                return true;
            }
            catch (Exception exp)
            {
                this.m_objHelper.LogError(exp);
                return false;
            }
            finally
            {
                if (objFileStream != null)
                {
                    objFileStream.Close();
                }
            }
        }

        string GetCorrectPath(string p_strPath)
        {
            if (p_strPath != null)
            {
                // "." + separator + "." becomes the partition root, such as "P\". A path starting
                // with "." loses everything up to its first separator, so ".\Docs" becomes
                // "P\Docs". Any other path is only prefixed, so "Docs\a.pst" becomes
                // "P\Docs\a.pst".
                if (p_strPath.Equals("." + Path.DirectorySeparatorChar + "."))
                {
                    p_strPath = PartitionName + Path.DirectorySeparatorChar;
                }
                else
                {
                    if (p_strPath.StartsWith("."))
                    {
                        p_strPath = p_strPath.Remove(0, p_strPath.IndexOf(Path.DirectorySeparatorChar) + 1);
                    }
                    p_strPath = PartitionName + Path.DirectorySeparatorChar + p_strPath;
                }
            }
            return p_strPath;
        }

        private bool GetParentName(int p_intParentID, ref string p_strName)
        {
            bool blResult = false;
            SysFolder objFolder = null;
            try
            {
                // Walks up FolderIDToFolderObjMap and puts each ancestor's name in front, until an
                // id is missing from the map. Example: "a.pst" in Docs (2056, parent 2032) gives
                // "Docs\a.pst" when 2032 is not in the map. The return value is always false, and
                // the result is p_strName.
                while (this.FolderIDToFolderObjMap != null && this.FolderIDToFolderObjMap.ContainsKey(p_intParentID))
                {
                    objFolder = this.FolderIDToFolderObjMap[p_intParentID];
                    if (objFolder != null)
                    {
                        p_strName = objFolder.Name + Path.DirectorySeparatorChar + p_strName;
                    }

                    // A folder that names itself as parent ends the walk instead of repeating it.
                    if ((int)objFolder.ParentFolderID == p_intParentID)
                    {
                        break;
                    }

                    p_intParentID = (int)objFolder.ParentFolderID;
                }
            }
            catch (Exception exp)
            {
                this.m_objHelper.LogError(exp);
            }

            return blResult;
        }

        private bool DecodeDataRunByte(byte p_bytDataRunInfo, out int p_allocClusterBytes, out int p_dataClustersBytes)
        {
            bool blResult = false;
            p_allocClusterBytes = 0;
            p_dataClustersBytes = 0;
            try
            {
                // Splits one byte into nibbles, the low one into p_allocClusterBytes and the high
                // one into p_dataClustersBytes, so 0x31 gives 1 and 3. Returns true only when the
                // low nibble is nonzero.
                p_allocClusterBytes = p_bytDataRunInfo & 0x0F;
                p_dataClustersBytes = p_bytDataRunInfo & 0xF0;
                p_dataClustersBytes = p_dataClustersBytes >> 4;

                if (p_allocClusterBytes > 0)
                {
                    blResult = true;
                }
            }

            catch (Exception exp)
            {
                this.m_objHelper.LogError(exp);
            }
            return blResult;
        }

        private ulong ConvertToUlong(BinaryReader binRead, int p_ibytesToRead)
        {
            ulong addValue = 0;
            try
            {
                // Puts p_ibytesToRead bytes at the low end of an 8-byte array, reads it as a ulong
                // and scales by 4096; on a little-endian machine bytes {0x10, 0x00} give 16 * 4096
                // = 65536. More than 8 bytes make the copy throw, which is logged and returns 0.
                byte[] data = new byte[8];
                byte[] buffer = binRead.ReadBytes(p_ibytesToRead);
                copyBytesReverse(data, buffer);
                addValue = BitConverter.ToUInt64(data, 0);
                addValue *= 4096;
            }

            catch (Exception exp)
            {
                this.m_objHelper.LogError(exp);
            }

            return addValue;
        }

        private void copyBytesReverse(byte[] dest, byte[] source)
        {
            // Copies each source byte to the same index in dest, walking from the last index down,
            // so the order is kept. dest has to be at least as long as source.
            for (int index = source.Length - 1; index >= 0; index--)
            {
                dest[index] = source[index];
            }
        }

        private bool ReadDirEntry(long p_lngOffset)
        {
            bool blResult = false;
            uint uintStartClusterNumber = 0;
            long lngParentFolderID = 0;

            // The root starts at cluster 2; a subfolder's "." entry gives its own cluster.
            uintStartClusterNumber = 2;
            // The directory's sector number serves as its id: the root at RootDirOffset 1040384
            // with 512-byte sectors is 2032.
            lngParentFolderID = p_lngOffset / this.BytesPerSector;

            // A start that was already read counts as success, so revisiting a folder neither
            // rereads it nor fails the scan.
            if (!this.MarkOffsetVisited(p_lngOffset))
            {
                return true;
            }

            blResult = ReadNode(p_lngOffset, this.RootDirOffset, ref uintStartClusterNumber, lngParentFolderID, null);

            return blResult;
        }

        private bool MarkOffsetVisited(long p_lngOffset)
        {
            // Created on first use when no scan has reset it. Returns true only the first time an
            // offset is seen, and records it then.
            if (this.m_dictVisitedOffsets == null)
            {
                this.m_dictVisitedOffsets = new Dictionary<long, bool>();
            }
            if (this.m_dictVisitedOffsets.ContainsKey(p_lngOffset))
            {
                return false;
            }
            this.m_dictVisitedOffsets.Add(p_lngOffset, true);
            return true;
        }

        internal string RemoveInvalidPathChars(string p_inputStr)
        {
           
            try
            {
                // Replaces each character listed by Path.GetInvalidPathChars with '_'; a null
                // input comes back null, because the exception is swallowed.
                char[] invalidPathChars = Path.GetInvalidPathChars();
                foreach (char invalidChar in invalidPathChars)
                {
                    p_inputStr = p_inputStr.Replace(invalidChar, '_');
                }
            }
            catch (Exception)
            {
            }
            return p_inputStr;
        }

        internal string RemoveInvalidChars(string p_inputStr)
        {
            try
            {
                // File-name rules are stricter than path rules, so separators are replaced too
                // ("a/b" becomes "a_b") and the result is trimmed. Every folder and file name
                // passes through here, which keeps a name from adding path levels in SetPath.
                char[] invalidFileNameChars = Path.GetInvalidFileNameChars();
                foreach (char invalidChar in invalidFileNameChars)
                {
                    p_inputStr = p_inputStr.Replace(invalidChar, '_');
                }
                p_inputStr = p_inputStr.Trim();
            }
            catch (Exception exp)
            {
                this.m_objHelper.LogError(exp);
            }
            return p_inputStr;
        }

        /// <summary>
        /// Restricts the types that may be read back from a saved scan state
        /// </summary>
        private sealed class AppVariablesBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                // Resolves the saved assembly-qualified name without throwing, then rejects
                // anything unresolved or outside the allowed set with SerializationException,
                // which DeSerialize logs and turns into false.
                Type objType = Type.GetType(typeName + ", " + assemblyName, false);
                if (objType == null || !IsAllowedType(objType))
                {
                    throw new SerializationException("Type not allowed: " + typeName);
                }
                return objType;
            }

            private static bool IsAllowedType(Type p_objType)
            {
                // Arrays are judged by their element type, and closed generics by each type
                // argument and then by their generic definition. So Dictionary<long, List<object>>
                // passes only if long, List<object>, object and both definitions pass.
                if (p_objType.IsArray)
                {
                    return IsAllowedType(p_objType.GetElementType());
                }
                if (p_objType.IsGenericType && !p_objType.IsGenericTypeDefinition)
                {
                    foreach (Type objArgType in p_objType.GetGenericArguments())
                    {
                        if (!IsAllowedType(objArgType))
                        {
                            return false;
                        }
                    }
                    p_objType = p_objType.GetGenericTypeDefinition();
                }
                // Delegates are refused outright, even from an allowed namespace.
                if (typeof(Delegate).IsAssignableFrom(p_objType))
                {
                    return false;
                }
                if (p_objType.IsPrimitive || p_objType.IsEnum || p_objType == typeof(string) || p_objType == typeof(object) || p_objType == typeof(decimal)
                    || p_objType == typeof(DateTime) || p_objType == typeof(TimeSpan) || p_objType == typeof(Guid) || p_objType == typeof(Nullable<>))
                {
                    return true;
                }
                // Anything else must come from System.Collections.Generic or from a namespace
                // starting with the prefix compared on the next line; a type without a namespace
                // gets an empty string and fails.
                string strNamespace = p_objType.Namespace ?? string.Empty;
                return strNamespace == "System.Collections.Generic" || strNamespace.StartsWith("TORTEZA.", StringComparison.Ordinal);
            }
        }
        #endregion

    }
}
