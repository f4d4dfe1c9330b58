using System;
using System.Collections.Generic;
using System.Collections;
using System.Text;
using System.IO;
using TORTEZA.DiskReader;
using TORTEZA.SysDiskItems;
using Logger;
using TORTEZA.VMwareCommon;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Runtime.CompilerServices;
namespace TORTEZA.VMReader
{
    /// <summary>
    /// Base reader for one virtual disk: subclasses supply the scan entry point, boot sector
    /// reading, single item lookup and the Read that maps a file offset through data runs to disk
    /// bytes, while this class does the record parsing, path building, enumeration, search,
    /// progress and persistence shared by all disk types.
    /// </summary>
    public abstract class VMReaderManager : IDiskReader
    {

        #region Class Memebers

        /// <summary>
        /// One logger shared by every reader instance; catch blocks throughout the class write here
        /// and then return their default value, so callers learn of a failure only from a null,
        /// false or zero result.
        /// </summary>
        internal static ExceptionLogger m_objLogFile = new ExceptionLogger("");

        /// <summary>
        /// Common in VMReaderManager and VMDrive
        /// </summary>
        internal static int g_iDictArrSize = 5;


        /// <summary>
        /// Stored by ScanDisk from the scan parameters; createObjectsFrmDict reads it and, in
        /// RecoveryMode.Normal, drops every item whose record is judged deleted, so deleted entries
        /// only appear in other modes.
        /// </summary>
        internal RecoveryMode m_RecoveryMode;
        
        /// <summary>
        /// Set by StopProcess and cleared by Reset; readNTFSPartition, searchNTFSPartition,
        /// readMBR, readFoldersRecursively, GetFolderItems and SearchItems test it before each
        /// record, entry or child, so a stop takes effect after the current one finishes. Serialize
        /// writes it and DeSerialize restores it, so a scan saved while stopped comes back stopped
        /// until Reset.
        /// </summary>
        internal bool m_StopFlag;
        /// <summary>
        /// Becomes true when ScanDisk finishes; processItems adds parent-to-child links only while
        /// it is false, so reading records again after the scan does not append the same children a
        /// second time.
        /// </summary>
        internal bool m_bScanComplete;
        /// <summary>
        /// Stream used for sparse disks: ReadSparseFileData and getBlkFrmDataRun read through it
        /// instead of getBuffer, and ReadSparseFileData treats a read result of 1 as success.
        /// </summary>
        internal GrainStream m_GrainStrm;

        /// <summary>
        /// Grain size in bytes
        /// </summary>
        public int m_iGrainSize;
        /// <summary>
        /// Number of partition table entries with a nonzero start sector, set by readMBR before the
        /// boot sectors are read; calPercentage splits 100 percent evenly among them and does
        /// nothing while it is 0.
        /// </summary>
        internal short m_iPartitionCnt;
        /// <summary>
        /// Highest percentage reported so far; updatePercentage raises eGetPercentage only for a
        /// larger value, so progress never goes backwards, and SearchItems sets it back to 0 before
        /// a search.
        /// </summary>
        internal short m_iPrevPercentage;


        /// <summary>
        /// Offset at which Grain Directory of Vmware Disk Starts
        /// </summary>
        internal long m_lGDOffset;
        /// <summary>
        /// Reader identity created in init and written into every drive id, file id and parsed
        /// item; getDriveFolderIds keeps only folder ids carrying it, and Serialize saves it so ids
        /// handed out before a save still match after DeSerialize.
        /// </summary>
        internal Guid m_objGuid;


        /// <summary>
        /// Grain table entry of first grain(if celltype is extnt then data of first sector)
        /// </summary>
        public GrainTableEntry m_FirstGrainEntry;
        /// <summary>
        /// Selects the read path: getBuffer, getBlkFrmDataRun, getMFTOffset, IdentifyFileSys and
        /// GetMBR each switch on it, and a value none of them lists leaves their buffers empty or
        /// their offsets at 0.
        /// </summary>
        internal VMDKType m_VMDiskType;
        /// <summary>
        /// VMExtent entries filled by VMHelper.ParseExtents in init; their order fixes the index of
        /// each extent's stream, lock and reader, and getExtentIndex uses the size of entry 0 to
        /// map a disk offset to an extent.
        /// </summary>
        internal ArrayList m_arrExtents;

        /// <summary>
        /// List which has instances fileSteam for each extent in sesecending order
        /// </summary>
        internal FileStream[] m_ExtentStreams;
       
        /// <summary>
        /// List which has instances of BinaryReader for each extent in ascending order
        /// </summary>
        internal BinaryReader[] m_ExtentBReaders;
        /// <summary>
        /// One lock object per extent, created in OpenExtents; getBuffer holds lock 0 while it
        /// moves and reads m_fileStream so two reads cannot interleave their Position and Read
        /// calls.
        /// </summary>
        internal object[] m_objStreamLocks;

        /// <summary>
        /// current fileStream of Selected Extent
        /// </summary>
        internal FileStream m_fileStream;
        /// <summary>
        /// Reader over the first extent, chosen by initStreams together with m_fileStream.
        /// </summary>
        internal BinaryReader m_binReader;

        /// <summary>
        /// contains all Drives in VM disk identified by driveid
        /// </summary>
        internal LeafNodeDictionary<String, VMDrive> m_dictAllDrives;

        #endregion Class Memebers

        /// <summary>
        /// Only creates the drive dictionary; extents, streams and the reader guid stay unset until
        /// init runs, so init must come before any read.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected VMReaderManager()
        {
            // DeSerialize recreates this dictionary if it is null, and its keys are the drive
            // index strings assigned by InitDriveVars ("0", "1", ...).
            m_dictAllDrives = new LeafNodeDictionary<String, VMDrive>();
        }

        #region Abstract Methods

        /// <summary>
        /// Called by ScanDisk only after IdentifyFileSys reports NTFS; its return value becomes
        /// ScanDisk's result.
        /// </summary>
        internal abstract Boolean ScanFileSystem();

        /// <summary>
        /// Called by readMBR once for each partition table entry whose start sector is nonzero, in
        /// table order.
        /// </summary>
        internal abstract Boolean readPartBootSect(PartitionInfo partInfo);
        /// <summary>
        /// Reached from the public GetFile overload with a null GetParams.
        /// </summary>
        internal abstract SysFile GetFile(SysFileID p_objFileID, GetParams p_objGetParams);
        /// <summary>
        /// Reached from the public GetFolder overload with a null GetParams.
        /// </summary>
        internal abstract Folder GetFolder(FolderID p_objFolderID, GetParams p_objGetParams);

        /// <summary>
        /// Turns a ReadParams (offset, size and the run lists of a file) into bytes;
        /// readNTFSPartition, searchNTFSPartition, getPathRoot and readDiskItem call it with a
        /// 1024-byte size to fetch one MFT record through the MFT file's runs.
        /// </summary>
        public abstract byte[] Read(ReadParams p_objReadParams);

       #endregion

        #region Internal Methods

        /// <summary>
        /// Must run before any disk access: it gives the reader a fresh guid, parses the
        /// descriptor's extent lines into m_arrExtents and opens their files relative to the image
        /// folder. The result of OpenExtents is not checked here, so a missing extent file only
        /// shows up later as empty reads.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void init(DiskInfoParams infoParams)
        {
            m_objGuid = Guid.NewGuid();
            VMHelper objHelper = new VMHelper();
            objHelper.ParseExtents(ref infoParams.m_arrExtentInfo, out m_arrExtents);
            OpenExtents(infoParams.m_VMFolderPath);
        }

        /// <summary>
        /// Fills the drive's root inode number the first time a record yields a folder named ".";
        /// once it is nonzero the list is no longer examined. readNTFSPartition calls it after
        /// every record, and GetAllFolders and SearchItems start from the number it sets. A null
        /// list from a failed parse ends in the catch block, which only logs.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void CheckRootInodeNo(VMDrive p_VmDrive, ArrayList genericItems)
        {
            try
            {
                if (p_VmDrive.m_iRootInodeNo == 0)
                {
                    foreach (GenericDiskItem currGenericItem in genericItems)
                    {
                        if (currGenericItem.m_bIsFolder)
                        {
                            // Every folder in the list is passed on; SetRootInodeNo itself ignores
                            // those not named ".".
                            SetRootInodeNo(p_VmDrive, (VMFolder)currGenericItem);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                VMReaderManager.m_objLogFile.LogError("VMReaderManager", "SetRootInodeNo", ex);
            }
        }

        /// <summary>
        /// Only a folder whose long name is exactly "." changes the drive: its inode number, as
        /// IDParser reads it from the folder id built by createObjectsFrmDict, becomes
        /// m_iRootInodeNo.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void SetRootInodeNo(VMDrive p_VmDrive, VMFolder objVFld)
        {
            try
            {
                IDParser idParser = null;
                if (null != objVFld && !String.IsNullOrEmpty(objVFld.FolderNameLong) && ".".CompareTo(objVFld.FolderNameLong) == 0)
                {
                    idParser = new IDParser(objVFld.m_objFolderID.m_FolderIndexOrID);
                    p_VmDrive.m_iRootInodeNo = idParser.m_iInodeNo;
                }
            }
            catch (Exception ex)
            {
                VMReaderManager.m_objLogFile.LogError("VMReaderManager", "SetRootInodeNo", ex);
            }
        }

        /// <summary>
        /// Parses one MFT record buffer during the scan and, for each non-system item it yields,
        /// links the item's inode under its parent in the drive's child map (while the scan is
        /// still running) and raises eFolderFound or eFileFound. The list of all items, system ones
        /// included, is handed back for CheckRootInodeNo; the ref parameter receives the last file
        /// item seen.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void processItems(VMDrive p_VmDrive ,ref VMFile objVMfile, byte[] p_bytArrFile0, out ArrayList arrGenericItems)
        {
            VMFolder objVMFld = null;
            // Stays null unless readFile0Entries succeeds, which CheckRootInodeNo then receives.
            arrGenericItems = null;
            try
            {

                // The true flag asks createObjectsFrmDict to fill Location and FullPath for every
                // item, which makes getPathRoot read each ancestor record in turn.
                File0EntryParams fileEntryParams = new File0EntryParams(p_bytArrFile0, arrGenericItems,
                    p_VmDrive.m_objDriveID, true, m_objGuid.ToString());
                if (readFile0Entries(fileEntryParams))
                {
                    arrGenericItems = fileEntryParams.m_arrGenericItems;
                    foreach (GenericDiskItem currGenericItem in fileEntryParams.m_arrGenericItems)
                    {
                        if (!IsSystemFile(currGenericItem))
                        {
                            //Raise Found Event only if not system file
                            int iParentFldInode = 0; int iUniqId = 0; IDParser idSplitter = null;
                            if (currGenericItem.m_bIsFolder)
                            {
                                objVMFld = (VMFolder)currGenericItem;
                                // The parent record number is narrowed to int because the child
                                // map is keyed by int.
                                iParentFldInode = (int)objVMFld.m_dwMftParentDir;
                                idSplitter = new IDParser(objVMFld.m_objFolderID.m_FolderIndexOrID);
                                iUniqId = idSplitter.m_iInodeNo;
                                // Links are only collected during the first scan; after ScanDisk
                                // sets m_bScanComplete the map is read, not grown.
                                if (!m_bScanComplete)
                                {
                                    AddToFolderdictionary(p_VmDrive, iParentFldInode, iUniqId);
                                }
                                raiseFolderFoundEvent(objVMFld);
                            }
                            else
                            {
                                objVMfile = (VMFile)currGenericItem;

                                iParentFldInode = (int)objVMfile.m_dwMftParentDir;
                                idSplitter = new IDParser(objVMfile.m_objFileID.m_FileIndexOrID);
                                iUniqId = idSplitter.m_iInodeNo;
                                if (!m_bScanComplete)
                                {
                                    AddToFolderdictionary(p_VmDrive, iParentFldInode, iUniqId);
                                }
                                raiseFileFoundEvent(objVMfile);
                            }
                         }
                    }
                }
            }
            catch (Exception ex)
            {
                m_objLogFile.LogError("VMReaderManager", "processItems", ex);
            }
        }

        /// <summary>
        /// Builds an item's path by reading parent records upward until the root folder named "."
        /// is reached, prepending each name. Example with root record 5: a file whose parent is 40,
        /// record 40 named "docs" with parent 5 gives m_Path "docs", then record 5 is "." and
        /// m_Path becomes "Partition 0:\docs". When m_bReadInodePath is set, m_InodePath collects
        /// inode numbers the same way, starting from the root's number. The recursion is as deep as
        /// the folder nesting.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void getPathRoot(PathArgs p_PathArgs)
        {
            // Without the drive's MFT record, set by readNTFSPartition or restored with the drive,
            // no record offset can be mapped, so the path is left as it is.
            if (null== p_PathArgs.m_VmDrive.m_objMFTFile)
            {
                return;
            }
            String strPoint = ".";
            String strColonslash = ":" + Path.DirectorySeparatorChar;
            String slash = Path.DirectorySeparatorChar.ToString();
            ReadParams rdParams = null;
            File0EntryParams parseEntries = null;
            byte[] bytArrReadFile = null;

            GenericDiskItem currGenericItem;
            ArrayList arrGenericItems = null;
            VMFolder objVMFld;
            VMFile objVMfile;
            int iParFldInode = 0;
            String strPathName = String.Empty;
            String strInodePath = String.Empty;
            String strGenItemPath = String.Empty;
            VMFile mftFile = p_PathArgs.m_VmDrive.m_objMFTFile;
            
           
            try
            {
                // Record n lies n × 1024 bytes into the MFT, e.g. parent 40 is read at 40,960, and
                // Read maps that offset through the MFT's own data runs.
                rdParams = new ReadParams(false, (p_PathArgs.m_ParentInodeNo * 1024L), 1024, 0, mftFile.m_arrStartOffsets,
                    mftFile.m_arrAllocClusters, mftFile.m_objFileID);
                bytArrReadFile = Read(rdParams);
                if (null != bytArrReadFile && bytArrReadFile.Length > 0)
                {
                    // Path reading is off here so parsing an ancestor does not start another path
                    // walk of its own.
                    parseEntries = new File0EntryParams(bytArrReadFile, arrGenericItems, p_PathArgs.m_VmDrive.m_objDriveID, false,
                          m_objGuid.ToString());
                    if (readFile0Entries(parseEntries))
                    {
                        // With several hard link names in the parent record, the one whose own
                        // parent equals the passed number is taken; with one name that name is
                        // taken; with no match null comes back and the catch below ends the walk.
                        currGenericItem = getGenericChildOfParent(parseEntries.m_arrGenericItems, p_PathArgs.m_ParentInodeNo);
                        IDParser idSplitter = null;
                        if (currGenericItem.m_bIsFolder)
                        {
                            objVMFld = (VMFolder)currGenericItem;
                            if(p_PathArgs.m_bReadInodePath)
                            {
                                idSplitter = new IDParser(objVMFld.m_objFolderID.m_FolderIndexOrID);
                            }
                            // This entry's parent is the next record to read if the walk
                            // continues.
                            iParFldInode = (int)objVMFld.m_dwMftParentDir;
                            if (!String.IsNullOrEmpty(objVMFld.FolderNameLong))
                            {
                                strGenItemPath = objVMFld.FolderNameLong;
                            }
                            else
                            {
                                strGenItemPath = objVMFld.FolderName;
                            }
                        }
                        else
                        {
                            objVMfile = (VMFile)currGenericItem;
                            if (p_PathArgs.m_bReadInodePath)
                            {
                                idSplitter = new IDParser(objVMfile.m_objFileID.m_FileIndexOrID);
                            }
                            iParFldInode = (int)objVMfile.m_dwMftParentDir;
                            // The long name is used only when the parent number is nonzero;
                            // otherwise the short name is.
                            if (0 != iParFldInode && !String.IsNullOrEmpty(objVMfile.FileNameLong))
                            {
                                strGenItemPath = objVMfile.FileNameLong;
                            }
                            else
                            {
                                strGenItemPath = objVMfile.FileName;
                            }
                        }
                        // strInodePath is this record's number and strPathName the root's, which
                        // is prepended once the root is reached.
                        if (p_PathArgs.m_bReadInodePath)
                        {
                            strInodePath = idSplitter.m_iInodeNo.ToString();
                            strPathName = p_PathArgs.m_VmDrive.m_iRootInodeNo.ToString();
                        }
                         // The starting record is the root itself, so the path is just the drive
                         // root, e.g. "Partition 0:\".
                         if (strGenItemPath == strPoint && String.Empty == p_PathArgs.m_Path)
                        {
                            if (p_PathArgs.m_bReadInodePath)
                            {
                                p_PathArgs.m_InodePath = strPathName + slash;
                            }
                            p_PathArgs.m_Path = p_PathArgs.m_VmDrive.DriveLetter + strColonslash;
                        }
                        else if (strGenItemPath == strPoint && String.Empty != p_PathArgs.m_Path)
                        {
                            if (p_PathArgs.m_bReadInodePath)
                            {
                                p_PathArgs.m_InodePath = strPathName + slash + p_PathArgs.m_InodePath;
                            }
                            p_PathArgs.m_Path = p_PathArgs.m_VmDrive.DriveLetter + strColonslash + p_PathArgs.m_Path;
                        }
                        else if(strGenItemPath!=strPoint)
                        {
                            if (p_PathArgs.m_bReadInodePath)
                            {
                                p_PathArgs.m_InodePath = Path.Combine(strInodePath, p_PathArgs.m_InodePath);
                            }
                            p_PathArgs.m_Path = Path.Combine(strGenItemPath, p_PathArgs.m_Path);
                            p_PathArgs.m_ParentInodeNo = iParFldInode;
                            getPathRoot(p_PathArgs);
                        }
                        
                    }
                }
            }
            catch (Exception e)
            {
                m_objLogFile.LogError("VMReaderManager", "getPathRoot", e);
            }
        }

        /// <summary>
        /// Treats a name beginning with "$" (the NTFS metadata files) or a file with extension
        /// ".sys" as a system item, which callers then neither report nor link into the child map.
        /// An empty or null name is not a system item, and an exception, such as a null extension,
        /// is logged and also yields false.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal bool IsSystemFile(GenericDiskItem genericItem)
        {
            bool isSys = false;
            try
            {
                String strName = String.Empty;
                String extension = String.Empty;
                if (!genericItem.m_bIsFolder)
                {
                    VMFile file = (VMFile)genericItem;
                    strName = file.FileNameLong;
                    // Extension is read from the file only; folders keep an empty extension, so
                    // only the "$" prefix can mark a folder.
                    extension = file.Extension.ToLower();
                }
                else
                {
                    Folder fld = (Folder)genericItem;
                    strName = fld.FolderNameLong;
                }

                if (!String.IsNullOrEmpty(strName))
                {
                    if (strName.StartsWith("$") || extension == ".sys")
                    {
                        isSys = true;
                    }
                }
            }
            catch (Exception ex)
            {
                m_objLogFile.LogError("VMReaderManager", "IsSystemFile", ex);
            }
            return isSys;
        }

        /// <summary>
        /// Turns the folder ids a search was given into the distinct inode numbers of those that
        /// belong to this reader (same guid) and to the given drive. A null or empty input returns
        /// null, which makes searchNTFSPartition skip the drive.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal ArrayList getDriveFolderIds(ArrayList p_arrAllFldIds, string p_DriveIndex)
        {
            ArrayList arrSelItemIds = null;
            try
            {
                if (null != p_arrAllFldIds && p_arrAllFldIds.Count > 0)
                {
                    arrSelItemIds = new ArrayList();

                    IDParser idParser = null;
                    foreach (FolderID fldID in p_arrAllFldIds)
                    {
                        if (fldID.m_ReaderID.CompareTo(m_objGuid.ToString()) == 0 && fldID.m_DriveIndexOrID.CompareTo(p_DriveIndex) == 0)
                        {
                            idParser = new IDParser(fldID.m_FolderIndexOrID);
                            // The list holds boxed ints, and Contains compares by value, so the
                            // same folder selected twice is kept once.
                            if (!arrSelItemIds.Contains(idParser.m_iInodeNo))
                            {
                                arrSelItemIds.Add(idParser.m_iInodeNo);
                            }
                        }
                    }

                }

            }
            catch (Exception ex)
            {
                m_objLogFile.LogError("VMReaderManager", "getDriveFolderIds", ex);
            }
            return arrSelItemIds;
        }

        /// <summary>
        /// Parses one MFT record during a search and raises eFileFound for each non-system file
        /// that lies under a selected folder and matches the text, the date range, or both; folders
        /// are never reported here. Returns how many events it raised, which searchNTFSPartition
        /// adds to the search total.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal uint processSearchItems(VMDrive p_VmDrive, ref VMFile objVMfile, byte[] p_bytArrFile0, SearchParams p_objSrchParams, ArrayList p_arrRelFldInodes)
        {
            File0EntryParams fileEntryParams = null;
            ArrayList arrGenericItems = null;
            uint uiItemCnt = 0;
            try
            {
                fileEntryParams = new File0EntryParams(p_bytArrFile0, arrGenericItems,
                    p_VmDrive.m_objDriveID, true, m_objGuid.ToString());
                // With folders selected, each file's ancestor inode list is filled during path
                // building, which isUnderSelectedFolders needs below.
                if (null != p_arrRelFldInodes && p_arrRelFldInodes.Count > 0)
                {
                    fileEntryParams.m_bReadAncestors = true;
                }
                if (readFile0Entries(fileEntryParams))
                {
                    arrGenericItems = fileEntryParams.m_arrGenericItems;
                    foreach (GenericDiskItem currGenericItem in fileEntryParams.m_arrGenericItems)
                    {
                        if (!IsSystemFile(currGenericItem) && !currGenericItem.m_bIsFolder)
                        {
                            objVMfile = (VMFile)currGenericItem;

                            if (isUnderSelectedFolders(objVMfile.m_arrAncestors, p_arrRelFldInodes))
                            {
                                bool isMatchFound = false;
                                // Name-only match: text given, no date filter, and the long name
                                // contains the text ignoring case, e.g. "REP" matches
                                // "Report.txt".
                                if (!String.IsNullOrEmpty(p_objSrchParams.m_SearchText)
                                    && DateFilterType.None == p_objSrchParams.m_dateFilterType
                                    && objVMfile.FileNameLong.IndexOf(p_objSrchParams.m_SearchText, StringComparison.OrdinalIgnoreCase) != -1)
                                { isMatchFound = true; }

                                // Stays DateTime.MinValue when the filter is None, so neither date
                                // branch below can match without a date filter.
                                DateTime dtCurrFile = DateTime.MinValue;
                                if (DateFilterType.Created == p_objSrchParams.m_dateFilterType) { dtCurrFile = objVMfile.Created; }
                                else if (DateFilterType.Modified == p_objSrchParams.m_dateFilterType) { dtCurrFile = objVMfile.Modified; }
                                else if (DateFilterType.LastAccess == p_objSrchParams.m_dateFilterType) { dtCurrFile = objVMfile.LastAccess; }
                                // Text and date together: the name must contain the text and the
                                // chosen date must lie in the range.
                                if (!String.IsNullOrEmpty(p_objSrchParams.m_SearchText) && DateTime.MinValue != dtCurrFile
                                     && objVMfile.FileNameLong.IndexOf(p_objSrchParams.m_SearchText, StringComparison.OrdinalIgnoreCase) != -1
                                    && isDateBetween(dtCurrFile, p_objSrchParams.m_dateTimeFrom, p_objSrchParams.m_dateTimeTo))
                                {
                                    isMatchFound = true;
                                }

                                // Date only: with no text, a file matches when the chosen date
                                // lies in the range.
                                if (String.IsNullOrEmpty(p_objSrchParams.m_SearchText) && DateTime.MinValue != dtCurrFile
                                   && isDateBetween(dtCurrFile, p_objSrchParams.m_dateTimeFrom, p_objSrchParams.m_dateTimeTo))
                                {
                                    isMatchFound = true;

                                }

                                if (isMatchFound)
                                {
                                    raiseFileFoundEvent(objVMfile);
                                    uiItemCnt++;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                m_objLogFile.LogError("VMReaderManager", "processItems", ex);
            }
            return uiItemCnt;
        }

        /// <summary>
        /// Both ends are inclusive: with From 1 March 00:00 and To 31 March 00:00, a date equal to
        /// either bound is in range; a From later than To accepts nothing.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool isDateBetween(DateTime p_dateToCheck, DateTime p_dateTimeFrm, DateTime p_dateTimeTo)
        {
            bool isDateInRange = false;
            try
            {
                if (DateTime.Compare(p_dateToCheck, p_dateTimeFrm) >= 0 && DateTime.Compare(p_dateToCheck, p_dateTimeTo) <= 0)
                {
                    isDateInRange = true;
                }
            }
            catch (Exception ex)
            {
                m_objLogFile.LogError("VMReaderManager", "isDateBetween", ex);
            }
            return isDateInRange;
        }


        /// <summary>
        /// With no selection every file counts as under one; otherwise a file is under the
        /// selection when any inode in its ancestor list is a selected folder. A null ancestor list
        /// ends in the catch block and gives false.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool isUnderSelectedFolders(ArrayList p_arrAncestors, ArrayList p_arrRelatedFldInodes)
        {
            bool isUnder = false;
            try
            {
                if (null == p_arrRelatedFldInodes || p_arrRelatedFldInodes.Count == 0)
                {
                    isUnder = true;
                }
                else
                {
                    // Ancestors are boxed ints from getInodeList, and Contains matches them by
                    // value against the selected inode numbers.
                    foreach (int ancInode in p_arrAncestors)
                    {
                        if (p_arrRelatedFldInodes.Contains(ancInode))
                        {
                            isUnder = true;
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                m_objLogFile.LogError("VMReaderManager", "isSibling", ex);
            }
            return isUnder;
        }

        /// <summary>
        /// Looks up one item by drive id and item id without raising events (both raise flags are
        /// false); processItem fills m_objGenericItem in the returned parameters. When the drive is
        /// unknown the result is null.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal ItemParams GetItemByID(string p_DriveID, string p_FileorFolderID)
        {
            
            VMDrive p_VmDrive = null;
            ItemParams objParams = null;
           uint uiItemCnt = 0;
            try
            {
                IDParser idParser = new IDParser(p_FileorFolderID);
                if (getDrive(p_DriveID, out p_VmDrive))
                {
                    objParams = new ItemParams(uiItemCnt, idParser.m_iParentId, p_VmDrive, idParser.m_iInodeNo, false, false);
                    processItem(ref objParams);
                }
            }
            catch (Exception ex)
            {
                m_objLogFile.LogError("VMReaderManager", "GetItemByID", ex);
            }
            return objParams;
        }
       
        /// <summary>
        /// Appends the child inode to the list kept under its parent inode, creating the list on
        /// first use. No duplicate check is made here; m_bScanComplete is what keeps later rereads
        /// from adding entries again.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void AddToFolderdictionary(VMDrive p_VmDrive, int ParentInodeNo, int UniqueId)
        {
           
            ArrayList arrSubItems = null;
            try
            {
                if (p_VmDrive.m_dictFolderIDToChildItems.TryGetValue(ParentInodeNo, out arrSubItems))
                {
                    arrSubItems.Add(UniqueId);
                }
                else
                {
                    arrSubItems = new ArrayList();
                    arrSubItems.Add(UniqueId);
                    p_VmDrive.m_dictFolderIDToChildItems.Add(ParentInodeNo, arrSubItems);
                }
            }
            catch (Exception e)
            {
                m_objLogFile.LogError("VMReaderManager", "AddToFolderdictionary", e);
            }
        }

        /// <summary>
        /// Reads the MFT's own record, 1024 bytes at the drive's MFT offset, directly from the disk
        /// rather than through Read, since its data runs are what Read needs for every other
        /// record. Returns null when the read or parse fails, and callers that use its run lists
        /// then end in their own catch blocks.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal VMFile getMFTFile(VMDrive p_VMDrive)
        {
            VMFile objVmFile = null;
            ArrayList arrGenericItems = null;
            byte[] bytArrReadFile = null;
            try
            {
                long mftoffset = getMFTOffset(p_VMDrive);
                if (getBuffer(mftoffset, 1024, out bytArrReadFile))
                {
                    File0EntryParams fileEntryParams = new File0EntryParams(bytArrReadFile, arrGenericItems, p_VMDrive.m_objDriveID, false,
                        m_objGuid.ToString());
                    if (readFile0Entries(fileEntryParams))
                    {
                        // The first item made from the record's name attributes is taken as the
                        // MFT file; its run lists describe where every later record lies.
                        objVmFile = (VMFile)fileEntryParams.m_arrGenericItems[0];
                    }
                }
            }
            catch (Exception exp)
            {
                m_objLogFile.LogError("VMReaderManager", "getMFTFile", exp);
            }
            return objVmFile;
        }

        /// <summary>
        /// Reads file data from a flat disk. The record's position is inode × 1024 plus the
        /// partition start in bytes, plus the MFT start (cluster number × cluster size) when the
        /// data is resident; e.g. inode 40, partition at 1,048,576 bytes, MFT cluster 786,432 and
        /// 4,096-byte clusters give 3,222,315,008. Resident data is cut out of that record;
        /// otherwise the file's data runs are read. The drive, or null, is returned and the bytes
        /// come back in bytArrBuf.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal VMDrive ReadFlatFileData(ReadParams p_objReadParams,ref byte[] bytArrBuf)
        {
            VMDrive p_VmDrive = null;

            try
            {
                if (getDrive(p_objReadParams.sysFileID.m_objParentID.m_DriveIndexOrID, out p_VmDrive))
                {
                    if (!String.IsNullOrEmpty(p_objReadParams.sysFileID.m_FileIndexOrID))
                    {
                        IDParser parser = new IDParser(p_objReadParams.sysFileID.m_FileIndexOrID);
                        int iInodeNo = parser.m_iInodeNo;
                        long lPos = (1024L * iInodeNo);
                        lPos += p_VmDrive.m_PartStartOffset.SectToBytes;
                        if (p_objReadParams.IsResident)
                        {
                            lPos += p_VmDrive.m_lMFTClusterNo * p_VmDrive.ClusterSize;
                        }

                        // If the resident record cannot be read the else branch runs, so the data
                        // runs are tried instead.
                        if (p_objReadParams.IsResident && (getBuffer(lPos, 1024, out bytArrBuf)))
                        {
                            // Resident bytes start at the data attribute's content offset plus the
                            // requested file offset and run for Size bytes.
                            bytArrBuf = readResidentBuffer(bytArrBuf, p_objReadParams.m_iResidentDtOff + p_objReadParams.lOffset, p_objReadParams.Size);

                        }
                        else
                        {
                            // Read each Run and then Return Buffer
                            bytArrBuf = ReadDataRuns(p_objReadParams,bytArrBuf,p_VmDrive);
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                m_objLogFile.LogError("VMReaderManager", "ReadFlatFileData", exp);
            }
            return p_VmDrive;
        }

        /// <summary>
        /// Same as ReadFlatFileData, but the resident record is read through the grain stream,
        /// whose read reports success as 1, so offsets are in the virtual disk's address space.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal VMDrive ReadSparseFileData(ReadParams p_objReadParams,ref byte[] bytArrBuf)
        {
            VMDrive p_VmDrive = null;
            try
            {
                if (getDrive(p_objReadParams.sysFileID.m_objParentID.m_DriveIndexOrID, out p_VmDrive))
                {
                    if (!String.IsNullOrEmpty(p_objReadParams.sysFileID.m_FileIndexOrID))
                    {
                        IDParser parser = new IDParser(p_objReadParams.sysFileID.m_FileIndexOrID);
                        int iInodeNo = parser.m_iInodeNo;
                        long lPos = (1024L * iInodeNo);

                        lPos += p_VmDrive.m_PartStartOffset.SectToBytes;
                        if (p_objReadParams.IsResident)
                        {
                            lPos += p_VmDrive.m_lMFTClusterNo * p_VmDrive.ClusterSize;
                        }
                        if (p_objReadParams.IsResident && (1 == m_GrainStrm.read(lPos, 1024, out bytArrBuf)))
                        {
                            bytArrBuf = readResidentBuffer(bytArrBuf, p_objReadParams.m_iResidentDtOff + p_objReadParams.lOffset, p_objReadParams.Size);
                        }
                        else
                        {
                            bytArrBuf = ReadDataRuns(p_objReadParams, bytArrBuf,p_VmDrive);
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                m_objLogFile.LogError("VMReaderManager", "ReadSparseFileData", exp);
            }
            return p_VmDrive;
        }

        /// <summary>
        /// Gathers Size bytes starting at the file offset across the file's runs, where both run
        /// lists hold bytes (ConvertToUlong and ConvertClusterNoToUlong scale by cluster size).
        /// Example with two 8,192-byte runs, offset 6,144, size 4,096: run 0 gives 2,048 bytes from
        /// 6,144, then offsets shift to 0 and 2,048 and run 1 gives the remaining 2,048 from its
        /// start. Empty run lists return null; if the runs end early the buffer's tail stays zero.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private byte[] ReadDataRuns(ReadParams p_objReadParams, byte[] bytArrBuf,VMDrive objDrive)
        {
            // The incoming buffer is discarded; a new one of exactly Size bytes is returned.
            bytArrBuf = null;
            try
            {
                if (null != p_objReadParams.m_arrStartOffsets && p_objReadParams.m_arrStartOffsets.Count > 0)
                {
                    int iStrmPosition = 0; int index = 0;
                    long fileOffset = p_objReadParams.lOffset;
                    long readEnd = p_objReadParams.lOffset + p_objReadParams.Size;
                    long clusterSize = 0;
                    bytArrBuf = new byte[p_objReadParams.Size];
                    byte[] temBuffer = null;
                    while (iStrmPosition != p_objReadParams.Size && index < p_objReadParams.m_arrStartOffsets.Count)
                    {
                        temBuffer = null;
                        clusterSize = (long)p_objReadParams.m_arrAllocClusters[index];
                        // The rest of the request fits in this run, so everything still missing is
                        // read from here.
                        if (fileOffset <= clusterSize && readEnd <= clusterSize)
                        {
                            temBuffer = getBlkFrmDataRun(objDrive.m_PartStartOffset.SectToBytes,
                                (long)p_objReadParams.m_arrStartOffsets[index], fileOffset, p_objReadParams.Size - iStrmPosition);
                            System.Array.Copy(temBuffer, 0, bytArrBuf, iStrmPosition, temBuffer.Length);
                            iStrmPosition += temBuffer.Length;
                        }
                        else if (fileOffset < clusterSize && readEnd > clusterSize)
                        {
                            int iSize = (int)(clusterSize - fileOffset);
                            temBuffer = getBlkFrmDataRun(objDrive.m_PartStartOffset.SectToBytes,
                                (long)p_objReadParams.m_arrStartOffsets[index], fileOffset, iSize);
                            System.Array.Copy(temBuffer, 0, bytArrBuf, iStrmPosition, temBuffer.Length);
                            iStrmPosition += temBuffer.Length;
                        }
                        // Offsets are made relative to the next run by subtracting this run's
                        // length; the read end may go negative once everything is read, which
                        // stops both branches from firing again.
                        fileOffset -= clusterSize;
                        readEnd -= clusterSize;
                        // Once a run has been read into, the next run is read from its start.
                        fileOffset = Math.Max(fileOffset, 0);
                        index++;
                    }
                }
            }
            catch (Exception ex)
            {
                m_objLogFile.LogError("ReadDataRuns", "VMReaderManager", ex);
            }
            return bytArrBuf;
        }

        /// <summary>
        /// Converts a position inside a run into a disk position (partition start + run start +
        /// offset in run) and reads p_iSize bytes from it, through the grain stream for the two
        /// sparse types and through getBuffer for the two flat types. For any other disk type the
        /// zero-filled buffer is returned.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private byte[] getBlkFrmDataRun(long p_lDriveStartOffset, long p_lStartOffset, long p_lfileOffset, int p_iSize)
        {
            byte[] bytArrBuf = new byte[p_iSize];
            try
            {
                long llFileOffset = p_lDriveStartOffset + p_lStartOffset + p_lfileOffset;
                if (VMDKType.monoithicSparse == m_VMDiskType || VMDKType.twoGbMaxExtentSparse == m_VMDiskType)
                {
                    m_GrainStrm.read(llFileOffset, p_iSize, out bytArrBuf);
                }
                else if (VMDKType.monolithicFlat == m_VMDiskType || VMDKType.twoGbMaxExtentFlat == m_VMDiskType)
                {
                    getBuffer(llFileOffset, p_iSize, out bytArrBuf);
                }
            }
            catch (Exception ex)
            {
                m_objLogFile.LogError("VMReaderManager", "getBlkFrmDataRun", ex);
            }
            return bytArrBuf;
        }

        /// <summary>
        /// Returns p_iSize bytes at p_lOffset of a resident record after restoring the record's
        /// update sequence values, so data stored across a sector end is read as written. The
        /// caller's array is changed in place, and ReadBytes returns fewer bytes when the record
        /// ends first.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal byte[] readResidentBuffer(byte[] bytArrFile0, Int64 p_lOffset, Int32 p_iSize)
        {
            MemoryStream memStrm = null;
            BinaryReader binReader = null;
            byte[] bytArrBuf = null;
            try
            {
                memStrm = new MemoryStream(bytArrFile0);
                binReader = new BinaryReader(memStrm);
                // Byte 4 of a record holds the update sequence offset, the same field
                // readFile0Entries reads after the 4-byte signature.
                memStrm.Position = 4;
                int iUpdateSeqOff = binReader.ReadInt16();
                replaceValsFrmUpdateSeqArr(ref bytArrFile0, iUpdateSeqOff);
                memStrm.Position = p_lOffset;
                bytArrBuf = binReader.ReadBytes(p_iSize);
            }
            catch (Exception ex)
            {
                m_objLogFile.LogError("VMReaderManager", "readResidentBuffer", ex);
            }
            return bytArrBuf;
        }

        /// <summary>
        /// Finds a drive by its index string, as assigned by InitDriveVars; a miss returns false
        /// with a null drive.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal bool getDrive(String p_DriveIndexOrID, out VMDrive objDrive)
        {
            bool blnIsSuccess = false;
            objDrive = null;
            try
            {
                blnIsSuccess = m_dictAllDrives.TryGetValue(p_DriveIndexOrID, out objDrive);
            }
            catch (Exception ex)
            {
                m_objLogFile.LogError("VMReaderManager", "getDrive", ex);
            }
            return blnIsSuccess;
        }

        /// <summary>
        /// Creates a drive for a partition table entry: its index is the current number of drives
        /// as a string, so the first is "0" and is named "Partition 0". The drive is not added to
        /// m_dictAllDrives here, so indices stay unique only if the caller adds each drive before
        /// creating the next.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal VMDrive InitDriveVars(ref PartitionInfo partInfo)
        {
            VMDrive p_VmDrive = null;
            String strDriveCnt = m_dictAllDrives.Count.ToString();
            try
            {
                p_VmDrive = new VMDrive();
                p_VmDrive.driveID.m_HDIndexOrID = "0";
                p_VmDrive.driveID.m_DriveIndexOrID = strDriveCnt;
                p_VmDrive.driveID.m_objDiskItemType = DiskItemType.Drive;

                p_VmDrive.m_PartStartOffset = partInfo.PartStartOff;
                p_VmDrive.Capacity = partInfo.PartSize.SectToBytes;
                p_VmDrive.DriveLetter = "Partition " + strDriveCnt;
                // The drive keeps a reference back to this reader.
                p_VmDrive.m_VMReader = this;
            }
            catch (Exception ex)
            {
                m_objLogFile.LogError("VMReaderManager", "InitDriveVars", ex);
            }
            return p_VmDrive;
        }

        /// <summary>
        /// Reads p_iSize raw bytes at a byte position and reports whether any were read. For
        /// single-file types and the split sparse type this reads the first extent's file under
        /// lock 0 and needs the whole range inside the file; positions are file positions, not
        /// grain-mapped. For a split flat disk the position is mapped to an extent and a read
        /// crossing that file's end takes the rest from the start of the next extent. A read
        /// shorter than asked still counts as success.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool getBuffer(Int64 p_lFileOffset, Int32 p_iSize, out byte[] p_byteArrBuffer)
        {
            
            bool blnIsSucess = false;
            p_byteArrBuffer = null;
            try
            {
                switch (m_VMDiskType)
                {
                    case VMDKType.monolithicFlat:
                    case VMDKType.monoithicSparse:
                    case VMDKType.twoGbMaxExtentSparse:
                        lock (m_objStreamLocks[0])
                        {
                            // A range beyond the file's end reads nothing: the result is false and
                            // the buffer null.
                            if (null != m_fileStream && m_fileStream.Length >= (p_lFileOffset + p_iSize))
                            {
                                p_byteArrBuffer = new byte[p_iSize];
                                m_fileStream.Position = p_lFileOffset;
                                if (m_fileStream.Read(p_byteArrBuffer, 0, p_iSize) > 0)
                                {
                                    blnIsSucess = true;
                                }
                            }
                        }
                        break;
                        
                    case VMDKType.twoGbMaxExtentFlat:
                        long relativeOffset;
                        FileStream strm;
                        // Example with every extent 1,073,741,824 bytes: position 1,073,741,312 is
                        // extent 0 at 1,073,741,312, so a 1,024-byte read takes 512 bytes there
                        // and 512 from extent 1 at position 0.
                        int iIndex = getExtentIndex(p_lFileOffset,out relativeOffset);
                        if (-1 != iIndex && iIndex < m_ExtentStreams.Length)
                        {
                            strm = m_ExtentStreams[iIndex];
                            if (null != strm && strm.Length > relativeOffset)
                            {
                                p_byteArrBuffer = new byte[p_iSize];
                                strm.Position = relativeOffset;
                                long lCalcOffSet = relativeOffset + p_iSize;
                                // The request runs past this extent's file, so it is split between
                                // this extent and the next.
                                if (strm.Length < lCalcOffSet)
                                {
                                    int iCnt = (int)(strm.Length - relativeOffset);
                                    if (strm.Read(p_byteArrBuffer, 0, iCnt) > 0)
                                    {
                                        int iReadLft = p_iSize - iCnt;
                                        strm = m_ExtentStreams[++iIndex];
                                        strm.Position = 0;
                                        if (strm.Read(p_byteArrBuffer, iCnt, iReadLft) > 0)
                                        {
                                            blnIsSucess = true;
                                        }
                                    }
                                }
                                else if (strm.Read(p_byteArrBuffer, 0, p_iSize) > 0)
                                {
                                    blnIsSucess = true;
                                }
                            }
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                m_objLogFile.LogError("VMReaderManager", "getBuffer", ex);
            }
            return blnIsSucess;
        }

        /// <summary>
        /// Maps a disk byte position to an extent index and a position inside it using the first
        /// extent's size for all, so the result is right only when every extent before the target
        /// has that size. Example with 1,073,741,824-byte extents: 3,221,225,500 gives index 3 and
        /// relative offset 28. With no extents the index is -1.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private int getExtentIndex(Int64 p_lFileOffset,out long relativeOffset)
        {
            relativeOffset = 0;
            int index = -1;
            try
            {
                if (null != m_arrExtents && m_arrExtents.Count > 0)
                {
                    VMExtent extent = (VMExtent)m_arrExtents[0];
                    index = (int)(p_lFileOffset / extent.Size.SectToBytes);
                    relativeOffset = p_lFileOffset % extent.Size.SectToBytes;
                }
            }
            catch (Exception ex)
            {
                m_objLogFile.LogError("VMReaderManager", "getExtentIndex", ex);
            }
            return index;
        }


        /// <summary>
        /// Makes the first extent's stream and reader the current ones used by getBuffer;
        /// OpenExtents calls it after opening all extents.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void initStreams()
        {
            try
            {
                if (null != m_ExtentStreams && m_ExtentStreams.Length > 0 && null != m_ExtentStreams[0])
                {
                    m_fileStream = m_ExtentStreams[0];
                }
                if (null != m_ExtentBReaders && m_ExtentBReaders.Length > 0 && null != m_ExtentBReaders[0])
                {
                    m_binReader = m_ExtentBReaders[0];
                }
            }
            catch (Exception ex)
            {
                m_objLogFile.LogError("VMReaderManager", "initStreams", ex);
            }
        }


        /// <summary>
        /// Replaces every character the platform rejects in paths with '_', so names read from disk
        /// can be combined with Path.Combine. A null input ends in the catch block and comes back
        /// null.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal String removeInvalidPathChars(String p_inputStr)
        {
            try
            {
                char[] invalidChars = System.IO.Path.GetInvalidPathChars();
                foreach (char ch in invalidChars)
                {
                    p_inputStr = p_inputStr.Replace(ch, '_');
                }
            }
            catch (Exception ex)
            {
                m_objLogFile.LogError("VMReaderManager", "removeInvalidPathChars", ex);
            }
            return p_inputStr;
        }


        /// <summary>
        /// Reads the two 32-bit little-endian fields at the start of every attribute, its type and
        /// its full length, leaving the reader 8 bytes in; the per-type handlers in
        /// readFile0Entries count their skips from there.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void readAttribTypenLen(BinaryReader br, ref UInt32 attribType, ref UInt32 attribLength)
        {
            attribType = br.ReadUInt32();
            attribLength = br.ReadUInt32();
        }

        /// <summary>
        /// Returns everything from the last dot on, lowercased, e.g. "archive.tar.GZ" gives ".gz";
        /// a name without a dot or a null name gives an empty string.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal string GetExtension(string p_FileName)
        {
            string extension = string.Empty;
            try
            {
                const String dotSeperator = ".";
                if (null != p_FileName && p_FileName.Contains(dotSeperator))
                {
                    int iIndexOfDot = p_FileName.LastIndexOf(dotSeperator);
                    extension = p_FileName.Substring(iIndexOfDot);
                }
            }
            catch (Exception ex)
            {
                m_objLogFile.LogError("VMReaderManager", "GetExtension", ex);
            }
            return extension.ToLower();
        }

        /// <summary>
        /// Decodes a file name attribute's content, which the caller has reached by skipping the
        /// 24-byte resident header, into p_attrFileName and copies parent, name, extension and
        /// folder flag into the record object. Namespaces 0, 1 and 3 fill the long name and 2 the
        /// short name; any other namespace reads no name and returns false, so the caller does not
        /// keep the attribute.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal bool readFileNameAttribute(MemoryStream p_memStrm, BinaryReader p_binRead, 
            ref VMFile p_objVMFile, out ATTR_FILENAME p_attrFileName)
        {
            bool isRdSucc = false;
            p_attrFileName = new ATTR_FILENAME();
            try
            {
                // The parent is also written into the record object, so with several names the
                // last one read decides the object's own parent; createObjectsFrmDict later sets
                // each item's parent from its own name.
                p_objVMFile.m_dwMftParentDir = p_attrFileName.dwMftParentDir = p_binRead.ReadUInt32();
                // The parent reference is 6 bytes of record number and 2 of reuse count; only the
                // low 4 bytes of the number are kept, the next 2 are skipped.
                p_memStrm.Position += 2;
                p_attrFileName.ParentReuseCnt = p_binRead.ReadUInt16();
                p_attrFileName.n64Create = p_binRead.ReadInt64();
                p_attrFileName.n64Modify = p_binRead.ReadInt64();
                p_attrFileName.n64Modfil = p_binRead.ReadInt64();
                p_attrFileName.n64Access = p_binRead.ReadInt64();
                p_attrFileName.n64Allocated = p_binRead.ReadInt64();
                p_attrFileName.n64RealSize = p_binRead.ReadUInt64();
                p_attrFileName.dwFlags = p_binRead.ReadUInt32();
                // The directory flag wins; with neither flag set the object's folder flag keeps
                // its earlier value.
                if ((p_attrFileName.dwFlags & (uint)VMFileSystemFlags.FILE_ATTRIBUTE_DIRECTORY) == (uint)VMFileSystemFlags.FILE_ATTRIBUTE_DIRECTORY)
                {
                    p_objVMFile.m_bIsFolder = true;
                }
                else if ((p_attrFileName.dwFlags & (uint)VMFileSystemFlags.FILE_ATTRIBUTE_ARCHIVE) == (uint)VMFileSystemFlags.FILE_ATTRIBUTE_ARCHIVE)
                {
                    p_objVMFile.m_bIsFolder = false;
                }
                p_attrFileName.dwEAsReparsTag = p_binRead.ReadUInt32();
                p_attrFileName.chFileNameLength = p_binRead.ReadByte();
                p_attrFileName.chFileNameType = p_binRead.ReadByte();
                int iFileNmLen = p_attrFileName.chFileNameLength;
                Encoding objEncoding = Encoding.Unicode;
                // The stored length counts UTF-16 characters, so a name of 8 characters occupies
                // 16 bytes.
                iFileNmLen *= 2;
                String strName = String.Empty;
                switch (p_attrFileName.chFileNameType)
                {
                    case 0:
                    case 1:
                    case 3:
                        p_attrFileName.wFilenameLong = p_binRead.ReadBytes(iFileNmLen);
                        isRdSucc = true;
                        // NUL characters become spaces before invalid path characters are
                        // replaced.
                        strName = objEncoding.GetString(p_attrFileName.wFilenameLong).Replace("\0", " ");
                        p_objVMFile.FileNameLong = p_attrFileName.FileNameLong = removeInvalidPathChars(strName);
                        if (null != p_objVMFile.FileNameLong)
                        {
                            p_objVMFile.Extension = GetExtension(p_objVMFile.FileNameLong);
                        }
                        break;

                    case 2:
                        p_attrFileName.wFilename = p_binRead.ReadBytes(iFileNmLen);
                        isRdSucc = true;
                        strName = objEncoding.GetString(p_attrFileName.wFilename).Replace("\0", " ");
                        p_objVMFile.FileName = p_attrFileName.FileName = removeInvalidPathChars(strName);
                        // A short name supplies the extension only when no long name has set one
                        // already.
                        if (String.IsNullOrEmpty(p_objVMFile.Extension) && null != p_objVMFile.FileName)
                        {
                            p_objVMFile.Extension = GetExtension(p_objVMFile.FileName);
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                m_objLogFile.LogError("VMReaderManager", "readFileNameAttribute", ex);
            }
            return isRdSucc;
        }

        /// <summary>
        /// Copies source[i] to dest[i] for every index of source, walking from the last; byte order
        /// is kept, so a 3-byte little-endian run value lands in the low bytes of a zeroed 8-byte
        /// buffer and reads back as the same number. A destination shorter than the source ends in
        /// the catch block.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void copyBytesReverse(byte[] dest, byte[] source)
        {
            try
            {
                for (int i = source.Length - 1; i >= 0; i--)
                {
                    dest[i] = source[i];
                }
            }
            catch (Exception ex)
            {
                m_objLogFile.LogError("VMReaderManager", "copyBytesReverse", ex);
            }
        }

        /// <summary>
        /// Stamps the drive with this reader's guid and NTFS as its type. The incoming flag is
        /// overwritten with true, so the result is true unless an earlier assignment throws.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal bool SetDriveID(VMDrive newDrive, bool IsPartTypeSupp)
        {
            try
            {
                newDrive.driveID.m_ReaderID = m_objGuid.ToString();
                newDrive.driveID.m_objDriveType = PartType.NTFS;
                IsPartTypeSupp = true;
                newDrive.FileSystem = PartType.NTFS;
            }
            catch (Exception e)
            {
                m_objLogFile.LogError("VMReaderManager", "SetDriveID", e);
            }
            return IsPartTypeSupp;
        }

        /// <summary>
        /// Converts a record position into overall progress, giving each partition an equal integer
        /// share. Example with 3 partitions: share 33, drive 1 starts at 33, and position 512 of
        /// 1,024 adds 16 (16,896 / 1,024), giving 49. A zero MFT size ends in the catch block and
        /// reports nothing.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void calPercentage(long mftFilePos, Int64 mftSize, Int64 p_DriveIndex)
        {
            // No partitions counted means no share to divide 100 by, so nothing is reported.
            if (m_iPartitionCnt == 0)
            {
                return;
            }

            short iPercentage = 0;

            try
            {
                // Calculate Percentage
                long partitionPercentage = 100 / m_iPartitionCnt;
                long drivePercentStart = p_DriveIndex * partitionPercentage;
                long currDriveCompletedPercent = (mftFilePos * partitionPercentage) / mftSize;
                iPercentage = (short)(drivePercentStart + currDriveCompletedPercent);

                // Raise Evnet
                updatePercentage(iPercentage);
            }
            catch (Exception ex)
            {
                m_objLogFile.LogError("VMReaderManager", "calPercentage", ex);
            }
        }

        /// <summary>
        /// Raises eGetPercentage only when the value is above the last one raised and someone
        /// subscribed; ScanDisk calls it with 100 at the end.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void updatePercentage(short p_iPercentage)
        {
            if (p_iPercentage > m_iPrevPercentage && null != eGetPercentage)
            {
                eGetPercentage(p_iPercentage);
                m_iPrevPercentage = p_iPercentage;
            }
        }

        /// <summary>
        /// Decides from a record header's flags whether the entry is still in use. Flag 1 marks a
        /// record in use and 2 a directory, so a folder with flags exactly 2 or a file with flags
        /// exactly 0 is treated as deleted and gives false; every other value, and any value above
        /// 4, gives true. Example: folder flags 3 and file flags 1 are both present.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal bool Exists(uint p_dwFlags, bool p_bIsFolder)
        {
            bool blnResult = false;
            try
            {
                bool blnChange = false;
                if (p_dwFlags <= 4)
                {
                    if (p_bIsFolder)
                    {
                        if (2u == p_dwFlags)
                        {
                            blnChange = true;
                        }
                    }
                    else if (p_dwFlags == 0)
                    {
                        blnChange = true;
                    }
                }
                if (!blnChange)
                {
                    blnResult = true;
                }
            }
            catch (Exception ex)
            {
                m_objLogFile.LogError("VMReaderManager", "Exists", ex);
            }
            return blnResult;
        }

        /// <summary>
        /// Returns the size of a negative run offset in bytes. Example with the two bytes 00 FF
        /// (-256 as a signed 16-bit value) and 4,096-byte clusters: the zero-extended value 0xFF00
        /// is negated to 0xFFFF...0100, masked to its low two bytes, 0x0100 = 256, and scaled to
        /// 1,048,576, which readDataRunsInfo then subtracts.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private UInt64 calNegDataRunOffset(byte[] p_bOffset, UInt64 p_ulOffset, int p_iClsterSz)
        {
            try
            {
                byte[] bhlpOffset = new byte[8];
                p_ulOffset = ~p_ulOffset + 1;
                for (int i = 0; i < p_bOffset.Length; i++)
                {
                    // One 0xFF per offset byte builds the mask that keeps only the width the run
                    // used.
                    bhlpOffset[i] = 0xff;
                }
                p_ulOffset &= System.BitConverter.ToUInt64(bhlpOffset, 0);
                p_ulOffset *= (UInt64)p_iClsterSz;
            }
            catch (Exception ex)
            {
                m_objLogFile.LogError("VMReaderManager", "calNegDataRunOffset", ex);
            }
            return p_ulOffset;
        }

        /// <summary>
        /// Reads MFT record p_objDiskParams.m_iInode through the MFT's own runs. The MFT record is
        /// read again on every call, and when it cannot be read the use of its run lists ends in
        /// the catch block and null comes back.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal byte[] readDiskItem(ReadDiskItemParams p_objDiskParams)
        {
            byte[] bytArrReadFile = null;
            ReadParams rdParams = null;

            VMFile mftFile = getMFTFile(p_objDiskParams.m_objVMDrive);
            try
            {
                rdParams = new ReadParams(false, p_objDiskParams.m_iInode * 1024L, 1024, 0,
                    mftFile.m_arrStartOffsets, mftFile.m_arrAllocClusters, mftFile.m_objFileID);
                bytArrReadFile = Read(rdParams);
            }
            catch (Exception ex)
            {
                m_objLogFile.LogError("VMReaderManager", "readDiskItem", ex);
            }
            return bytArrReadFile;
        }

        /// <summary>
        /// Parses one 1024-byte MFT record into items in p_entryParams.m_arrGenericItems. After the
        /// FILE signature it reads the header, restores update sequence values in the buffer
        /// itself, then walks attributes up to the record's used size: the first standard
        /// information, the first data attribute, one file name per distinct parent, and attribute
        /// lists whose other records are read and copied in. createObjectsFrmDict then turns each
        /// kept name into an item; the result is true when at least one item was made.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal bool readFile0Entries(File0EntryParams p_entryParams)
        {
            bool bIsSucc = false;
            bool dataAttrRead = false;
            bool stanInfoAttrRead = false;
            GenericDiskItem genericItem = null;
            FILE_HEADER file0Header;
            file0Header = new FILE_HEADER();
            VMDrive p_VmDrive = null;
            VMFile objActualObject = null;
            MemoryStream memStrm = null;
            BinaryReader binReader = null;
            System.Collections.Generic.Dictionary<UInt32, ATTR_FILENAME> dictParToFileNameAttrib = null;
            try
            {
                if (null != p_entryParams.m_buffer && p_entryParams.m_buffer.Length > 0)
                {
                    memStrm = new MemoryStream(p_entryParams.m_buffer);
                    binReader = new BinaryReader(memStrm);
                    file0Header.uiSign = binReader.ReadUInt32();
                    // Only a record with the FILE signature is parsed; any other buffer leaves the
                    // dictionary null, so createObjectsFrmDict finds nothing and the result is
                    // false.
                    if (VMFileSystemFile0Sig.FILE == (VMFileSystemFile0Sig)file0Header.uiSign)
                    {
                        // The drive supplies the cluster size for data runs and is needed before
                        // any attribute list is followed.
                        getDrive(p_entryParams.m_objDriveId.m_DriveIndexOrID, out p_VmDrive);
                        dictParToFileNameAttrib = new Dictionary<uint, ATTR_FILENAME>();
                        /**
                         * Initializing generic items in case of readFile0Entries function
                         */
                        p_entryParams.m_arrGenericItems = new ArrayList();
                        // All attributes are gathered into this one object; createObjectsFrmDict
                        // later makes one item per name from it.
                        genericItem = new VMFile(this);

                        /*
                         * Generic item points to this objActualObject
                         * Memory allocated to genericItem(instance of class VMFIle)
                         * hence, fields set for genericItem also reflected in objActualObject
                         */
                        objActualObject = (VMFile)genericItem;
                        objActualObject.m_objDriveID = p_entryParams.m_objDriveId;
                        /**
                         * Update Sequence Array Offset (usUpdateSeqOff) This is the value from where Update sequence array are placed
                         * is located
                         * sets the update sequence offset read from stream
                         */

                        file0Header.usUpdateSeqOff = binReader.ReadUInt16();

                        /**
                         * Update Sequence Array Size
                         * Size (in words) of Update Sequence Number & Array (including the Update Sequence Number).
                         * No. of bytes in memory (2*(usUpdateSeqSz - 1))
                        */
                        file0Header.usUpdateSeqSz = binReader.ReadUInt16();

                        /**
                         * Log sequence number
                         * Sets the log file sequence number read from stream
                         */
                        file0Header.ulLogFileSeqNo = binReader.ReadUInt64();

                        /**
                         * sequence number uiReused: This is a circuler counter that is incremented each time a entry is re-used
                         * sets the sequence of reuse number read from stream
                         */
                        file0Header.usSeqReuseCnt = binReader.ReadUInt16();

                        /**
                         * sets the hard link count read
                         */
                        file0Header.usHardlinkCnt = binReader.ReadUInt16();

                        /**
                         * sets the first attribute offset read from stream
                         */
                        file0Header.usFirstAttribOff = binReader.ReadUInt16();

                        /**
                         * 1 means file 2 means folder
                         * sets the flag value read from stream
                         */
                        file0Header.usFlags = binReader.ReadUInt16();

                        /*
                         * sets the real file log size
                         */
                        file0Header.uiRealFileRecSz = binReader.ReadUInt32();

                        /*
                         * 1024 always - MFT entries are always 1024, this is the entries size on disk
                         * sets the allocated size
                         */
                        file0Header.uiAllocatedRecSz = binReader.ReadUInt32();

                        /**
                         * sets the base record read from stream
                         */
                        file0Header.ulBaseRecord = binReader.ReadUInt64();

                        /**
                         * Sets the next attribute id read from stream
                         */
                        file0Header.uinextAttribID = binReader.ReadUInt32();

                        /**
                         * sets the unique id read from stream
                         * Setting Unique Id not required as same Id read earlier while reading FileReference
                         */
                        file0Header.uiUniqueRecID = binReader.ReadUInt32();

                        /**
                         * Update Fixups of MFT Entry
                         */
                        replaceValsFrmUpdateSeqArr(ref p_entryParams.m_buffer, file0Header.usUpdateSeqOff);

                        // Record number (offset 44 of the header), later combined with each parent
                        // into "parent,record" item ids.
                        objActualObject.m_objFileID = new SysFileID(p_entryParams.m_objDriveId, file0Header.uiUniqueRecID.ToString());

                        // The update sequence number sits at offset 48, right after the header
                        // fields read above.
                        file0Header.usUpdateSeqNo = binReader.ReadUInt16();

                        //Added to skip some bytes after UpdateSeqNo not making and sence
                        memStrm.Position += 6;
                        // Attributes are only walked when the first attribute lies inside the
                        // buffer and the record declares 1024 allocated bytes.
                        if (file0Header.usFirstAttribOff < p_entryParams.m_buffer.Length && file0Header.uiAllocatedRecSz == 1024)
                        {
                            memStrm.Position = file0Header.usFirstAttribOff;
                            int iDataAttribCnt=0;
                            // The walk stops once fewer than 8 bytes of the used record remain,
                            // since each attribute starts with an 8-byte type and length.
                            while (memStrm.Position + 8 < file0Header.uiRealFileRecSz)
                            {
                                Int64 currAttribOff = memStrm.Position;
                                uint attribType = 0; uint attribLength = 0;
                                readAttribTypenLen(binReader, ref attribType, ref attribLength);
                                switch (attribType)
                                {
                                    // 0x20 = 32
                                    case (uint)ATTRIBUTES.ATTR_LIST:
                                        // 8 bytes are already read, 16 more reach the end of the
                                        // 24-byte resident header, so the list content is length −
                                        // 24 bytes.
                                        memStrm.Position += 16;
                                        byte[] byteAttribList = null;
                                        Dictionary<uint,ArrayList> dictInodeToAttribTypList;
                                        if (null != p_VmDrive)
                                        {
                                            byteAttribList = binReader.ReadBytes((int)attribLength - 24);
                                            // Entries pointing at other records are grouped by
                                            // record number, and those records are read and their
                                            // attributes copied into this object.
                                            readAttribListEntry(byteAttribList, out dictInodeToAttribTypList,file0Header.uiUniqueRecID);
                                            CopyFieldsFrmAttribList(p_entryParams, p_VmDrive, dictInodeToAttribTypList, ref objActualObject);
                                        }
                                        break;
                                    // 0x10
                                    case (uint)ATTRIBUTES.STANDARD_INFO:
                                        // Only the first standard information attribute is used;
                                        // later ones are skipped by length.
                                        if (!stanInfoAttrRead)
                                        {
                                            memStrm.Position += 16;
                                            ATTR_STAND_INFO standInfo = readStanInfoAttribute(binReader);
                                            genericItem.m_dwAttributes = standInfo.dwAttributes;
                                            standInfo = copyStanInfoToVMFile(ref objActualObject, standInfo);
                                            stanInfoAttrRead = true;
                                        }
                                        break;

                                    // 0x30 = 48
                                    case (uint)ATTRIBUTES.FILE_NAME:
                                        // Skips to the file name content, which begins 24 bytes
                                        // into the attribute.
                                        memStrm.Position += 16;
                                        bool isFnAttrRead = false;
                                        ATTR_FILENAME attrFileName;
                                        isFnAttrRead = readFileNameAttribute(memStrm, binReader, ref objActualObject, out attrFileName);

                                        // A name is kept only when it was read, has a long form,
                                        // and is the first one seen under its parent, so a
                                        // short-only name never becomes an item and each parent
                                        // yields one item.
                                        if (isFnAttrRead && !string.IsNullOrEmpty(attrFileName.FileNameLong) && !dictParToFileNameAttrib.ContainsKey(attrFileName.dwMftParentDir))
                                        {
                                             dictParToFileNameAttrib.Add(attrFileName.dwMftParentDir, attrFileName);
                                         
                                        }
                                        break;

                                    // 0x80 = 128
                                    case (uint)ATTRIBUTES.DATA:
                                        // Only the first data attribute is decoded; later ones,
                                        // including named streams, are skipped.
                                        if (!dataAttrRead)
                                        {
                                            // Uses p_VmDrive directly, so a record parsed for an
                                            // unknown drive ends in the catch block at its data
                                            // attribute.
                                            readNTFSDataAttribute(ref objActualObject, memStrm, binReader, attribType, attribLength, p_VmDrive.ClusterSize);
                                            dataAttrRead = true;
                                        }
                                        break;
                                }
                                // A zero length would leave the position unchanged, so the walk
                                // ends instead of repeating the same attribute.
                                if (attribLength <= 0)
                                { break; }

                                // The next attribute starts length bytes after this one's start,
                                // whatever the handler read.
                                memStrm.Position = currAttribOff + attribLength;
                                // A type of 0xffff, or a 13th attribute, ends the walk even if the
                                // used size has not been reached.
                                if (0xffffU == attribType || iDataAttribCnt>11)
                                { break; }
                                iDataAttribCnt++;
                            }
                        }
                    }

                    if (null != objActualObject)
                    {
                        p_entryParams.m_objVMFile = objActualObject;
                    }

                    // Runs even when the signature did not match; with a null dictionary it
                    // returns false and no items are added.
                    bIsSucc=createObjectsFrmDict(p_entryParams, file0Header.usFlags, file0Header.uiUniqueRecID, dictParToFileNameAttrib, objActualObject);

                }
            }
            catch (Exception ex)
            {
                m_objLogFile.LogError("VMReaderManager", "readFile0Entries", ex);
            }
            finally //Dispose off memory streams once used and ut is in any way
            {
                if (null != binReader)
                {
                    binReader.Close();
                    binReader = null;
                }

                if (null != memStrm)
                {
                    memStrm.Close();
                    memStrm = null;
                }
            }
            return bIsSucc;
        }

        /// <summary>
        /// Decodes a data attribute whose type and length are already read. The byte after them
        /// says whether the data is nonresident; then the runs are decoded. Otherwise the 32-bit
        /// content size at offset 16 becomes Size and the content is taken to begin 24 bytes into
        /// the attribute, right after its header, which is where m_iResDtOffset points within the
        /// record.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void readNTFSDataAttribute(ref VMFile objVMFile, MemoryStream memStrm, BinaryReader binReader, uint attribType, uint attribLength, int p_iClusterSz)
        {
            try
            {
                NTFS_ATTRIBUTE attrib;
                attrib = new NTFS_ATTRIBUTE();
                attrib.dwType = attribType;
                attrib.dwFullLength = attribLength;
                attrib.uchNonResFlag = binReader.ReadByte();
                if (1 == attrib.uchNonResFlag)
                {
                    readDataRunsInfo(memStrm, binReader, ref objVMFile, p_iClusterSz);
                }
                else
                {
                    objVMFile.IsResident = true;
                    // Skips name length, name offset, flags and attribute id to reach the content
                    // size at offset 16.
                    memStrm.Position += 7;
                    objVMFile.Size = binReader.ReadInt32();
                    objVMFile.m_iResDtOffset = (int)(memStrm.Position + 4);
                    if (objVMFile.Size > 0)
                    {
                        // Resident data with any content is counted as occupying one cluster on
                        // disk.
                        objVMFile.SizeOnDisk = p_iClusterSz;
                    }
                }
            }
            catch (Exception ex)
            {
                m_objLogFile.LogError("VMReaderManager", "readNTFSDataAttribute", ex);
            }
        }

        /// <summary>
        /// Converts the stored timestamps to local time with DateTime.FromFileTime and copies them
        /// and the attribute bits to the file. A timestamp out of DateTime's range throws, which
        /// leaves the later fields unchanged. The input is returned as it was.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private ATTR_STAND_INFO copyStanInfoToVMFile(ref VMFile objVMFile, ATTR_STAND_INFO standInfo)
        {
            try
            {
                objVMFile.Created = DateTime.FromFileTime(standInfo.n64Create);
                objVMFile.Modified = DateTime.FromFileTime(standInfo.n64Modify);
                objVMFile.LastAccess = DateTime.FromFileTime(standInfo.n64Access);
                objVMFile.m_dwAttributes = standInfo.dwAttributes;
            }
            catch (Exception ex)
            {
                m_objLogFile.LogError("VMReaderManager", "copyStanInfoToVMFile", ex);
            }
            return standInfo;
        }

        /// <summary>
        /// Reads the standard information content in order: created, modified, record changed, last
        /// access, then attribute bits. The third time is read but copyStanInfoToVMFile does not
        /// use it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private ATTR_STAND_INFO readStanInfoAttribute(BinaryReader binReader)
        {
            ATTR_STAND_INFO standInfo;
            standInfo = new ATTR_STAND_INFO();
            try
            {
                standInfo.n64Create = binReader.ReadInt64();
                standInfo.n64Modify = binReader.ReadInt64();
                standInfo.n64Modfil = binReader.ReadInt64();
                standInfo.n64Access = binReader.ReadInt64();
                standInfo.dwAttributes = binReader.ReadUInt32();
            }
            catch (Exception ex)
            {
                m_objLogFile.LogError("VMReaderManager", "readStanInfoAttribute", ex);
            }
            return standInfo;
        }

        /// <summary>
        /// For each other record named in the attribute list, reads and parses that record without
        /// path building and copies the attribute kinds the list placed there (standard
        /// information, file name, data) into the record being built. Parsing a record this way can
        /// follow its own attribute list in turn.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private  void CopyFieldsFrmAttribList(File0EntryParams p_entryParams, VMDrive vmDrive, Dictionary<UInt32, ArrayList> dictInodeToAttribTypList, ref VMFile p_objActualObject)
        {
            ReadDiskItemParams objRdParams = null;
            try
            {
                byte[] objByte;
                ArrayList objList;
                File0EntryParams localFile0Entries;
                VMFile objVMFile;
                foreach (KeyValuePair<UInt32, ArrayList> item in dictInodeToAttribTypList)
                {
                    objRdParams = new ReadDiskItemParams((int)item.Key, vmDrive);
                    objByte = readDiskItem(objRdParams);
                    objList = null;
                    localFile0Entries = new File0EntryParams(objByte, objList, p_entryParams.m_objDriveId, false, p_entryParams.m_readerID);
                    readFile0Entries(localFile0Entries);
                    // m_objVMFile is set whenever that record had the FILE signature, even if it
                    // produced no items.
                    if (null != localFile0Entries.m_objVMFile)
                    {
                        objVMFile = localFile0Entries.m_objVMFile;
                        foreach (UInt32 attribListEntry in item.Value)
                        {
                            switch (attribListEntry)
                            {
                                case (uint)ATTRIBUTES.STANDARD_INFO:
                                    copyStanInfoAttrib(ref p_objActualObject, objVMFile);
                                    break;
                                case (uint)ATTRIBUTES.FILE_NAME:
                                    copyFileNameAttrib(ref p_objActualObject, objVMFile);
                                    break;
                                case (uint)ATTRIBUTES.DATA:
                                    copyDataAttrib(ref p_objActualObject, objVMFile);
                                    break;
                            }
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                m_objLogFile.LogError("VMReaderManager", "CopyFieldsFrmAttribList", ex);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private  void copyFileNameAttrib(ref VMFile p_objActualObject, VMFile objVMFile)
        {
            try
            {
                p_objActualObject.FileName = objVMFile.FileName;
                p_objActualObject.FileNameLong = objVMFile.FileNameLong;
            }
            catch (Exception ex)
            {
                m_objLogFile.LogError("VMReaderManager", "copyFileNameAttrib", ex);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private  void copyStanInfoAttrib(ref VMFile p_objActualObject, VMFile objVMFile)
        {
            try
            {
                p_objActualObject.Created = objVMFile.Created;
                p_objActualObject.Modified = objVMFile.Modified;
                p_objActualObject.LastAccess = objVMFile.LastAccess;
                p_objActualObject.m_dwAttributes = objVMFile.m_dwAttributes;
            }
            catch (Exception ex)
            {
                m_objLogFile.LogError("VMReaderManager", "copyStanInfoAttrib", ex);
            }
        }

        /// <summary>
        /// Copies data attribute details from an extension record. Sizes are copied only when that
        /// record's size is nonzero, so a fragment without size information does not erase sizes
        /// already known. Runs are appended, not replaced, so runs from several extension records
        /// accumulate in the order the dictionary yields them.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void copyDataAttrib(ref VMFile p_objActualObject, VMFile objVMFile)
        {
            try
            {
                p_objActualObject.IsResident = objVMFile.IsResident;
                if (objVMFile.Size != 0)
                {
                    p_objActualObject.Size = objVMFile.Size;
                }
                if (objVMFile.Size != 0)
                {
                    p_objActualObject.SizeOnDisk = objVMFile.SizeOnDisk;
                }
                p_objActualObject.m_iResDtOffset = objVMFile.m_iResDtOffset;
                if (!p_objActualObject.IsResident)
                {
                    copyAllocInfo(ref p_objActualObject.m_arrStartOffsets, ref objVMFile.m_arrStartOffsets);
                    copyAllocInfo(ref p_objActualObject.m_arrAllocClusters, ref objVMFile.m_arrAllocClusters);
                }
            }
            catch (Exception ex)
            {
                m_objLogFile.LogError("VMReaderManager", "copyDataAttrib", ex);
            }
        }

        /// <summary>
        /// Appends each 64-bit value of the source list to the destination, creating the
        /// destination when null. A null source or a non-long element throws and is swallowed
        /// without logging.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void copyAllocInfo(ref ArrayList p_arrDest, ref ArrayList p_arrSrc)
        {
            try
            {
                if (p_arrDest == null)
                {
                    p_arrDest = new ArrayList();
                }
                foreach (long l in p_arrSrc)
                {
                    p_arrDest.Add(l);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Walks the entries of an attribute list and groups, by record number, the attribute types
        /// that live in other records; entries in the record being parsed are left out because
        /// readFile0Entries reads those directly. Each entry holds type, length, name length, name
        /// offset, start VCN and the low 4 bytes of the record reference, 20 bytes in all.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private  void readAttribListEntry(byte[] bytArrAttribList, 
            out Dictionary<UInt32,ArrayList> p_dictInodeToAttribTypList, UInt32 p_ActualUniqueRecID)
        {
            MemoryStream memStrm = null;
            BinaryReader binReader = null;
            p_dictInodeToAttribTypList = new Dictionary<UInt32,ArrayList>();
            try
            {
                memStrm = new MemoryStream(bytArrAttribList);
                binReader = new BinaryReader(memStrm);
                // An entry needs at least 32 bytes, so a shorter tail ends the walk.
                while (memStrm.Position + 32 <= memStrm.Length)
                {
                    long offset = memStrm.Position;
                    ATTRIB_LIST_ENTRY objAttributeListEntry = new ATTRIB_LIST_ENTRY();
                    objAttributeListEntry.dwType = binReader.ReadUInt32();
                    objAttributeListEntry.wLen = binReader.ReadUInt16();
                    objAttributeListEntry.bytNameLen = binReader.ReadByte();                        
                    objAttributeListEntry.bytOffSetToName = binReader.ReadByte();
                    objAttributeListEntry.ulVCN = binReader.ReadUInt64();
                    objAttributeListEntry.uiUniqueRecID = binReader.ReadUInt32();
                    if (p_ActualUniqueRecID != objAttributeListEntry.uiUniqueRecID)
                    {
                        ArrayList objVal = null;
                        if (p_dictInodeToAttribTypList.TryGetValue(objAttributeListEntry.uiUniqueRecID, out objVal))
                        {
                            objVal.Add(objAttributeListEntry.dwType);
                        }
                        else
                        {
                            objVal = new ArrayList();
                            objVal.Add(objAttributeListEntry.dwType);
                            p_dictInodeToAttribTypList.Add(objAttributeListEntry.uiUniqueRecID, objVal);
                        }
                    }



                    // An unnamed entry is 32 bytes long: 20 are read and 12 skipped.
                    if (0 == objAttributeListEntry.bytNameLen)
                    {
                        memStrm.Position += 12;
                    }
                    else
                    {
                        // A named entry ends after its name, rounded up to 8 bytes.
                        memStrm.Position = offset + ((objAttributeListEntry.bytOffSetToName + objAttributeListEntry.bytNameLen * 2 + 7) & ~7);
                    }
                }
            }
            catch (Exception ex)
            {
                m_objLogFile.LogError("VMReaderManager", "readAttribListEntry", ex);
            }
        }

        /// <summary>
        /// Decodes a nonresident data attribute from just after its resident flag (attribute byte
        /// 9): the data-run offset at byte 32, then allocated size into SizeOnDisk and real size
        /// into Size, then every run into absolute byte starts and byte lengths. Returns true once
        /// at least one run was decoded.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool readDataRunsInfo(MemoryStream memStrm, BinaryReader binReader, ref VMFile objVMFile, int p_iClusterSz)
        {
            bool isRdSucc = false;
            Byte bytDataRunInfo = 0;
            try
            {
                memStrm.Position += 23;
                long iOffsetToDataRuns = binReader.ReadUInt16();
                long iFirstAttOff = 34;
                long iNonResAttOff = 24;
                // After reading the run offset the position is attribute byte 34, so this skip is
                // the run offset − 58: for the usual run offset 64 it is 6, landing on the
                // allocated size at byte 40, and the three 8-byte sizes then end at byte 64 where
                // the runs begin.
                long iPrevFixupLen = iOffsetToDataRuns - (iFirstAttOff + iNonResAttOff);
                memStrm.Position += iPrevFixupLen;
                objVMFile.SizeOnDisk = binReader.ReadInt64();
                objVMFile.Size = binReader.ReadInt64();
                // Skips the initialized size, leaving the reader on the first run header.
                memStrm.Position += 8;
                bytDataRunInfo = binReader.ReadByte();

                int iNoOfAllocClstBytes = 0;
                int iNoOfDataClstBytes = 0;
                UInt64 ulClusters = 0;
                UInt64 ulOffset = 0;
                UInt64 ulFileOffset = 0;
                // A header's low nibble gives the length's byte count and the high nibble the
                // offset's; a zero low nibble, including the 0 terminator, ends decoding.
                while (DecodeDataRunByte(bytDataRunInfo, out iNoOfAllocClstBytes, out iNoOfDataClstBytes))
                {
                    ulClusters = ConvertToUlong(binReader, iNoOfAllocClstBytes, p_iClusterSz);
                    bool isNegative = false;
                    // Run offsets are relative to the previous run's start. Example: header 0x31
                    // with length byte 08 and offset bytes 00 00 0C at 4,096-byte clusters gives a
                    // run of 32,768 bytes starting 3,221,225,472 bytes into the partition. A run
                    // with no offset bytes adds 0 and repeats the previous start.
                    ulOffset = ConvertClusterNoToUlong(binReader, iNoOfDataClstBytes, out isNegative, p_iClusterSz);
                    if (isNegative)
                    {
                        ulFileOffset -= ulOffset;
                    }
                    else
                    {
                        ulFileOffset += ulOffset;
                    }
                    objVMFile.m_arrStartOffsets.Add((Int64)(ulFileOffset));
                    objVMFile.m_arrAllocClusters.Add((Int64)(ulClusters));
                    // The byte after each run is the next header; 0 marks the end of the list.
                    bytDataRunInfo = binReader.ReadByte();
                    isRdSucc = true;
                    if (0 == bytDataRunInfo)
                    {
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                m_objLogFile.LogError("VMReaderManager", "readDataRuns", ex);
            }
            return isRdSucc;
        }

        /// <summary>
        /// Creates Appropriate Object and adds it to list
        /// </summary>
        /// <param name="p_entryParams"></param>
        /// <param name="p_usFlags"></param>
        /// <param name="p_uiUniqID"></param>
        /// <param name="p_dictParToFileNameAttrib"></param>
        /// <param name="objVMFile"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool createObjectsFrmDict(File0EntryParams p_entryParams, 
            UInt16 p_usFlags,UInt32 p_uiUniqID,
            Dictionary<UInt32, ATTR_FILENAME> p_dictParToFileNameAttrib, VMFile objVMFile)
        {
            bool blnIsSucc = false;
            try
            {

                // One item is made per distinct parent name, i.e. per hard link, each with id
                // "parent,record", e.g. "5,40". Its folder flag comes from that name's flags, its
                // deleted state from the record header through Exists; deleted files with no size
                // are dropped, Normal mode drops all deleted items, folders become VMFolder
                // objects, and paths are filled when requested.
                if (null != p_dictParToFileNameAttrib && p_dictParToFileNameAttrib.Count > 0)
                {
                    foreach (KeyValuePair<UInt32, ATTR_FILENAME> item in p_dictParToFileNameAttrib)
                    {
                        // Each item starts from the record object built by readFile0Entries, so
                        // every name of a record carries its times, sizes and runs.
                        VMFile newVMFile = new VMFile(this, objVMFile);
                        GenericDiskItem genericItem = newVMFile;
                        
                        StringBuilder strFldFileIdIndx = new StringBuilder();
                        strFldFileIdIndx.Append(item.Value.dwMftParentDir);
                        strFldFileIdIndx.Append(",");
                        strFldFileIdIndx.Append(p_uiUniqID);
                        newVMFile.m_objFileID = new SysFileID(p_entryParams.m_objDriveId, strFldFileIdIndx.ToString());
                        newVMFile.m_dwMftParentDir = item.Value.dwMftParentDir;
                        newVMFile.FileNameLong = item.Value.FileNameLong;
                        newVMFile.FileName = item.Value.FileName;

                        // The directory flag wins; with neither flag set the folder flag keeps
                        // whatever the record object held.
                        if ((item.Value.dwFlags & (uint)VMFileSystemFlags.FILE_ATTRIBUTE_DIRECTORY) == (uint)VMFileSystemFlags.FILE_ATTRIBUTE_DIRECTORY)
                        {
                            genericItem.m_bIsFolder = true;
                        }
                        else if ((item.Value.dwFlags & (uint)VMFileSystemFlags.FILE_ATTRIBUTE_ARCHIVE) == (uint)VMFileSystemFlags.FILE_ATTRIBUTE_ARCHIVE)
                        {
                            genericItem.m_bIsFolder = false;
                        }


                        if (!Exists(p_usFlags, genericItem.m_bIsFolder))
                        {
                            genericItem.m_bIsDeleted = true;
                        }
                        else
                        {
                            genericItem.m_bIsDeleted = false;
                        }


                        // A deleted file without data has nothing to recover and is not listed.
                        if (!genericItem.m_bIsFolder && genericItem.m_bIsDeleted && 0 == newVMFile.Size)
                        {
                            continue;
                        }

                        if (RecoveryMode.Normal == m_RecoveryMode && genericItem.m_bIsDeleted)
                        {
                            continue;
                        }

                        if (null != newVMFile && genericItem.m_bIsFolder)
                        {
                            VMFolder objVMFld = convertVMFileObjToFolder(ref newVMFile);
                            genericItem = objVMFld;
                        }

                        if (p_entryParams.m_bReadPath)
                        {
                            GetPathValues(p_entryParams, genericItem);
                            //Ignore "." .In case of deleted folders "." (dot),is added to path string.
                            //we have to remove this and rectify the path string.
                            if (genericItem.m_bIsFolder)
                            {
                                VMFolder objFldData = (VMFolder)genericItem;
                                // Removing the dot turns a path like "Partition 0:\." into
                                // "Partition 0:\"; Replace removes every dot in the full path, not
                                // only the last one.
                                if (objFldData.FolderNameLong == ".")
                                {
                                    objFldData.m_dwAttributes = 0;
                                    objFldData.FullPath = objFldData.FullPath.Replace(".", string.Empty);
                                }
                            }

                        }
                        p_entryParams.m_arrGenericItems.Add(genericItem);
                    }
                    // True only when at least one item survived the filters, so in Normal mode a
                    // deleted record parses as a failure.
                    if (null != p_entryParams.m_arrGenericItems && p_entryParams.m_arrGenericItems.Count > 0)
                    {
                        blnIsSucc = true;
                    }
               }
            }
            catch (Exception ex)
            {
                m_objLogFile.LogError("VMReaderManager", "createObjectsFrmDict", ex);
            }
            return blnIsSucc;
        }

        /// <summary>
        /// Reads a run's offset bytes and returns the offset in bytes with its sign in
        /// p_bIsNegative; the last byte is the most significant, so a value above 127 there means a
        /// negative offset. With no offset bytes the result is 0 and the run has no location.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private UInt64 ConvertClusterNoToUlong(BinaryReader binReader, int dataClustersBytes,out bool p_bIsNegative, int p_iClusterSz)
        {
            UInt64 ulOffset=0;
            p_bIsNegative = false;
            try
            {
                if (0 < dataClustersBytes)
                {
                    byte[] bytClusterNo = binReader.ReadBytes(dataClustersBytes);
                    if (bytClusterNo[(dataClustersBytes) - 1] > 127)
                    {
                        p_bIsNegative = true;
                        byte[] bhlpClusterNo = null;
                        if (bytClusterNo.Length > 8)
                        {
                            bhlpClusterNo = new byte[bytClusterNo.Length];
                        }
                        else { bhlpClusterNo = new byte[8]; }
                        for (int i = 0; i < bytClusterNo.Length; i++)
                        {
                            bhlpClusterNo[i] = bytClusterNo[i];
                        }
                        ulOffset = BitConverter.ToUInt64(bhlpClusterNo, 0);
                        ulOffset = calNegDataRunOffset(bytClusterNo, ulOffset, p_iClusterSz);
                    }
                    else
                    {
                        byte[] bhlpClusterNo = null;
                        if (bytClusterNo.Length < 8)
                        {
                            bhlpClusterNo = new byte[8];
                        }
                        else { bhlpClusterNo = new byte[bytClusterNo.Length]; }
                        copyBytesReverse(bhlpClusterNo, bytClusterNo);
                        ulOffset = System.BitConverter.ToUInt64(bhlpClusterNo, 0);
                        // Positive offsets are zero-extended and scaled, e.g. the bytes 00 00 0C
                        // are 786,432 clusters, 3,221,225,472 bytes at 4,096-byte clusters.
                        ulOffset *= (uint)p_iClusterSz;
                    }
                }
            }
            catch (Exception ex)
            {
                m_objLogFile.LogError("VMReaderManager", "ConvertClusterNoToUlong", ex);
            }
            return ulOffset;
        }

        /// <summary>
        /// Puts back the last two bytes of every 512-byte sector from the update sequence array,
        /// whose entries follow the 2-byte sequence number at updateSeqOffset. Example with offset
        /// 48 and a 1024-byte record: bytes 510–511 take bytes 50–51 and bytes 1022–1023 take bytes
        /// 52–53. A buffer whose length is not a multiple of 512 is left unchanged, and the stored
        /// sector ends are not compared with the sequence number.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal  void replaceValsFrmUpdateSeqArr(ref byte[] p_bytArrFile0Entry, int updateSeqOffset)
        {
            try
            {
                int iSecLen = 512;
                if (0 == p_bytArrFile0Entry.Length % iSecLen)
                {
                    int index = 2;
                    for (; iSecLen <= p_bytArrFile0Entry.Length; iSecLen += 512)
                    {
                        p_bytArrFile0Entry[iSecLen - 2] = p_bytArrFile0Entry[updateSeqOffset + index++];
                        p_bytArrFile0Entry[iSecLen - 1] = p_bytArrFile0Entry[updateSeqOffset + index++];
                    }
                }
            }
            catch (Exception ex)
            {
                m_objLogFile.LogError("VMReaderManager", "replaceValsFrmUpdateSeqArr", ex);
            }
        }

        /// <summary>
        /// Turns an inode path such as "5\40\" into the int list [5, 40], dropping empty pieces. A
        /// piece that is not a number ends in the catch block and the list parsed so far is
        /// returned.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private ArrayList getInodeList(string p_InodePath)
        {
            ArrayList arrRetValues = null;
            string[] strSplit = null;
            try
            {
                strSplit = p_InodePath.Split(new char[] { Path.DirectorySeparatorChar }, StringSplitOptions.RemoveEmptyEntries);
                if (null != strSplit && strSplit.Length > 0)
                {
                    arrRetValues = new ArrayList();
                    foreach (string strVal in strSplit)
                    {
                        arrRetValues.Add(int.Parse(strVal));
                    }
                }
            }
            catch (Exception ex)
            {
                m_objLogFile.LogError("VMReaderManager", "getInodeList", ex);
            }
            return arrRetValues;
        }

        /// <summary>
        /// Splits a run header into its two byte counts, e.g. 0x31 gives a 1-byte length and a
        /// 3-byte offset, and reports whether a length is present.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool DecodeDataRunByte(byte p_bytDataRunInfo, out int p_allocClusterBytes, out int p_dataClustersBytes)
        {
            bool isSuccess = false;
            p_allocClusterBytes = 0;
            p_dataClustersBytes = 0;
            try
            {
                p_allocClusterBytes = (p_bytDataRunInfo & (0xf));
                p_dataClustersBytes = (p_bytDataRunInfo & (0xf0));
                p_dataClustersBytes = p_dataClustersBytes >> 4;
                if (p_allocClusterBytes > 0)
                {
                    isSuccess = true;
                }
            }
            catch (Exception ex)
            {
                m_objLogFile.LogError("VMReaderManager", "DecodeDataRunByte", ex);
            }
            return isSuccess;
        }

        /// <summary>
        /// Reads a run length of p_ibytesToRead bytes, zero-extends it and scales it to bytes, e.g.
        /// the byte 08 at 4,096-byte clusters gives 32,768. Only the first 8 bytes of a longer
        /// field count.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private UInt64 ConvertToUlong(BinaryReader binRead, int p_ibytesToRead, int p_iClusterSz)
        {
            UInt64 ulClusters = 0;
            try
            {
                byte[] bytClusters = binRead.ReadBytes(p_ibytesToRead);
                byte[] bytLongClust = null;
                if (bytClusters.Length < 8)
                {
                    bytLongClust = new byte[8];
                }
                else { bytLongClust = new byte[bytClusters.Length]; }
                copyBytesReverse(bytLongClust, bytClusters);
                ulClusters = BitConverter.ToUInt64(bytLongClust, 0);
                ulClusters *= (uint)p_iClusterSz;
            }
            catch (Exception ex)
            {
                m_objLogFile.LogError("VMReaderManager", "ConvertToUlong", ex);
            }
            return ulClusters;
        }

        /// <summary>
        /// Scans a whole partition: stores the MFT record on the drive, then reads records 1, 2, 3
        /// … (offset 1,024 upward) up to the MFT's size, passing each to processItems and
        /// CheckRootInodeNo and reporting progress after each. One ReadParams is reused with only
        /// its offset changed. The loop ends early when m_StopFlag is set.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void readNTFSPartition(VMDrive p_VmDrive)
        {
            ReadParams rdParams = null;
            VMFile mftFile;
            byte[] bytArrReadFile = null;
            try
            {
                long lDriveIndex = long.Parse(p_VmDrive.driveID.m_DriveIndexOrID);
                mftFile = getMFTFile(p_VmDrive);
                p_VmDrive.m_objMFTFile = mftFile;
                // Record 0, the MFT itself, was already read by getMFTFile, so the walk starts at
                // record 1.
                Int64 mftPos = 1024;
                Int64 mftSize = mftFile.Size;
                rdParams = new ReadParams(false, mftPos, 1024, 0, mftFile.m_arrStartOffsets,mftFile.m_arrAllocClusters,mftFile.m_objFileID);
                while (mftPos < mftSize && !m_StopFlag)
                {
                    rdParams.lOffset = mftPos;
                    bytArrReadFile = Read(rdParams);
                    if (null != bytArrReadFile && bytArrReadFile.Length > 0)
                    {
                        ArrayList arrGenericItems;
                        processItems(p_VmDrive,ref mftFile, bytArrReadFile, out arrGenericItems);
                        CheckRootInodeNo(p_VmDrive, arrGenericItems);
                    }

                    mftPos += 1024;

                    calPercentage(mftPos, mftSize, lDriveIndex);
                    bytArrReadFile = null;
                }
            }
            catch (Exception ex)
            {
                m_objLogFile.LogError("VMReaderManager", "readNTFSPartition", ex);
            }
        }

        /// <summary>
        /// Fills Location and FullPath of one parsed item by walking its parents with getPathRoot,
        /// e.g. Location "Partition 0:\docs" and FullPath "Partition 0:\docs\a.txt". For files,
        /// when ancestors were requested, the walk also builds a backslash-separated inode path
        /// that getInodeList turns into the ancestor list used by search.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private  void GetPathValues(File0EntryParams entryParams, GenericDiskItem currGenericItem)
        {
            VMFolder currFolder = null;
            VMFile currFile = null;
            
            int iParDirInode;
            int iCurrInode;
            PathArgs objPthArgs = null;
            VMDrive vmDrive = null;
            try
            {
                if (getDrive(entryParams.m_objDriveId.m_DriveIndexOrID, out vmDrive))
                {
                    IDParser idParser = null;
                    if (currGenericItem.m_bIsFolder)
                    {
                        currFolder = (VMFolder)currGenericItem;
                        iParDirInode = (int)currFolder.m_dwMftParentDir;
                        idParser = new IDParser(currFolder.m_objFolderID.m_FolderIndexOrID);
                        iCurrInode = idParser.m_iInodeNo;
                        // Folders never collect an inode path, since only files are matched
                        // against selected folders.
                        objPthArgs = new PathArgs(iCurrInode, iParDirInode, vmDrive, string.Empty, false);
                        getPathRoot(objPthArgs);
                        currFolder.Location = objPthArgs.m_Path;
                        currFolder.FullPath = Path.Combine(objPthArgs.m_Path, currFolder.FolderNameLong);
                    }
                    else
                    {
                        currFile = (VMFile)currGenericItem;
                        iParDirInode = (int)currFile.m_dwMftParentDir;
                        idParser = new IDParser(currFile.m_objFileID.m_FileIndexOrID);
                        iCurrInode = idParser.m_iInodeNo;
                        objPthArgs = new PathArgs(iCurrInode, iParDirInode, vmDrive, string.Empty, entryParams.m_bReadAncestors);
                        getPathRoot(objPthArgs);
                        if (entryParams.m_bReadAncestors)
                        {
                            if (string.IsNullOrEmpty(objPthArgs.m_InodePath))
                            {
                                // A file in the root folder walks no records before the root, so
                                // the inode path stays empty and the parent number alone is used.
                                objPthArgs.m_InodePath = objPthArgs.m_ParentInodeNo.ToString();
                            }
                            currFile.m_arrAncestors = getInodeList(objPthArgs.m_InodePath);
                        }
                        currFile.Location = objPthArgs.m_Path;
                        currFile.FullPath = Path.Combine(objPthArgs.m_Path, currFile.FileNameLong);
                    }
                }
            }
            catch (Exception e)
            {
                m_objLogFile.LogError("VMReaderManager", "GetPathValues", e);
            }
        }

        /// <summary>
        /// Chooses, from the items of one record, the single item when there is only one, otherwise
        /// the first whose parent equals p_ParentInode; with no match the result is null.
        /// Exceptions are swallowed without logging.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal GenericDiskItem getGenericChildOfParent(ArrayList p_arrGenericItems, int p_ParentInode)
        {
            GenericDiskItem currGenericItem = null;
            try
            {
                int iCurrFldInode;
                VMFile currFile;
                VMFolder currFld;
                foreach (GenericDiskItem genericItem in p_arrGenericItems)
                {
                    if (p_arrGenericItems.Count == 1)
                    {
                        currGenericItem = genericItem;
                        break;
                    }
                    iCurrFldInode=0;
                    if (!genericItem.m_bIsFolder)
                    {
                        currFile = (VMFile)genericItem;
                        iCurrFldInode = (int)currFile.m_dwMftParentDir;
                    }
                    else
                    {
                        currFld = (VMFolder)genericItem;
                        iCurrFldInode = (int)currFld.m_dwMftParentDir;
                    }

                    if (iCurrFldInode == p_ParentInode)
                    {
                        currGenericItem = genericItem;
                        break;
                    }
                }
            }
            catch (Exception)
            {

            }
            return currGenericItem;
        }

        /// <summary>
        /// Builds a VMFolder from a file object, copying flags, times, attributes, parent, names
        /// and the id fields into the folder id; sizes, runs, extension and paths are not carried
        /// over. A null input gives null.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private VMFolder convertVMFileObjToFolder(ref VMFile objVMFile)
        {
            VMFolder objVMFld = null;
            if (null == objVMFile)
            {
                return objVMFld;
            }
            try
            {
                objVMFld = new VMFolder();
                objVMFld.m_bIsDeleted = objVMFile.m_bIsDeleted;
                objVMFld.m_bIsFolder = objVMFile.m_bIsFolder;
                objVMFld.Created = objVMFile.Created;
                objVMFld.Modified = objVMFile.Modified;
                objVMFld.LastAccess = objVMFile.LastAccess;
                objVMFld.m_dwAttributes = objVMFile.m_dwAttributes;
                objVMFld.m_dwMftParentDir = objVMFile.m_dwMftParentDir;
                // m_objParentID is assigned twice; the later assignment, the file id's own parent,
                // is the one kept.
                objVMFld.m_objFolderID.m_objParentID = objVMFile.m_objDriveID;
                objVMFld.m_objFolderID.m_ReaderID = objVMFile.m_objFileID.m_ReaderID;
                objVMFld.m_objFolderID.m_DriveIndexOrID = objVMFile.m_objFileID.m_DriveIndexOrID;
                objVMFld.m_objFolderID.m_FolderIndexOrID = objVMFile.m_objFileID.m_FileIndexOrID;
                objVMFld.m_objFolderID.m_HDIndexOrID = objVMFile.m_objFileID.m_HDIndexOrID;
                objVMFld.m_objFolderID.m_objDriveType = objVMFile.m_objFileID.m_objDriveType;
                objVMFld.m_objFolderID.m_objParentID = objVMFile.m_objFileID.m_objParentID;
                objVMFld.m_objFolderID.m_objDiskItemType = objVMFile.m_objFileID.m_objDiskItemType;
                objVMFld.FolderName = objVMFile.FileName;
                objVMFld.FolderNameLong = objVMFile.FileNameLong;
            }
            catch (Exception ex)
            {
                m_objLogFile.LogError("VMReaderManager", "convertVMFileObjToFolder", ex);
            }
            return objVMFld;
        }

        /// <summary>
        /// Extract Extent Information from extent line
        /// </summary>
        /// <param name="extInfo">extent line of the vmdk descriptor</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool ParseExtline(string extInfo, out VMExtent extent)
        {
            bool isComp = false;
            extent = new VMExtent();
            try
            {
                // A descriptor extent line is split on single spaces into access, size in sectors,
                // type, quoted file name and, for FLAT, an offset, e.g. RW 4192256 FLAT
                // "disk-1.bin" 0. At least four pieces are required; unknown access or type words
                // leave the defaults in place.
                char[] charsepns = " ".ToCharArray();
                string[] extents = extInfo.Split(charsepns);
                if (null != extents && extents.Length >= 4)
                {
                    switch (extents[0])
                    {
                        case "RW":
                            extent.extAccess = Access.RW;
                            break;
                        case "RDONLY":
                            extent.extAccess = Access.RDONLY;
                            break;
                        case "NOACCESS":
                            extent.extAccess = Access.NOACCESS;
                            break;
                    }
                    extent.Size.Sectors = uint.Parse(extents[1]);
                    switch (extents[2])
                    {
                        case "SPARSE":
                            extent.extType = ExtentType.SPARSE;
                            break;
                        case "FLAT":
                            extent.extType = ExtentType.FLAT;
                            break;
                    }
                    // The name comes from between the quotes rather than from a split piece, so
                    // names containing spaces still come out whole.
                    extent.FileName = getDoubleQuottedString(extInfo);
                    if (ExtentType.FLAT == extent.extType)
                    {
                        // The offset is always the last piece, which stays right even when a
                        // quoted name contains spaces.
                        extent.Offset = long.Parse(extents[extents.Length - 1]);
                    }
                    isComp = true;
                }
            }
            catch (Exception ex)
            {
                m_objLogFile.LogError("VMReaderManager", "ParseExtline", ex);
            }
            return isComp;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private String getDoubleQuottedString(string p_strToParse)
        {
            // Returns the text between the first and second double quote, e.g. "disk-1.bin" from a
            // descriptor line; with fewer than two quotes, or a null or empty input, the result is
            // an empty string.
            String strdobQuottedVal = String.Empty;
            try
            {
                if (!String.IsNullOrEmpty(p_strToParse))
                {
                    String dbQuotted = "\"";
                    int iDbQtdInittIndx = -1;
                    int iDbQtdEndIndx = -1;
                    int tempFilenameleng = 0;
                    //getting the location of first occurence of double quote
                    iDbQtdInittIndx = p_strToParse.IndexOf(dbQuotted);
                    if (-1 != iDbQtdInittIndx)
                    {
                        //setting the start indx to the char following the first dobule quot occurence
                        iDbQtdInittIndx++;
                        //getting the locaion on second occurence of double quot
                        iDbQtdEndIndx = p_strToParse.IndexOf(dbQuotted, iDbQtdInittIndx);

                        if (-1 != iDbQtdEndIndx)
                        {
                            tempFilenameleng = (iDbQtdEndIndx - iDbQtdInittIndx);
                            strdobQuottedVal = p_strToParse.Substring(iDbQtdInittIndx, tempFilenameleng);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                m_objLogFile.LogError("VMReaderManager", "getDoubleQuottedString", ex);
            }
            return strdobQuottedVal;
        }

        /// <summary>
        /// Idenitfied wheter File System Present in VMWD is NTFS or Others
        /// In Case of Flat: use first extent to idenitfy offset identified in descriptor file
        /// In Case of sparse : Read grain table entry to get offset a mapped return Offset 
        /// which can be used obtaining sector offset and other used for reading
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool IdentifyFileSys(out FileSys filesystem)
        {
            bool blntRetSts = false;
            filesystem = FileSys.NONE;
            try
            {
                // Both branches only position the first extent and read 8 bytes, whose value is
                // not examined, and then NTFS is reported; a failure comes only from an exception
                // such as a missing stream. For sparse disks the first grain directory entry gives
                // the first grain table, whose first entry gives the first grain's sector, kept in
                // m_FirstGrainEntry for GetMBR.
                int iExtentIndex = 0;
                long lbootoffset = 0;
                switch(m_VMDiskType)
                {
                    case VMDKType.twoGbMaxExtentFlat:
                    case VMDKType.monolithicFlat:
                        if (null != m_arrExtents && m_arrExtents.Count > 0)
                        {
                            VMExtent firstExtent = (VMExtent)m_arrExtents[0];
                            lbootoffset = firstExtent.Offset;
                        }
                        // For flat disks the first extent's descriptor offset is where the disk's
                        // data begins in that file.
                        m_ExtentStreams[iExtentIndex].Position = lbootoffset;
                        m_ExtentBReaders[iExtentIndex].ReadUInt64();
                        break;

                    case VMDKType.twoGbMaxExtentSparse:
                    case VMDKType.monoithicSparse:
                        m_ExtentStreams[iExtentIndex].Position = m_lGDOffset;
                        m_FirstGrainEntry = new GrainTableEntry();
                        m_FirstGrainEntry.extentIndex = 0;
                        SectorType grainTableOffset;
                        grainTableOffset = new SectorType();
                        // The grain directory entry at m_lGDOffset is a sector number; SectToBytes
                        // turns it into the grain table's file position.
                        grainTableOffset.Sectors = m_ExtentBReaders[iExtentIndex].ReadUInt32();
                        m_ExtentStreams[iExtentIndex].Position = grainTableOffset.SectToBytes;
                        m_FirstGrainEntry.EntryFileOffset = m_ExtentStreams[iExtentIndex].Position;
                        // The value at the first grain table entry is the sector where grain 0's
                        // data lies; a value of 0 would point back to the file start.
                        m_FirstGrainEntry.valueAtEntry.Sectors = m_ExtentBReaders[iExtentIndex].ReadUInt32();
                        m_ExtentStreams[iExtentIndex].Position = m_FirstGrainEntry.valueAtEntry.SectToBytes;

                        m_ExtentBReaders[iExtentIndex].ReadUInt64();
                        break;
                }
                // Set even when the switch matched no disk type, so any disk that does not throw
                // counts as NTFS.
                filesystem = FileSys.NTFS;
                blntRetSts = true;
            }
            catch (Exception ex)
            {
                m_objLogFile.LogError("VMReaderManager", "IdentifyFileSys", ex);
            }
            return blntRetSts;
        }

        /// <summary>
        /// Returns the byte offset of a disk position's grain table entry, 4 bytes per grain, and
        /// the position inside that grain. Example with 65,536-byte grains: position 200,000 is
        /// grain 3, entry offset 12, remainder 3,392. The division is done before the
        /// multiplication, so the entry offset is always a multiple of 4; a grain size of 0 ends in
        /// the catch block and returns -1.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int virtualOffToGrainPos(Int64 Offset, out int remainder)
        {
            int lGETOffset = -1;
            remainder = 0;
            try
            {
                lGETOffset = (int)(Offset / (m_iGrainSize) * 4);
                remainder = (int)(Offset % (m_iGrainSize));
                
            }
            catch (Exception ex)
            {
                m_objLogFile.LogError("VMReaderManager", "virtualOffToGrainPos", ex);
            }
            return lGETOffset;
        }

        /// <summary>
        /// Opens every extent file in list order for reading, allowing other readers, with a
        /// matching lock and BinaryReader per index, then makes extent 0 current. A file that
        /// cannot be opened ends in the catch block and returns false, leaving the earlier extents
        /// open.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal bool OpenExtents(String p_strVMFldPath)
        {
            bool blnReturnSuceess = false;
            try
            {
                if (null != m_arrExtents && m_arrExtents.Count > 0)
                {
                    // An existing lock array is kept and its entries replaced below, so it must
                    // already be at least as long as the extent list.
                    if (null == m_objStreamLocks)
                    {
                        m_objStreamLocks = new Object[m_arrExtents.Count];
                    }
                    m_ExtentStreams = new FileStream[m_arrExtents.Count];
                    m_ExtentBReaders = new BinaryReader[m_arrExtents.Count];
                    int index = 0;
                    foreach (VMExtent item in m_arrExtents)
                    {
                        m_objStreamLocks[index] = new Object();
                        String strExtName = Path.Combine(p_strVMFldPath, item.FileName);
                        m_ExtentStreams[index] = new FileStream(strExtName, FileMode.Open, FileAccess.Read, FileShare.Read);
                        m_ExtentBReaders[index] = new BinaryReader(m_ExtentStreams[index]);
                        index++;
                    }
                    initStreams();
                    blnReturnSuceess = true;
                }
            }
            catch (Exception ex)
            {
                m_objLogFile.LogError("VMReaderManager", "OpenExtents", ex);
            }
            return blnReturnSuceess;
        }

        /// <summary>
        /// Reads the four 16-byte partition table entries at byte 446 of the first sector: boot
        /// flag, start head, sector and cylinder, type byte, then (after the 3 end bytes) start
        /// sector and size. Entries with start sector 0 are ignored and the type is stored without
        /// filtering; the rest are counted into m_iPartitionCnt before readPartBootSect is called
        /// for each, so progress shares are known while partitions are scanned. The result is true
        /// when at least one partition was found.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal bool readMBR(byte[] bytArrMBR)
        {
            bool blnRetSts = false;
            try
            {
                MemoryStream memStrm = new MemoryStream(bytArrMBR);
                BinaryReader binReader = new BinaryReader(memStrm);

                memStrm.Position = 446;
                ArrayList arrPtDets = new ArrayList();
                for (int index = 0; index < 4; index++)
                {
                    if (m_StopFlag)
                    {
                        break;
                    }
                    PartitionInfo PartDetails;
                    PartDetails = new PartitionInfo();
                    PartDetails.BootIndicator = binReader.ReadByte();
                    PartDetails.StartHead = binReader.ReadByte();
                    PartDetails.StartSector = binReader.ReadByte();
                    PartDetails.StartCylinder = binReader.ReadByte();
                    PartDetails.driveType = binReader.ReadByte();
                    memStrm.Position = memStrm.Position + 3;
                    PartDetails.PartStartOff.Sectors = binReader.ReadUInt32();
                    PartDetails.PartSize.Sectors = binReader.ReadUInt32();
                    if (0 != PartDetails.PartStartOff.Sectors)
                    {
                        arrPtDets.Add(PartDetails);
                    }
                }
                // The count is set before any boot sector is read, since calPercentage divides 100
                // by it during those reads.
                m_iPartitionCnt = ((short)arrPtDets.Count);
                foreach (PartitionInfo currPartInfo in arrPtDets)
                {
                    if (m_StopFlag)
                    {
                        break;
                    }
                    readPartBootSect(currPartInfo);
                }

                if (m_iPartitionCnt > 0)
                {
                    blnRetSts = true;
                }
            }
            catch (Exception ex)
            {
                m_objLogFile.LogError("VMReaderManager", "readMBR", ex);
            }

            return blnRetSts;
        }

        #endregion Internal Methods

        #region ExternalMethods

        /// <summary>
        /// Asynchronous Events
        /// Raised by Library to trigger events
        /// </summary>
        public event DriveCompletion eDriveCompletion;
        public event DriveFound eDriveFound;
        public event FileFound eFileFound;
        public event FolderFound eFolderFound;
        /// <summary>
        /// Raised only by updatePercentage, with a value always above the last one raised.
        /// </summary>
        public event UpdatePercentage eGetPercentage;


        /// <summary>
        /// Restores a saved scan in exactly the order Serialize writes it: stop flag, drive count,
        /// then per drive its key, the VMDrive and its child map, then the grain directory offset,
        /// guid, first grain entry and extent list. SavedScanBinder rejects any type outside that
        /// set. No extent streams are reopened, so reading disk data afterwards needs OpenExtents.
        /// A key already in m_dictAllDrives makes Add throw, which is logged and returns false.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool DeSerialize(DeserializeParams p_objDeserializeParams)
        {
            FileStream fileStrm = null;
            BinaryFormatter formatter = null;
            bool isDeSrlzSucc = false;
            try
            {
                fileStrm = new FileStream(p_objDeserializeParams.m_SerailizedFilePath, FileMode.Open, FileAccess.Read);
                formatter = new BinaryFormatter();
                formatter.Binder = new SavedScanBinder();
                // The saved stop flag is restored too, so a scan saved after a stop ends every
                // loop at once until Reset is called.
                m_StopFlag = (bool)formatter.Deserialize(fileStrm);

                int iItemCnt =(int)formatter.Deserialize(fileStrm);

                //Group of Variables Setup in InitDriveVars
                for (int index = 0; index < iItemCnt; index++)
                {
                    String strKey = (String)formatter.Deserialize(fileStrm);
                    VMDrive item = (VMDrive)formatter.Deserialize(fileStrm);
                    LeafNodeDictionary<int, ArrayList> dictVal = new LeafNodeDictionary<int, ArrayList>();
                    dictVal.DeSerialize(ref fileStrm, ref formatter);
                    // The child map is stored apart from the drive and attached here, before the
                    // drive enters the dictionary.
                    item.m_dictFolderIDToChildItems = dictVal;
                    // Moving Drie back to Dictionary
                    if (m_dictAllDrives == null)
                    {
                        m_dictAllDrives = new LeafNodeDictionary<String, VMDrive>();
                    }
                    m_dictAllDrives.Add(strKey, item);
                }
                m_lGDOffset = (long)formatter.Deserialize(fileStrm);
                m_objGuid = (Guid)formatter.Deserialize(fileStrm);
                m_FirstGrainEntry = (GrainTableEntry)formatter.Deserialize(fileStrm);
                m_arrExtents = (ArrayList) formatter.Deserialize(fileStrm);



                isDeSrlzSucc = true;

            }
            catch (Exception ex)
            {
                m_objLogFile.LogError("VMReaderManager", "DeSerialize", ex);
            }
            finally
            {
                if (null != fileStrm)
                {
                    fileStrm.Close();
                    fileStrm = null;
                }
            }
            return isDeSrlzSucc;
        }

        /// <summary>
        /// Returns all drives which are present in disk
        /// </summary>
        /// <returns>Count of indexs found</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public UInt32 GetAllDrives()
        {
            UInt32 uiDriveCnt = 0;
            try
            {
                // One eDriveFound is raised per drive in dictionary order, and the count of drives
                // raised is returned; with no drives nothing is raised and 0 is returned.
                if (null != m_dictAllDrives && m_dictAllDrives.Count > 0)
                {
                    foreach (KeyValuePair<string, VMDrive> item in m_dictAllDrives)
                    {
                        raiseDriveFoundEvent(item.Value);
                        uiDriveCnt++;
                    }
                }
            }
            catch (Exception ex)
            {
                m_objLogFile.LogError("VMReaderManager", "GetAllDrives", ex);
            }
            return uiDriveCnt;
        }

        /// <summary>
        /// Reports every folder on a drive, starting with the children of the root inode set by
        /// CheckRootInodeNo and descending through the child map. The count is the number of folder
        /// events raised; an unknown drive or a root with no children gives 0.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public UInt32 GetAllFolders(DriveID p_objDriveID)
        {
            UInt32 uiFolderCnt = 0;
            try
            {
                ArrayList arrChildItems = new ArrayList();
                VMDrive objVmDrive;
                if (getDrive(p_objDriveID.m_DriveIndexOrID, out objVmDrive) &&
                    objVmDrive.m_dictFolderIDToChildItems.TryGetValue(objVmDrive.m_iRootInodeNo, out arrChildItems))
                {
                    readFoldersRecursively(ref uiFolderCnt, arrChildItems, objVmDrive, objVmDrive.m_iRootInodeNo);                    
                }
            }
            catch (Exception ex)
            {
                m_objLogFile.LogError("VMReaderManager", "GetAllFolders", ex);
            }
            return uiFolderCnt;
        }

        /// <summary>
        /// Rereads the record of each child inode and raises eFolderFound for folders whose parent
        /// is p_iParentInode (the file flag is false), then descends into each folder's own
        /// children. The running count travels in uiFolderCnt, taken back from the parameters after
        /// each processItem call.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void readFoldersRecursively(ref uint uiFolderCnt, ArrayList arrSubItems, VMDrive vmDrive, int p_iParentInode)
        {
            try
            {
                ItemParams objItemParam = null;
                foreach (int currItemInode in arrSubItems)
                {
                    if (m_StopFlag)
                    {
                        break;
                    }
                    objItemParam = new ItemParams(uiFolderCnt, p_iParentInode, vmDrive,currItemInode, false, true);
                    if (processItem(ref objItemParam) && objItemParam.m_objGenericItem.m_bIsFolder)
                    {
                        // processItem adds to the count held in the parameters, so the total is
                        // taken back from there before descending.
                        uiFolderCnt = objItemParam.m_uiItemCnt;
                        ArrayList arrInnerSubItems = null;
                        VMFolder objFolder = (VMFolder)objItemParam.m_objGenericItem;
                        IDParser idParser = new IDParser(objFolder.m_objFolderID.m_FolderIndexOrID);
                        
                        // The root "." is a child of itself: it is not walked again.
                        if (idParser.m_iInodeNo != p_iParentInode && vmDrive.m_dictFolderIDToChildItems.TryGetValue(idParser.m_iInodeNo, out arrInnerSubItems))
                        {
                            readFoldersRecursively(ref uiFolderCnt, arrInnerSubItems, vmDrive, idParser.m_iInodeNo);
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                m_objLogFile.LogError("VMReaderManager", "readFoldersRecursively", ex);
            }
        }

        /// <summary>
        /// Reports the direct children of one folder, files and folders alike, rereading each
        /// child's record. A fresh ItemParams per child is seeded with the running count, so the
        /// returned value is the number of events raised; an unknown drive or a folder with no
        /// listed children gives 0.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public UInt32 GetFolderItems(FolderID p_objFolderItemsID, GetParams p_objGetParams)
        {
            UInt32 uiItemCnt = 0;
            try
            {
                int iFldNo = new IDParser(p_objFolderItemsID.m_FolderIndexOrID).m_iInodeNo;
                ArrayList arrSubItemInodes = new ArrayList();
                VMDrive vmDrive;
                if (getDrive(p_objFolderItemsID.m_DriveIndexOrID, out vmDrive) &&
                    vmDrive.m_dictFolderIDToChildItems.TryGetValue(iFldNo, out arrSubItemInodes))
                {
                    ItemParams objItemParam = null;
                    foreach (int currItemInode in arrSubItemInodes)
                    {
                        if (m_StopFlag)
                        {
                            break;
                        }
                        objItemParam = new ItemParams(uiItemCnt, iFldNo, vmDrive,currItemInode, true,true);
                        processItem(ref objItemParam);
                        uiItemCnt = objItemParam.m_uiItemCnt;
                    }
                    if (null != objItemParam)
                    {
                        uiItemCnt = objItemParam.m_uiItemCnt;
                    }
                }                
            }
            catch (Exception ex)
            {
                m_objLogFile.LogError("VMReaderManager", "GetFolderItems with GetParams", ex);
            }
            return uiItemCnt;
        }

        /// <summary>
        /// Forwards to the subclass's GetFolder with a null GetParams.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Folder GetFolder(FolderID p_objFolderId)
        {
            Folder objFld = null;
            try
            {
                objFld = GetFolder(p_objFolderId, null);
            }
            catch (Exception ex)
            {
                m_objLogFile.LogError("VMReaderManager", "GetFolder", ex);
            }
            return objFld;
        }

        /// <summary>
        /// Forwards to the subclass's GetFile with a null GetParams.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public SysFile GetFile(SysFileID p_objFileID)
        {
            SysFile objFile = null;
            try
            {
                 objFile = GetFile(p_objFileID, null);
            }
            catch (Exception ex)
            {
                m_objLogFile.LogError("VMReaderManager", "GetFile", ex);
            }
            return objFile;
        }


        /// <summary>
        /// Same result as the two-argument GetFolderItems, but one ItemParams is reused and only
        /// its inode changes per child, so the count accumulates inside it and m_objGenericItem
        /// keeps the last item found across children.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public UInt32 GetFolderItems(FolderID p_objFolderItemsID)
        {
            UInt32 uiItemCnt = 0;
            try
            {
                IDParser idParser = new IDParser(p_objFolderItemsID.m_FolderIndexOrID);
                int iFldNo = idParser.m_iInodeNo;
                ArrayList arrSubItemInodes = null;
                VMDrive vmDrive;
                if (getDrive(p_objFolderItemsID.m_DriveIndexOrID, out vmDrive)
                    && vmDrive.m_dictFolderIDToChildItems.TryGetValue(iFldNo, out arrSubItemInodes))
                {
                    ItemParams objItemParam = null;
                    objItemParam = new ItemParams(uiItemCnt, iFldNo, vmDrive,0, true,false);
                    foreach (int currInode in arrSubItemInodes)
                    {
                        if (m_StopFlag)
                        {
                            break;
                        }
                        objItemParam.m_Inode = currInode;
                        processItem(ref objItemParam);
                    }
                    if (null != objItemParam)
                    {
                        uiItemCnt = objItemParam.m_uiItemCnt;
                    }
                }
            }
            catch (Exception ex)
            {
                m_objLogFile.LogError("VMReaderManager", "GetFolderItems", ex);
            }
            return uiItemCnt;
        }

        /// <summary>
        /// Rereads one record by inode with path building on and, for each non-system item, raises
        /// the matching event when the item's parent equals m_ParentFolderId and that event kind is
        /// enabled, adding 1 to the count per event. Checking the parent keeps a file with several
        /// hard links from being reported under folders other than the one being listed. The last
        /// non-system item is left in m_objGenericItem and the result is true whenever that field
        /// is set.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal bool processItem(ref ItemParams p_objParams)
        {
            ReadDiskItemParams objRdParams = null;
            byte[] bytArrReadFile = null;
            ArrayList arrGenericItems = null;
            File0EntryParams fileEntryParams = null;
            bool isItemProc = false;

            try
            {
                objRdParams = new ReadDiskItemParams(p_objParams.m_Inode, p_objParams.m_vmDrive);
                bytArrReadFile = readDiskItem(objRdParams);
                fileEntryParams = new File0EntryParams(bytArrReadFile, arrGenericItems,
                    p_objParams.m_vmDrive.m_objDriveID, true, m_objGuid.ToString());
                if (readFile0Entries(fileEntryParams))
                {
                    foreach (GenericDiskItem currGenericItem in fileEntryParams.m_arrGenericItems)
                    {
                        if (!IsSystemFile(currGenericItem))
                        {
                            if (currGenericItem.m_bIsFolder)
                            {
                                VMFolder objFld = (VMFolder)currGenericItem;
                                if (objFld.m_dwMftParentDir == p_objParams.m_ParentFolderId &&
                                    p_objParams.m_bRaiseFolderEvent)
                                {
                                    raiseFolderFoundEvent(objFld);
                                    p_objParams.m_uiItemCnt += 1;
                                }
                            }
                            else
                            {
                                VMFile objFile = (VMFile)currGenericItem;
                                if (objFile.m_dwMftParentDir == p_objParams.m_ParentFolderId && p_objParams.m_bRaiseFileEvent)
                                {
                                    raiseFileFoundEvent(objFile);
                                    p_objParams.m_uiItemCnt += 1;
                                }
                            }
                            // Set for every non-system item, raised or not, so lookups without
                            // events (GetItemByID) still receive the item.
                            p_objParams.m_objGenericItem = currGenericItem;
                        }
                    }
                    if (null != p_objParams.m_objGenericItem)
                    {
                        isItemProc = true;
                    }
                }
            }
            catch (Exception ex)
            {
                m_objLogFile.LogError("VMReaderManager", "processItem", ex);
            }
            return isItemProc;
        }

        /// <summary>
        /// Only clears the stop flag; the scan state and child maps are kept.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Reset()
        {
            m_StopFlag = false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Guid GetReaderGuid()
        {
            return m_objGuid;
        }

        /// <summary>
        /// Stores the recovery mode, then runs the subclass scan only when IdentifyFileSys reports
        /// NTFS. Afterwards the scan is marked complete, whatever ScanFileSystem returned, which
        /// stops processItems from growing the child maps, and progress is forced to 100. The
        /// result is ScanFileSystem's.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool ScanDisk(ScanParams p_objscanParams)
        {
            FileSys filesystem;
            bool bblnRetVal = false;
            try
            {
                m_RecoveryMode = p_objscanParams.m_RecoveryMode;
                if (IdentifyFileSys(out filesystem) && FileSys.NTFS == filesystem)
                {
                    m_objLogFile.LogInformation("Scan Start " + DateTime.Now);
                    bblnRetVal = ScanFileSystem();
                    m_objLogFile.LogInformation("Scan End " + DateTime.Now);
                    m_bScanComplete = true;
                    updatePercentage(100);
                }
            }
            catch (Exception ex)
            {
                m_objLogFile.LogError("VMReaderManager", "ScanDisk", ex);
            }
            return bblnRetVal;
        }

        /// <summary>
        /// Searches one drive by reading every MFT record from record 1 up to the MFT's size, as
        /// the scan does, and adds each record's match count to the parameters. The drive's stored
        /// MFT record is used, so a scan or restore must have set it. With no selected folder of
        /// this reader on this drive the drive is not searched at all.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void searchNTFSPartition(SearchItemParams p_objSrchParams)
        {
            ReadParams rdParams = null;
            ArrayList arrSelItemIds = null;
            VMFile mftFile;
            byte[] bytArrReadFile = null;

            VMDrive vmDrive = p_objSrchParams.m_vmDrive;
            try
            {
                arrSelItemIds = getDriveFolderIds(p_objSrchParams.m_objSearchParams.m_arrSelFolderIds,
                    vmDrive.m_objDriveID.m_DriveIndexOrID);
                if ( null != arrSelItemIds && arrSelItemIds.Count > 0)
                {
                    mftFile = vmDrive.m_objMFTFile;
                    long lDriveIndex = long.Parse(vmDrive.driveID.m_DriveIndexOrID);
                    Int64 mftPos = 1024;
                    Int64 mftSize = mftFile.Size;
                    rdParams = new ReadParams(false, mftPos, 1024, 0, mftFile.m_arrStartOffsets, mftFile.m_arrAllocClusters, mftFile.m_objFileID);
                    while (mftPos < mftSize && !m_StopFlag)
                    {
                        rdParams.lOffset = mftPos;
                        bytArrReadFile = Read(rdParams);
                        if (null != bytArrReadFile && bytArrReadFile.Length > 0)
                        {
                            p_objSrchParams.m_uiItemCnt += processSearchItems(vmDrive, ref mftFile, bytArrReadFile, p_objSrchParams.m_objSearchParams, arrSelItemIds);
                        }
                        mftPos += 1024;
                        // Progress uses the same formula as the scan; SearchItems has already
                        // reset the previous percentage so the search can report from 0 again.
                        calPercentage(mftPos, mftSize, lDriveIndex);
                    }
                }
            }
            catch (Exception ex)
            {
                m_objLogFile.LogError("VMReaderManager", "searchNTFSPartition", ex);
            }
        }

        /// <summary>
        /// Runs searchNTFSPartition for each drive in turn and returns the total number of files
        /// reported; a stop ends it between drives.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public uint SearchItems(SearchParams p_objSearchParams)
        {
            uint uiItemCnt = 0;
            try
            {
                // A search counts its progress from zero, also after a scan that reached 100.
                m_iPrevPercentage = 0;
                foreach (KeyValuePair<String, VMDrive> item in m_dictAllDrives)
                {
                    if (m_StopFlag)
                    {
                        break;
                    }
                    uint uiFolderCnt = 0;
                    // The root inode serves as both parent and item here; both event kinds are
                    // enabled and the count starts at 0.
                    SearchItemParams objParams = new SearchItemParams(uiFolderCnt,item.Value.m_iRootInodeNo,
                        item.Value,item.Value.m_iRootInodeNo,true,true,p_objSearchParams);
                    searchNTFSPartition(objParams);
                    uiItemCnt += objParams.m_uiItemCnt;
                }                
            }
            catch (Exception ex)
            {
                m_objLogFile.LogError("VMReaderManager", "SearchItems", ex);
            }
            return uiItemCnt;
        }

        /// <summary>
        /// Gives the byte position of the MFT's first record. Flat disks use MFT cluster × cluster
        /// size + the partition's byte position, e.g. 786,432 × 4,096 + 1,048,576 = 3,222,274,048.
        /// Sparse disks use the grain holding the MFT (its sector from the grain table entry) plus
        /// the position inside that grain. Any other disk type gives 0.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal long getMFTOffset(VMDrive p_VmDrive)
        {
            long offset = 0;
            try
            {
                if (VMDKType.monolithicFlat == m_VMDiskType || VMDKType.twoGbMaxExtentFlat == m_VMDiskType)
                {
                    offset = p_VmDrive.m_lMFTClusterNo * p_VmDrive.ClusterSize;
                    offset += p_VmDrive.m_lPartGPos;
                }
                else if (VMDKType.monoithicSparse == m_VMDiskType || VMDKType.twoGbMaxExtentSparse == m_VMDiskType)
                {
                    offset = p_VmDrive.m_MFTGTEntry.valueAtEntry.SectToBytes + p_VmDrive.m_iPartPosRem;
                }
            }
            catch (Exception ex)
            {
                m_objLogFile.LogError("VMReaderManager", "getMFTOffset", ex);
            }
            return offset;
        }

        /// <summary>
        /// Like processItem but filters by name: folders must also have the expected parent and
        /// contain the search text, files only need to contain it. IndexOf(string) here is
        /// culture-sensitive and case-sensitive, unlike the case-ignoring match in
        /// processSearchItems. The last non-system item is kept in m_objGenericItem as in
        /// processItem.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal bool processSearchItem(ref SearchItemParams p_objParams)
        {
            ReadDiskItemParams objRdParams = null;
            byte[] bytArrReadFile = null;
            ArrayList arrGenericItems = null;
            File0EntryParams fileEntryParams = null;
            bool isItemProc = false;
            try
            {
                objRdParams = new ReadDiskItemParams(p_objParams.m_Inode, p_objParams.m_vmDrive);
                bytArrReadFile = readDiskItem(objRdParams);
                fileEntryParams = new File0EntryParams(bytArrReadFile, arrGenericItems,
                    p_objParams.m_vmDrive.m_objDriveID, true, m_objGuid.ToString());
                if (readFile0Entries(fileEntryParams))
                {
                    foreach (GenericDiskItem currGenericItem in fileEntryParams.m_arrGenericItems)
                    {
                        if (!IsSystemFile(currGenericItem))
                        {
                            if (currGenericItem.m_bIsFolder)
                            {
                                VMFolder objFld = (VMFolder)currGenericItem;
                                if (objFld.m_dwMftParentDir == p_objParams.m_ParentFolderId
                                    && p_objParams.m_bRaiseFolderEvent &&
                                    objFld.FolderNameLong.IndexOf(p_objParams.m_objSearchParams.m_SearchText) != -1)
                                {
                                    raiseFolderFoundEvent(objFld);
                                    p_objParams.m_uiItemCnt += 1;
                                }
                            }
                            else
                            {
                                VMFile objFile = (VMFile)currGenericItem;
                                if (p_objParams.m_bRaiseFileEvent && null != p_objParams.m_objSearchParams  && !String.IsNullOrEmpty(p_objParams.m_objSearchParams.m_SearchText) && -1 != objFile.FileNameLong.IndexOf(p_objParams.m_objSearchParams.m_SearchText))
                                {
                                    raiseFileFoundEvent(objFile);
                                    p_objParams.m_uiItemCnt += 1;
                                }
                            }
                            p_objParams.m_objGenericItem = currGenericItem;
                        }
                    }
                    if (null != p_objParams.m_objGenericItem)
                    {
                        isItemProc = true;
                    }
                }
            }
            catch (Exception ex)
            {
                m_objLogFile.LogError("VMReaderManager", "processSearchItem", ex);
            }
            return isItemProc;
        }

        /// <summary>
        /// Writes the scan state in the order DeSerialize reads it: stop flag, drive count, each
        /// drive's key, drive and child map, then grain directory offset, guid, first grain entry
        /// and extent list. An existing file is overwritten; open streams are not saved. Any change
        /// to this order must be mirrored in DeSerialize and in SavedScanBinder's type list.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Serialize(string p_strSerialiseFilePath)
        {
            FileStream fileStrm = null;
            BinaryFormatter formatter = null;
            bool isSrlzSucc = false;
            try
            {
                fileStrm = new FileStream(p_strSerialiseFilePath, FileMode.Create, FileAccess.Write);
                formatter = new BinaryFormatter();
                formatter.Serialize(fileStrm, m_StopFlag);

                //Group of Variables Setup in InitDriveVars
                formatter.Serialize(fileStrm, m_dictAllDrives.Count);
                foreach (KeyValuePair<String, VMDrive> item in m_dictAllDrives)
                {
                    formatter.Serialize(fileStrm, item.Key);
                    formatter.Serialize(fileStrm, item.Value);
                    item.Value.m_dictFolderIDToChildItems.Serialize(ref fileStrm, ref formatter);
                }
                formatter.Serialize(fileStrm, m_lGDOffset);
                formatter.Serialize(fileStrm, m_objGuid);
                formatter.Serialize(fileStrm, m_FirstGrainEntry);
                formatter.Serialize(fileStrm, m_arrExtents);
                isSrlzSucc = true;
            }
            catch (Exception ex)
            {
                m_objLogFile.LogError("VMReaderManager", "Serialize", ex);
            }
            finally
            {
                if (null != fileStrm)
                {
                    fileStrm.Close();
                    fileStrm = null;
                }
            }
            return isSrlzSucc;
        }

        /// <summary>
        /// Sets the shared stop flag and returns it, always true; loops notice it only at their
        /// next check.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool StopProcess()
        {
            m_StopFlag = true;
            return m_StopFlag;
        }

        /// <summary>
        /// Does nothing for a null drive or when no handler is attached.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void raiseDriveFoundEvent(VMDrive p_Drive)
        {
            if (null != p_Drive && null != eDriveFound)
            {
                eDriveFound(p_Drive);
            }
        }

        /// <summary>
        /// Does nothing for a null file or when no handler is attached.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void raiseFileFoundEvent(VMFile objVMfile)
        {
            if (null != objVMfile && null != eFileFound)
            {
                eFileFound(objVMfile);
            }
        }

        /// <summary>
        /// Wraps the drive id in a DriveCompletionInfo and raises eDriveCompletion when a handler
        /// is attached.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void raiseDriveCompletionEvent(DriveID p_DriveID)
        {
            DriveCompletionInfo objDrvCmpltInfo = new DriveCompletionInfo();
            objDrvCmpltInfo.m_objDriveID = p_DriveID;
            if (null != this.eDriveCompletion)
            {
                eDriveCompletion(objDrvCmpltInfo);
            }
        }

        /// <summary>
        /// Does nothing for a null folder or when no handler is attached.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void raiseFolderFoundEvent(VMFolder objFolder)
        {
            if (null != objFolder && null != eFolderFound)
            {
                eFolderFound(objFolder);
            }

        }

        /// <summary>
        /// Returns the reader's own list, so changes made by the caller are seen by getExtentIndex
        /// and IdentifyFileSys.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ArrayList GetVMExtents()
        {
            return m_arrExtents;
        }
       
        /// <summary>
        /// Returns the disk's first 512 bytes. IdentifyFileSys runs first because for sparse disks
        /// it fills m_FirstGrainEntry, whose sector is where the first grain, and thus sector 0 of
        /// the disk, lies; flat disks are read at position 0. Any other disk type gives false.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool GetMBR(out byte[] p_btBuffer)
        {
            p_btBuffer = null;
            FileSys filesystem = FileSys.NONE;
            IdentifyFileSys(out filesystem);
            switch (m_VMDiskType)
            {
                case VMDKType.twoGbMaxExtentFlat:
                case VMDKType.monolithicFlat:
                    return getBuffer(0, 512, out p_btBuffer);
                case VMDKType.monoithicSparse:
                case VMDKType.twoGbMaxExtentSparse:
                    return getBuffer(m_FirstGrainEntry.valueAtEntry.SectToBytes, 512, out p_btBuffer);
            }
            return false;
        }
    

        #endregion ExternalMethods

        /// <summary>
        /// Binds only the types a saved scan holds (what Serialize writes), so a replaced or
        /// altered scan file cannot bring any other type in.
        /// </summary>
        private sealed class SavedScanBinder : SerializationBinder
        {
            /// <summary>
            /// Generic types appear here as open definitions and are checked with their arguments
            /// by isScanType; the default int comparer's definition is listed because a Dictionary
            /// keyed by int is serialized with its comparer.
            /// </summary>
            private static readonly Type[] s_arrScanTypes = { typeof(string), typeof(object), typeof(Guid), typeof(DateTime),
                typeof(ArrayList), typeof(Dictionary<,>), typeof(Dictionary<,>.Enumerator), typeof(KeyValuePair<,>),
                EqualityComparer<int>.Default.GetType().GetGenericTypeDefinition(),
                typeof(LeafNodeDictionary<,>), typeof(PrinoVexDictEnum<,>), typeof(VMDrive), typeof(VMFile), typeof(SectorType),
                typeof(GrainTableEntry), typeof(VMExtent), typeof(Access), typeof(ExtentType),
                typeof(DriveID), typeof(SysFileID), typeof(DiskItemType), typeof(PartType) };

            /// <summary>
            /// Resolves the name without throwing and refuses anything unresolved or outside the
            /// saved-scan set; the SerializationException thrown then ends DeSerialize, which logs
            /// it and returns false.
            /// </summary>
            public override Type BindToType(string assemblyName, string typeName)
            {
                Type objType = Type.GetType(typeName + ", " + assemblyName, false);
                if (null == objType || !isScanType(objType))
                {
                    throw new SerializationException("Type not held by a saved scan: " + typeName);
                }
                return objType;
            }

            /// <summary>
            /// Accepts an array when its element type is accepted, a generic type when every
            /// argument and its definition are accepted, and otherwise primitives and the listed
            /// types. Example: Dictionary&lt;int, ArrayList&gt; passes (int primitive, ArrayList
            /// listed, Dictionary&lt;,&gt; listed), while List&lt;int&gt; fails because
            /// List&lt;&gt; is not listed.
            /// </summary>
            private static bool isScanType(Type p_objType)
            {
                if (p_objType.IsArray)
                {
                    return isScanType(p_objType.GetElementType());
                }
                if (p_objType.IsGenericType)
                {
                    foreach (Type objArgType in p_objType.GetGenericArguments())
                    {
                        if (!isScanType(objArgType))
                        {
                            return false;
                        }
                    }
                    p_objType = p_objType.GetGenericTypeDefinition();
                }
                return p_objType.IsPrimitive || Array.IndexOf(s_arrScanTypes, p_objType) >= 0;
            }
        }
    }
}
