using System.Collections.Generic;
using TORTEZA.FileSystemItems;

namespace TORTEZA.FileSystemReader
{
    /// <summary>
    /// A reader of one partition's file system; the image is read through eGetBufferEvent.
    /// </summary>
    public interface IFileSystemReader
    {
        event UpdatePercent eUpdatePercent;
        event DelFileFound eFileFoundEvent;
        event DelFolderFound eFolderFoundEvent;
        /// <summary>
        /// The image is read through this event, so hook it before any scan or read.
        /// </summary>
        event DelGetBuffer eGetBufferEvent;
        event DelGetActualOffset eGetActualOffset;

        long PartitionOffset { get; set; }

        List<SysFile> GetRootDirectoryFiles();
        bool NormalScan(FSReaderScanParams p_objScanParams);
        SysFile[] ReadFileNodes(FileID[] p_objFileIDs);
        void StopScan();
        object[] GetFolderObjects(FolderID p_objFolderID);
        /// <summary>
        /// p_intSize is an int, so one call asks for at most int.MaxValue bytes, though p_lngOffset
        /// is a long.
        /// </summary>
        int Read(FileID p_objFileID, out byte[] p_btBuffer, long p_lngOffset, int p_intSize);
        void GetAllFiles();
        bool Serialize(string p_filePath);
        bool DeSerialize(string p_filePath);
    }
}
