/*
 * Reads a VHD disk image, fixed or dynamic, and exposes its MBR partitions through per-partition
 * file system readers. The parameterized constructor gets the disk type from the footer, parses
 * the MBR (found through the block allocation table for dynamic images) and creates one reader per
 * partition, subscribing to its events. Those readers call back through the buffer event to fetch
 * bytes by virtual disk offset, which this class maps to physical file offsets; found files are
 * rewritten the same way before being forwarded. Shared state lives in one VHDAppVariables
 * instance, including the partitions and the partition being scanned, and stream access goes
 * through StreamObjects.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using TORTEZA;
using TORTEZA.FileSystemItems;
using TORTEZA.FileSystemReader;
using TORTEZA.FileSystemReaderManager;
using TORTEZA.Storage;

namespace Reader_VHD
{
  #region VHDREADER
  /// <summary>
  /// Implements IStorageReader by delegating to the per-partition readers registered in
  /// StreamObjects, whose index is expected to match the position in m_Partitions.
  /// </summary>
  [Serializable]
  public class VHDReader : IStorageReader
  {
    #region GLOBALS

    /// <summary>
    /// Holds the state the methods share: disk type, dynamic header values, the partition array,
    /// the current partition and the scan flags.
    /// </summary>
    private VHDAppVariables m_objAppVar;

    /// <summary>
    /// Shared helper obtained from VHDHelper.GetInstance, used here only for logging.
    /// </summary>
    private VHDHelper m_objHelper;

    /// <summary>
    /// Stored by Scan from the scan parameters.
    /// </summary>
    private SCAN_FILTER m_objScanFilter;

    /// <summary>
    /// The parameters the constructor was given; the same object is also changed per partition
    /// before each reader is created.
    /// </summary>
    private FileSystemReaderParams m_objFSReaderParams;

    #endregion

    #region EVENTS

    /// <summary>
    /// Raised for files forwarded from partition readers, from GetFolderFiles and from Search.
    /// </summary>
    public event FileFound eFileFound;

    public event FolderFound eFolderFound;

    public event UpdateProgress eUpdatePercent;

    #endregion

    #region PROPERTIES

    /// <summary>
    /// File used by the Read overload that takes no FileID.
    /// </summary>
    public SysFile FileToPreview
    {
      get { return m_objAppVar.m_objFileToPreview; }
      set { m_objAppVar.m_objFileToPreview = value; }
    }

    public string FilePath
    {
      get { return m_objAppVar.m_strFilePath; }
      set { m_objAppVar.m_strFilePath = value; }
    }

    #endregion


    #region CONSTRUCTOR

    /// <summary>
    /// Creates a reader with no stream and no partitions; m_Partitions stays unset, so methods that
    /// loop over partitions need the other constructor.
    /// </summary>
    public VHDReader()
    {
      m_objHelper = VHDHelper.GetInstance();
      m_objAppVar = new VHDAppVariables();
      m_objAppVar.m_blStopScan = false;
      ReaderID = null;
    }

    /// <summary>
    /// Sets the stop flag, which Scan checks before each partition, then asks each partition reader
    /// to stop; an exception, such as from an unset partition array, is logged instead of thrown.
    /// </summary>
    public void StopScan()
    {
      if (m_objAppVar != null)
      {
        m_objAppVar.m_blStopScan = true;

        try
        {
          for (var i = 0; i < m_objAppVar.m_Partitions.Length; i++)
            StreamObjects.GetFileSysReader(i).StopScan();
        }
        catch (Exception ex)
        {
          m_objHelper.LogError(ex);
        }
      }
    }

    /// <summary>
    /// Opens the image and builds the readers in a required order: GetFileType must run before
    /// GetPartitions because GetMBR branches on the disk type, and GetPartitions must run before
    /// GetBootSectorBlock because GetMBR fills in the dynamic BAT location and block size.
    /// </summary>
    public VHDReader(FileSystemReaderParams p_objFSReaderParams)
    {
      m_objHelper = VHDHelper.GetInstance();
      m_objAppVar = new VHDAppVariables();
      m_objAppVar.m_blStopScan = false;
      FilePath = p_objFSReaderParams.DriveFilePath;
      m_objFSReaderParams = p_objFSReaderParams;
      StreamObjects.CreateInstance(FilePath);

      var objFSreaderMan = new FileSystemReaderManager();
      m_objAppVar.m_strFilePath = p_objFSReaderParams.DriveFilePath;
      // A fresh GUID identifies this reader and is copied into the parameters handed to each file
      // system reader.
      ReaderID = Guid.NewGuid().ToString();
      p_objFSReaderParams.ReaderID = ReaderID;

      GetFileType();
      m_objHelper.LogDebug(m_objAppVar.m_fileType.ToString());

      m_objAppVar.m_Partitions = GetPartitions();

      // For each partition the shared parameter object gets that partition's byte offset, name and
      // boot sector, then a reader is created from it and added; GetFileSysReader(i) is expected
      // to return the reader added in iteration i. After the loop m_objPartition refers to the
      // last partition until Scan changes it.
      for (var i = 0; i < m_objAppVar.m_Partitions.Length; i++)
      {
        // Offset is a sector number from the MBR, so a start sector of 2048 becomes byte offset
        // 1,048,576.
        p_objFSReaderParams.PartitionStartOffset = m_objAppVar.m_Partitions[i].Offset*512;
        p_objFSReaderParams.PartitionName = "Partition" + i;
        p_objFSReaderParams.BootSectorBlock = GetBootSectorBlock(m_objAppVar.m_Partitions[i].Offset);
        StreamObjects.AddFileSysReader(objFSreaderMan.GetFileSystemReader(p_objFSReaderParams));
        StreamObjects.GetFileSysReader(i).eFileFoundEvent += m_objFileSystemReader_eFileFoundEvent;
        StreamObjects.GetFileSysReader(i).eFolderFoundEvent += m_objFileSystemReader_eFolderFoundEvent;
        StreamObjects.GetFileSysReader(i).eGetBufferEvent += m_objFileSystemReader_eGetBufferEvent;
        StreamObjects.GetFileSysReader(i).eUpdatePercent += m_objFileSystemReader_eUpdatePercent;
        m_objAppVar.m_objPartition = m_objAppVar.m_Partitions[i];
      }
    }

    /// <summary>
    /// Returns a partition's first sector given its starting sector. Fixed images read it at
    /// offset*512; dynamic images split the sector into block and sector-in-block and map it
    /// through the BAT. Errors are logged and a zero-filled 512-byte buffer is returned, as it also
    /// is for any other disk type.
    /// </summary>
    private byte[] GetBootSectorBlock(long p_lngPartitionOffset)
    {
      var btPartitionBootBlock = new byte[512];

      try
      {
        if (m_objAppVar.m_fileType == VHDAppVariables.VHDtype.Fixed)
        {
          StreamObjects.GetFileStm().Position = p_lngPartitionOffset*512;
          StreamObjects.GetFileStm().Read(btPartitionBootBlock, 0, 512);
        }

        if (m_objAppVar.m_fileType == VHDAppVariables.VHDtype.Dynamic)
        {
          StreamObjects.GetFileStm().Position =
            ReadOffsetFromBlockAllocationTable(getDataOffset((uint) p_lngPartitionOffset, m_objAppVar.m_BlockSizeInSectors));
          StreamObjects.GetFileStm().Read(btPartitionBootBlock, 0, 512);
        }
      }
      catch (Exception ex)
      {
        m_objHelper.LogError(ex);
      }

      return btPartitionBootBlock;
    }

    #endregion

    #region PUBLIC FUNCTIONS

    /// <summary>
    /// Asks each partition in turn and returns the first non-null result, or null when none
    /// answers.
    /// </summary>
    public SysFile[] GetFiles(FileID[] p_objFileIDs)
    {
      SysFile[] objFiles = null;
      for (var i = 0; i < m_objAppVar.m_Partitions.Length && objFiles == null; i++)
        objFiles = StreamObjects.GetFileSysReader(i).ReadFileNodes(p_objFileIDs);
      return objFiles;
    }

    /// <summary>
    /// Raises eFileFound for every SysFile among the folder's objects in every partition, ignoring
    /// other objects. Returns true once at least one partition was processed; a null array from a
    /// partition throws in the foreach, which is logged and ends the loop.
    /// </summary>
    public bool GetFolderFiles(FolderID p_objFolderID)
    {
      object[] arrObjects = null;
      var blStatus = false;
      SysFile objFileToAdd = null;

      try
      {
        for (var i = 0; i < m_objAppVar.m_Partitions.Length; i++)
        {
          arrObjects = StreamObjects.GetFileSysReader(i).GetFolderObjects(p_objFolderID);
          foreach (var objFileObj in arrObjects)
          {
            objFileToAdd = objFileObj as SysFile;
            if (eFileFound != null && objFileToAdd != null)
              eFileFound(objFileToAdd);
          }

          blStatus = true;
        }
      }
      catch (Exception ex)
      {
        m_objHelper.LogError(ex);
      }

      return blStatus;
    }

    /// <summary>
    /// Parses the four primary entries of the MBR partition table. GetMBR leaves the stream just
    /// past the 512-byte MBR, so seeking back 66 bytes lands on byte 446, where the 64-byte table
    /// and its 2-byte signature start. Each 16-byte entry is read as 4 skipped bytes, a type byte,
    /// 3 skipped bytes, a 32-bit start sector and a 32-bit sector count. Only entries with a start
    /// sector above zero are kept; an exception yields an empty array.
    /// </summary>
    public PartitionInfo[] GetPartitions()
    {
      var listPartitions = new List<PartitionInfo>();
      var arrPartitions = new PartitionInfo[0];
      PartitionInfo partitionInfo = null;
      var partitionIndex = 1;
      try
      {
        listPartitions = new List<PartitionInfo>();
        StreamObjects.GetFileStm().Seek(0, SeekOrigin.Begin);
        GetMBR();
        StreamObjects.GetBinReader().BaseStream.Seek(-66, SeekOrigin.Current);

        for (var i = 0; i < 4; i++)
        {
          partitionInfo = new PartitionInfo();
          StreamObjects.GetBinReader().BaseStream.Seek(4, SeekOrigin.Current);
          // Type 7 maps to NTFS and 11 to FAT32; any other value leaves FileSystemType at its
          // default.
          var ftype = StreamObjects.GetBinReader().ReadByte();
          if (ftype == 7)
            partitionInfo.FileSystemType = FileSystemType.NTFS;
          if (ftype == 11)
            partitionInfo.FileSystemType = FileSystemType.FAT32;

          // partitionIndex counts every entry, including skipped empty ones, so labels can have
          // gaps.
          partitionInfo.PartitionLabel = "Parttion" + partitionIndex++;
          StreamObjects.GetBinReader().BaseStream.Seek(3, SeekOrigin.Current);
          partitionInfo.Offset = StreamObjects.GetBinReader().ReadInt32();
          partitionInfo.TotalSpace = StreamObjects.GetBinReader().ReadInt32();
          if (partitionInfo.Offset > 0)
            listPartitions.Add(partitionInfo);
        }

        arrPartitions = new PartitionInfo[listPartitions.Count];
        for (var i = 0; i < listPartitions.Count; i++)
          arrPartitions[i] = listPartitions[i];
      }
      catch (Exception ex)
      {
        m_objHelper.LogError(ex);
      }

      return arrPartitions;
    }

    /// <summary>
    /// Has each partition reader serialize to the same path and returns false at the first failure,
    /// on an empty path or on an exception.
    /// </summary>
    public bool Serialize(string p_filePath)
    {
      Stream objWriterStream = null;
      var blResult = false;

      try
      {
        if (string.IsNullOrEmpty(p_filePath))
          return false;

        for (var i = 0; i < m_objAppVar.m_Partitions.Length; i++)
          if (!StreamObjects.GetFileSysReader(i).Serialize(p_filePath))
            return blResult;

        blResult = true;
      }
      catch (Exception ex)
      {
        m_objHelper.LogError(ex);
        return false;
      }
      finally
      {
        if (objWriterStream != null)
          objWriterStream.Close();
      }

      return blResult;
    }

    /// <summary>
    /// Requires an existing file and has each partition reader deserialize from it in order; the
    /// first failure returns false.
    /// </summary>
    public bool DeSerialize(string p_filePath)
    {
      try
      {
        if (string.IsNullOrEmpty(p_filePath))
          return false;

        if (!File.Exists(p_filePath))
          return false;

        for (var i = 0; i < m_objAppVar.m_Partitions.Length; i++)
          if (!StreamObjects.GetFileSysReader(i).DeSerialize(p_filePath))
            return false;
      }
      catch (Exception ex)
      {
        m_objHelper.LogError(ex);
        return false;
      }

      return true;
    }

    public void GetRootDirectoryFiles()
    {
    }

    /// <summary>
    /// Uses the first partition that returns a non-null array, even an empty one, and keeps only
    /// its SysFolder objects; if none answers the list is empty rather than null.
    /// </summary>
    public List<SysFolder> GetSubFolders(FolderID p_objFolderID)
    {
      SysFolder[] arrDirInfos = null;
      object[] arrObjects = null;
      for (var i = 0; i < m_objAppVar.m_Partitions.Length && arrObjects == null; i++)
        arrObjects = StreamObjects.GetFileSysReader(i).GetFolderObjects(p_objFolderID);
      if (arrObjects != null)
        arrDirInfos = arrObjects.OfType<SysFolder>().ToArray();
      var objSubFolders = new List<SysFolder>(arrDirInfos ?? new SysFolder[0]);
      return objSubFolders;
    }

    /// <summary>
    /// Needs FileToPreview set; a null FileToPreview throws here.
    /// </summary>
    public int Read(out byte[] p_btBuffer, long p_lngOffset, int p_intSize)
    {
      return Read(FileToPreview.FileID, out p_btBuffer, p_lngOffset, p_intSize);
    }

    /// <summary>
    /// Tries partitions in order and stops at the first that reads more than zero bytes; otherwise
    /// returns 0 with the buffer from the last reader, or null when there are no partitions.
    /// </summary>
    public int Read(FileID p_objFileID, out byte[] p_btBuffer, long p_lngOffset, int p_intSize)
    {
      var intBytesRead = 0;
      p_btBuffer = null;
      for (var i = 0; i < m_objAppVar.m_Partitions.Length && intBytesRead == 0; i++)
        intBytesRead = StreamObjects.GetFileSysReader(i).Read(p_objFileID, out p_btBuffer, p_lngOffset, p_intSize);
      return intBytesRead;
    }

    public string ReaderID
    {
      get { return m_objAppVar.m_strReaderID; }
      set { m_objAppVar.m_strReaderID = value; }
    }

    #endregion

    #region SCAN FILE SYSTEM

    /// <summary>
    /// Scans partitions in order, setting m_objPartition first so the buffer and file-found
    /// callbacks raised during NormalScan use that partition's file system type. The stop flag is
    /// only checked between partitions. Returns true if any partition reported a match;
    /// m_blScanning is cleared even after a logged exception.
    /// </summary>
    public bool Scan(FSReaderScanParams p_objScanParams)
    {
      var blMatch = false;

      try
      {
        m_objScanFilter = p_objScanParams.ScanFilter;
        m_objAppVar.m_blScanning = true;

        for (var i = 0; i < m_objAppVar.m_Partitions.Length; i++)
        {
          if (m_objAppVar.m_blStopScan)
            break;
          m_objAppVar.m_objPartition = m_objAppVar.m_Partitions[i];

          if (StreamObjects.GetFileSysReader(i).NormalScan(p_objScanParams))
            blMatch = true;
        }
      }
      catch (Exception ex)
      {
        m_objHelper.LogError(ex);
      }

      m_objAppVar.m_blScanning = false;
      return blMatch;
    }

    /// <summary>
    /// Serves byte requests from partition readers, where lngOffset is a byte offset on the virtual
    /// disk. Fixed images read directly at that offset. Dynamic images map the offset through the
    /// BAT and read at most to the end of the current block; when that full piece is still shorter
    /// than requested, the method calls itself for the rest from the next block's first virtual
    /// byte and appends the result. Returns the byte count; an exception is logged and returns the
    /// count reached so far.
    /// </summary>
    internal int m_objFileSystemReader_eGetBufferEvent(out byte[] btBuffer, long lngOffset, long lngSize)
    {
      var iSize = 0;
      var uiSector = 0U;
      var objdataOffset = new DATAOFFSET();
      var iNoOfBytes = 0;
      btBuffer = null;
      try
      {
        btBuffer = new byte[lngSize];
        // Offsets past the end of the image are skipped, leaving a zero-filled buffer and a count
        // of 0.
        if ((lngOffset < StreamObjects.GetFileStm().Length) && (m_objAppVar.m_fileType == VHDAppVariables.VHDtype.Fixed))
        {
          StreamObjects.GetFileStm().Seek(lngOffset, SeekOrigin.Begin);
          iSize = StreamObjects.GetBinReader().Read(btBuffer, 0, (int) lngSize);
        }

        // Only offsets inside the virtual size covered by the BAT, maximum entries times block
        // size in bytes, are mapped.
        if ((lngOffset < BitConverter.ToUInt32(m_objAppVar.m_MaxTableEntries, 0)*(long) m_objAppVar.m_BlockSizeInSectors*512) &&
            (m_objAppVar.m_fileType == VHDAppVariables.VHDtype.Dynamic) &&
            (m_objAppVar.m_objPartition.FileSystemType == FileSystemType.NTFS))
        {
          // With 4096-sector blocks this equals lngOffset/512 rounded down: offset 1,049,600 gives
          // 256*8 + 1024/512 = 2050. The byte position inside that sector is not carried into the
          // physical offset.
          uiSector = (uint) (lngOffset/m_objAppVar.m_BlockSizeInSectors*8);
          uiSector += (uint) (lngOffset%m_objAppVar.m_BlockSizeInSectors)/512;

          objdataOffset = getDataOffset(uiSector, m_objAppVar.m_BlockSizeInSectors);
          lngOffset = ReadOffsetFromBlockAllocationTable(objdataOffset);
          // Clamps the read to the rest of the block: starting at sector-in-block 4094 of a
          // 4096-sector block leaves 2*512 = 1024 bytes.
          iNoOfBytes = (int) Math.Min(lngSize, (m_objAppVar.m_BlockSizeInSectors - objdataOffset.m_uiSectorInBlock)*512L);
          iSize = ReadData(out btBuffer, ref lngOffset, ref iNoOfBytes);
        }

        if ((lngOffset < BitConverter.ToUInt32(m_objAppVar.m_MaxTableEntries, 0)*(long) m_objAppVar.m_BlockSizeInSectors*512) &&
            (m_objAppVar.m_fileType == VHDAppVariables.VHDtype.Dynamic) &&
            (m_objAppVar.m_objPartition.FileSystemType == FileSystemType.FAT32))
        {
          // This branch keeps the byte position inside the sector: offset 1000 is sector 1 plus
          // 488 bytes, added to the physical offset and subtracted from the bytes left in the
          // block.
          uiSector = (uint) (lngOffset/512);

          objdataOffset = getDataOffset(uiSector, m_objAppVar.m_BlockSizeInSectors);
          lngOffset = ReadOffsetFromBlockAllocationTable(objdataOffset) + lngOffset%512;
          iNoOfBytes = (int) Math.Min(lngSize, (m_objAppVar.m_BlockSizeInSectors - objdataOffset.m_uiSectorInBlock)*512L - lngOffset%512);
          iSize = ReadData(out btBuffer, ref lngOffset, ref iNoOfBytes);
        }

        // iNoOfBytes stays 0 for fixed images, so only a dynamic read that filled its whole
        // block-clamped piece continues into the next block.
        if ((iSize > 0) && (iSize == iNoOfBytes) && (iSize < lngSize))
        {
          byte[] btRest;
          // Recursing with the next block's virtual offset, not a physical one, makes that block
          // go through its own BAT entry, since each block is mapped separately.
          iSize += m_objFileSystemReader_eGetBufferEvent(out btRest,
                                                         (objdataOffset.m_uiBlockNumber + 1L)*m_objAppVar.m_BlockSizeInSectors*512, lngSize - iSize);
          btBuffer = btBuffer.Concat(btRest).ToArray();
        }
      }
      catch (Exception ex)
      {
        m_objHelper.LogError(ex);
      }

      return iSize;
    }

    private void m_objFileSystemReader_eFolderFoundEvent(SysFolder objFolder)
    {
      if (eFolderFound != null)
        eFolderFound(objFolder);
    }

    /// <summary>
    /// Forwards found files; during a scan of a dynamic image it first splits each run of virtual
    /// disk bytes at block boundaries and maps each piece to a physical offset. Example with
    /// 4096-sector blocks: a 3072-byte run at offset 2,096,128 starts at sector 4094 of block 0, so
    /// it becomes 1024 bytes at block 0's mapped position and 2048 bytes at block 1 sector 0.
    /// Outside a scan, or for fixed images, the file passes unchanged; an exception before
    /// forwarding is logged and the file is dropped.
    /// </summary>
    private void m_objFileSystemReader_eFileFoundEvent(SysFile objFile)
    {
      DATAOFFSET objdataOffset;
      uint uiSector;
      var lstFileOffsets_Upd = new List<long>();
      var lstFileSizes = new List<long>();

      try
      {
        if (eFileFound != null)
        {
          if (m_objAppVar.m_blScanning && (m_objAppVar.m_fileType == VHDAppVariables.VHDtype.Dynamic) &&
              (m_objAppVar.m_objPartition.FileSystemType == FileSystemType.NTFS))
          {
            var j = 0;
            for (var i = 0; i < objFile.Offsets.Count; i++)
            {
              var lngFileSize = objFile.Sizes[i];
              var lngFileRawOffset = objFile.Offsets[i];

              while (lngFileSize > 0)
              {
                // Same sector arithmetic as the NTFS branch of the buffer callback, so both map
                // offsets identically.
                uiSector = (uint) (lngFileRawOffset/m_objAppVar.m_BlockSizeInSectors*8);
                uiSector += (uint) (lngFileRawOffset%m_objAppVar.m_BlockSizeInSectors)/512;

                objdataOffset = getDataOffset(uiSector, m_objAppVar.m_BlockSizeInSectors);

                if (lngFileSize > ((m_objAppVar.m_BlockSizeInSectors - objdataOffset.m_uiSectorInBlock)*512))
                  lstFileSizes.Add((m_objAppVar.m_BlockSizeInSectors - objdataOffset.m_uiSectorInBlock)*512);
                else
                  lstFileSizes.Add(lngFileSize);

                lstFileOffsets_Upd.Add(ReadOffsetFromBlockAllocationTable(objdataOffset));
                lngFileRawOffset = lngFileRawOffset + lstFileSizes[j];
                lngFileSize = lngFileSize - lstFileSizes[j];
                // j counts pieces across all runs, so it always indexes the piece just added to
                // lstFileSizes.
                j++;
              }
            }

            // The replaced lists hold physical offsets, so consumers can read the pieces straight
            // from the image file.
            objFile.Offsets = lstFileOffsets_Upd;
            objFile.Sizes = lstFileSizes;
            eFileFound(objFile);
          }
          else if (m_objAppVar.m_blScanning && (m_objAppVar.m_fileType == VHDAppVariables.VHDtype.Dynamic) &&
                   (m_objAppVar.m_objPartition.FileSystemType == FileSystemType.FAT32))
          {
            var j = 0;
            for (var i = 0; i < objFile.Offsets.Count; i++)
            {
              var lngFileSize = objFile.Sizes[i];
              var lngFileRawOffset = objFile.Offsets[i];

              while (lngFileSize > 0)
              {
                // FAT32 runs take their sector directly as the byte offset divided by 512.
                uiSector = (uint) (lngFileRawOffset/512);

                objdataOffset = getDataOffset(uiSector, m_objAppVar.m_BlockSizeInSectors);

                if (lngFileSize > ((m_objAppVar.m_BlockSizeInSectors - objdataOffset.m_uiSectorInBlock)*512))
                  lstFileSizes.Add((m_objAppVar.m_BlockSizeInSectors - objdataOffset.m_uiSectorInBlock)*512);
                else
                  lstFileSizes.Add(lngFileSize);

                lstFileOffsets_Upd.Add(ReadOffsetFromBlockAllocationTable(objdataOffset));
                lngFileRawOffset = lngFileRawOffset + lstFileSizes[j];
                lngFileSize = lngFileSize - lstFileSizes[j];
                j++;
              }
            }

            objFile.Offsets = lstFileOffsets_Upd;
            objFile.Sizes = lstFileSizes;
            eFileFound(objFile);
          }
          else
            eFileFound(objFile);
        }
      }
      catch (Exception ex)
      {
        m_objHelper.LogError(ex);
      }
    }

    /// <summary>
    /// Asks every partition reader, in order, to enumerate its files; results arrive through the
    /// forwarded events.
    /// </summary>
    public void GetAllFiles()
    {
      for (var iCount = 0; iCount < m_objAppVar.m_Partitions.Length; iCount++)
        StreamObjects.GetFileSysReader(iCount).GetAllFiles();
    }

    private void m_objFileSystemReader_eUpdatePercent(int Percent)
    {
      if (eUpdatePercent != null)
        eUpdatePercent(Percent);
    }

    /// <summary>
    /// Raises eFileFound for files in the given folders, across all partitions, that pass the
    /// filter. FilterType is compared by its string form, case-insensitively: "none" skips the date
    /// check, while "created", "modified" and "lastaccess" pick the date that must fall within From
    /// and To inclusive. The name test is a case-insensitive substring match, and an empty search
    /// text accepts every file. Objects whose runtime type is not exactly SysFile are skipped; a
    /// FoldersToSearch entry that is not a SysFolder throws and ends the search through the logged
    /// exception.
    /// </summary>
    public void Search(SearchReaderParams p_objSearchParams)
    {
      List<object> objFoldersToSearch = null;
      object[] arrObjects = null;
      var dtFile = DateTime.MinValue;
      SysFile objFileToAdd = null;
      try
      {
        objFoldersToSearch = p_objSearchParams.FoldersToSearch;

        foreach (SysFolder objFolder in objFoldersToSearch)
        {
          for (var i = 0; i < m_objAppVar.m_Partitions.Length; i++)
          {
            arrObjects = StreamObjects.GetFileSysReader(i).GetFolderObjects(objFolder.FolderID);

            if ((arrObjects != null) && (arrObjects.Length > 0))
            {
              foreach (var objFileObj in arrObjects)
              {
                if ((objFileObj == null) || (objFileObj.GetType() != typeof (SysFile)))
                  continue;

                objFileToAdd = (SysFile) objFileObj;

                if (p_objSearchParams.FilterType.ToString().Equals("none", StringComparison.OrdinalIgnoreCase))
                {
                  if (!string.IsNullOrEmpty(objFileToAdd.Name) && !string.IsNullOrEmpty(p_objSearchParams.TextToSearch) &&
                      objFileToAdd.Name.ToLower().Contains(p_objSearchParams.TextToSearch.ToLower()) && eFileFound != null)
                    eFileFound(objFileToAdd);
                  else if (string.IsNullOrEmpty(p_objSearchParams.TextToSearch) && eFileFound != null)
                    eFileFound(objFileToAdd);
                  continue;
                }

                // An unrecognised filter type reuses the last date picked, or DateTime.MinValue
                // for the first file.
                if (p_objSearchParams.FilterType.ToString().Equals("created", StringComparison.OrdinalIgnoreCase))
                  dtFile = objFileToAdd.Created;
                else if (p_objSearchParams.FilterType.ToString().Equals("modified", StringComparison.OrdinalIgnoreCase))
                  dtFile = objFileToAdd.Modified;
                else if (p_objSearchParams.FilterType.ToString().Equals("lastaccess",
                                                                        StringComparison.OrdinalIgnoreCase))
                  dtFile = objFileToAdd.LastAccess;

                if ((dtFile >= p_objSearchParams.From) && (dtFile <= p_objSearchParams.To))
                {
                  if (!string.IsNullOrEmpty(objFileToAdd.Name) &&
                      !string.IsNullOrEmpty(p_objSearchParams.TextToSearch) &&
                      objFileToAdd.Name.ToLower().Contains(p_objSearchParams.TextToSearch.ToLower()))
                  {
                    if (eFileFound != null)
                      eFileFound(objFileToAdd);
                  }
                  else if (string.IsNullOrEmpty(p_objSearchParams.TextToSearch))
                  {
                    if (eFileFound != null)
                      eFileFound(objFileToAdd);
                  }
                }
              }
            }
          }
        }
      }
      catch (Exception ex)
      {
        m_objHelper.LogError(ex);
      }
    }

    #endregion

    #region WORKING CODE

    /// <summary>
    /// Same calculation GetMBR stores in m_BlockSizeInSectors; m_BlockSize must already be in
    /// little-endian order.
    /// </summary>
    private int GetBlockSizeInSectors()
    {
      return BitConverter.ToInt32(m_objAppVar.m_BlockSize, 0)/512;
    }

    /// <summary>
    /// Maps a block and sector-in-block to a file offset: reads the block's big-endian 32-bit BAT
    /// entry, the sector where the block starts, multiplies by 512, skips the one sector in front
    /// of the block's data and adds the sector-in-block. Example: entry 3 with sector-in-block 2048
    /// gives 1536 + 512 + 1,048,576 = 1,050,624. Needs GetMBR to have set m_BATStartOffset.
    /// </summary>
    private long ReadOffsetFromBlockAllocationTable(DATAOFFSET p_dataOffset)
    {
      long lngOffset = 0;
      var btLittleEndian = new byte[4];

      StreamObjects.GetBinReader().BaseStream.Seek(m_objAppVar.m_BATStartOffset, SeekOrigin.Begin);
      StreamObjects.GetBinReader().BaseStream.Seek(p_dataOffset.m_uiBlockNumber*4, SeekOrigin.Current);

      btLittleEndian = BigEndToLittleEnd(StreamObjects.GetBinReader().ReadBytes(4));
      lngOffset = BitConverter.ToInt32(btLittleEndian, 0)*512L + 512;

      lngOffset += p_dataOffset.m_uiSectorInBlock*512;
      return lngOffset;
    }

    /// <summary>
    /// Reverses the array in place and returns the same instance, so the input array is changed
    /// too.
    /// </summary>
    private byte[] BigEndToLittleEnd(byte[] p_bytArr)
    {
      Array.Reverse(p_bytArr);
      return p_bytArr;
    }

    /// <summary>
    /// Reads the disk type field, 452 bytes before the end of the file inside the 512-byte footer,
    /// as a big-endian 32-bit value. It is matched against the numeric values of the Fixed and
    /// Dynamic enum members; any other value leaves m_fileType unchanged.
    /// </summary>
    private void GetFileType()
    {
      var type = new byte[4];

      try
      {
        StreamObjects.GetBinReader().BaseStream.Seek(-452, SeekOrigin.End);
        type = StreamObjects.GetBinReader().ReadBytes(4);
        Array.Reverse(type);
        if (BitConverter.ToInt32(type, 0) == (int) VHDAppVariables.VHDtype.Fixed)
          m_objAppVar.m_fileType = VHDAppVariables.VHDtype.Fixed;
        if (BitConverter.ToInt32(type, 0) == (int) VHDAppVariables.VHDtype.Dynamic)
          m_objAppVar.m_fileType = VHDAppVariables.VHDtype.Dynamic;
      }
      catch (Exception ex)
      {
        m_objHelper.LogError(ex);
      }
    }

    /// <summary>
    /// Splits a disk sector into block number and sector within that block: sector 5000 with
    /// 4096-sector blocks gives block 1, sector 904. The division is already integral, so
    /// Math.Floor changes nothing. A block size of 0 throws, which is logged and leaves both fields
    /// 0.
    /// </summary>
    private DATAOFFSET getDataOffset(uint p_uiRawSectorNo, int p_intBlockSizeInSectors)
    {
      DATAOFFSET objdataOffset;
      objdataOffset = new DATAOFFSET();

      try
      {
        objdataOffset.m_uiBlockNumber = (uint) Math.Floor((decimal) (p_uiRawSectorNo/p_intBlockSizeInSectors));
        objdataOffset.m_uiSectorInBlock = p_uiRawSectorNo%(uint) p_intBlockSizeInSectors;
      }
      catch (Exception ex)
      {
        m_objHelper.LogError(ex);
      }

      return objdataOffset;
    }

    /// <summary>
    /// Reads the 512-byte MBR and, for dynamic images, first loads the header fields later mapping
    /// depends on. The dynamic header is read at byte 512: the 8-byte table offset at +16, then
    /// after 4 skipped bytes the maximum table entries at +28 and the block size at +32, each
    /// reversed from big-endian. The MBR is taken as the first sector of block 0's data, found
    /// through the first BAT entry. GetPartitions ignores the returned array and relies on the
    /// stream being left just after the MBR bytes.
    /// </summary>
    private byte[] GetMBR()
    {
      var btMBR = new byte[512];
      int iOffset;
      byte[] btOffset;

      try
      {
        if (m_objAppVar.m_fileType == VHDAppVariables.VHDtype.Fixed)
        {
          btMBR = new byte[512];
          // Reads from the current position, which GetPartitions sets to the start of the file.
          StreamObjects.GetBinReader().Read(btMBR, 0, 512);
        }
        else if (m_objAppVar.m_fileType == VHDAppVariables.VHDtype.Dynamic)
        {
          StreamObjects.GetBinReader().BaseStream.Seek(512, SeekOrigin.Begin);
          StreamObjects.GetBinReader().BaseStream.Seek(16, SeekOrigin.Current);
          m_objAppVar.m_TableOffset = BigEndToLittleEnd(StreamObjects.GetBinReader().ReadBytes(8));
          // Only the low 32 bits of the table offset go into m_BATStartOffset; the full 8 bytes
          // stay in m_TableOffset.
          m_objAppVar.m_BATStartOffset = BitConverter.ToInt32(m_objAppVar.m_TableOffset, 0);

          StreamObjects.GetBinReader().BaseStream.Seek(4, SeekOrigin.Current);
          m_objAppVar.m_MaxTableEntries = BigEndToLittleEnd(StreamObjects.GetBinReader().ReadBytes(4));

          m_objAppVar.m_BlockSize = BigEndToLittleEnd(StreamObjects.GetBinReader().ReadBytes(4));
          m_objAppVar.m_BlockSizeInSectors = BitConverter.ToInt32(m_objAppVar.m_BlockSize, 0)/512;

          StreamObjects.GetBinReader().BaseStream.Position = m_objAppVar.m_BATStartOffset;
          btOffset = BigEndToLittleEnd(StreamObjects.GetBinReader().ReadBytes(4));
          iOffset = BitConverter.ToInt32(btOffset, 0);

          m_objAppVar.m_LBATOffset = iOffset*512L + 512L;
          StreamObjects.GetBinReader().BaseStream.Seek(m_objAppVar.m_LBATOffset, SeekOrigin.Begin);
          StreamObjects.GetBinReader().Read(btMBR, 0, 512);
        }
      }
      catch (Exception ex)
      {
        m_objHelper.LogError(ex);
      }

      return btMBR;
    }

    /// <summary>
    /// Reads the first partition's boot sector through the binary reader; the stream argument is
    /// not used. Requires m_Partitions to hold at least one entry.
    /// </summary>
    private byte[] GetBootSectorBlock(FileStream p_objFileStream)
    {
      var btBootSectorBlock = new byte[512];

      try
      {
        if (m_objAppVar.m_fileType == VHDAppVariables.VHDtype.Fixed)
        {
          StreamObjects.GetBinReader().BaseStream.Position = m_objAppVar.m_Partitions[0].Offset*512;
          StreamObjects.GetBinReader().Read(btBootSectorBlock, 0, 512);
        }

        if (m_objAppVar.m_fileType == VHDAppVariables.VHDtype.Dynamic)
        {
          StreamObjects.GetBinReader().BaseStream.Position =
            ReadOffsetFromBlockAllocationTable(getDataOffset((uint) m_objAppVar.m_Partitions[0].Offset, m_objAppVar.m_BlockSizeInSectors));
          StreamObjects.GetBinReader().Read(btBootSectorBlock, 0, 512);
        }
      }
      catch (Exception ex)
      {
        m_objHelper.LogError(ex);
      }

      return btBootSectorBlock;
    }

    /// <summary>
    /// Reads up to p_iSize bytes at p_lOffset and returns how many were read, fewer near end of
    /// file; the ref arguments are not modified.
    /// </summary>
    public int ReadData(out byte[] p_bytDataBuffer, ref long p_lOffset, ref int p_iSize)
    {
      StreamObjects.GetBinReader().BaseStream.Position = p_lOffset;
      p_bytDataBuffer = StreamObjects.GetBinReader().ReadBytes(p_iSize);

      return p_bytDataBuffer.Length;
    }

    /// <summary>
    /// Looks up a BAT entry by index and returns the start of that block's data as a file offset,
    /// or -1 for an index above the maximum entry count or a conversion or read error. The table
    /// offset and maximum count are copied from m_objAppVar, already little-endian. Unlike the
    /// DATAOFFSET overload it reads the entry as unsigned and adds no sector-in-block; with the
    /// table at 1536, index 2 reads the entry at 1544.
    /// </summary>
    public long ReadOffsetFromBlockAllocationTable(uint p_uiBATIndex)
    {
      var btTargetMemoryAddr = new byte[4];
      byte[] btRetBuffer = null;
      var iSize = 512;
      var iSizeRead = 0;
      var btTableOffset = new byte[8];
      long lngOffset = -1;
      var btMaxTableEntries = new byte[4];
      var uiMaxTableEntries = 0U;

      btTableOffset[0] = m_objAppVar.m_TableOffset[0];
      btTableOffset[1] = m_objAppVar.m_TableOffset[1];
      btTableOffset[2] = m_objAppVar.m_TableOffset[2];
      btTableOffset[3] = m_objAppVar.m_TableOffset[3];
      btTableOffset[4] = m_objAppVar.m_TableOffset[4];
      btTableOffset[5] = m_objAppVar.m_TableOffset[5];
      btTableOffset[6] = m_objAppVar.m_TableOffset[6];
      btTableOffset[7] = m_objAppVar.m_TableOffset[7];

      try
      {
        lngOffset = BitConverter.ToInt64(btTableOffset, 0);
      }
      catch (Exception ex)
      {
        m_objHelper.LogError(ex);
        return -1;
      }

      btMaxTableEntries[0] = m_objAppVar.m_MaxTableEntries[0];
      btMaxTableEntries[1] = m_objAppVar.m_MaxTableEntries[1];
      btMaxTableEntries[2] = m_objAppVar.m_MaxTableEntries[2];
      btMaxTableEntries[3] = m_objAppVar.m_MaxTableEntries[3];

      try
      {
        uiMaxTableEntries = BitConverter.ToUInt32(btMaxTableEntries, 0);
      }
      catch (Exception ex)
      {
        m_objHelper.LogError(ex);
        return -1;
      }

      if (p_uiBATIndex > uiMaxTableEntries)
        return -1;
      // Each BAT entry is 4 bytes wide.
      p_uiBATIndex *= 4;
      lngOffset += p_uiBATIndex;

      try
      {
        // 512 bytes are read but only the first 4, reversed into little-endian order, are used.
        iSizeRead = ReadData(out btRetBuffer, ref lngOffset, ref iSize);
        if (iSizeRead > 0)
        {
          btTargetMemoryAddr[3] = btRetBuffer[0];
          btTargetMemoryAddr[2] = btRetBuffer[1];
          btTargetMemoryAddr[1] = btRetBuffer[2];
          btTargetMemoryAddr[0] = btRetBuffer[3];

          lngOffset = BitConverter.ToUInt32(btTargetMemoryAddr, 0)*512L + 512;
        }
      }
      catch (Exception ex)
      {
        m_objHelper.LogError(ex);
        return -1;
      }

      return lngOffset;
    }

    /// <summary>
    /// Limits which types a formatter using this binder may create while deserializing. BindToType
    /// loads the type by name and assembly, throwing if it cannot be found, and throws
    /// SerializationException for any type IsAllowedType rejects.
    /// </summary>
    private sealed class ReaderTypeBinder : SerializationBinder
    {
      public override Type BindToType(string assemblyName, string typeName)
      {
        var objType = Type.GetType(typeName + ", " + assemblyName, true);
        if (!IsAllowedType(objType))
          throw new SerializationException("Type not allowed: " + typeName);
        return objType;
      }

      /// <summary>
      /// Accepts types whose namespace starts with TORTEZA or Reader_VHD, or is exactly System,
      /// System.Collections or System.Collections.Generic, so string[] passes but types in
      /// System.IO do not. Arrays are judged by element type and generics by every type argument,
      /// so List&lt;Delegate&gt; is rejected. Delegates and System.DelegateSerializationHolder are
      /// refused outright.
      /// </summary>
      private static bool IsAllowedType(Type p_objType)
      {
        if (p_objType == null)
          return false;
        if (p_objType.IsArray)
          return IsAllowedType(p_objType.GetElementType());
        if (typeof (Delegate).IsAssignableFrom(p_objType) ||
            p_objType.FullName == "System.DelegateSerializationHolder")
          return false;
        if (p_objType.IsGenericType)
          foreach (var objArgType in p_objType.GetGenericArguments())
            if (!IsAllowedType(objArgType))
              return false;

        var strNamespace = p_objType.Namespace ?? string.Empty;
        return strNamespace.StartsWith("TORTEZA", StringComparison.Ordinal) ||
               strNamespace.StartsWith("Reader_VHD", StringComparison.Ordinal) ||
               strNamespace == "System" ||
               strNamespace == "System.Collections" ||
               strNamespace == "System.Collections.Generic";
      }
    }

    #endregion
  }

  #endregion
}
