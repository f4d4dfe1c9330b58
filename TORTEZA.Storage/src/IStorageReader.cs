using System.Collections.Generic;
using TORTEZA.FileSystemItems;
using TORTEZA.FileSystemReader;

namespace TORTEZA.Storage
{
    /// <summary>
    /// A reader of a disk image: its partitions, and the folders and files their file system
    /// readers find, reported through the events.
    /// </summary>
    public interface IStorageReader
    {
        event FileFound eFileFound;
        event FolderFound eFolderFound;
        /// <summary>
        /// Named eUpdatePercent, yet its type is UpdateProgress, not
        /// FileSystemReader.UpdatePercent.
        /// </summary>
        event UpdateProgress eUpdatePercent;

        string ReaderID { get; set; }
        string FilePath { get; set; }
        SysFile FileToPreview { get; set; }

        void StopScan();
        SysFile[] GetFiles(FileID[] p_objFileIDs);
        /// <summary>
        /// Files come through eFileFound rather than a return value; GetSubFolders instead returns
        /// its list.
        /// </summary>
        bool GetFolderFiles(FolderID p_objFolderID);
        PartitionInfo[] GetPartitions();
        bool Serialize(string p_filePath);
        bool DeSerialize(string p_filePath);
        void GetRootDirectoryFiles();
        List<SysFolder> GetSubFolders(FolderID p_objFolderID);
        bool Scan(FSReaderScanParams p_objScanParams);
        void GetAllFiles();
        void Search(SearchReaderParams p_objSearchParams);
    }
}
