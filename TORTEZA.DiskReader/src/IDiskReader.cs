/*
 * Declares the contract for a disk reader: operations to scan a disk, serialize or deserialize its
 * state, search, and enumerate drives, folders and files. It also declares events that a caller
 * subscribes to for found drives, folders, files, completion and progress. Which calls raise which
 * events is left to each implementation.
 */
using System;

using TORTEZA.VMwareCommon;
using TORTEZA.SysDiskItems;
using System.Runtime.CompilerServices;

namespace TORTEZA.DiskReader
{
    public delegate void DriveCompletion(DriveCompletionInfo p_objDriveCompletion);
    public delegate void DriveFound(Drive p_objDrive);
    public delegate void FileFound(SysFile p_objFile);
    public delegate void FolderFound(Folder p_objFolder);
    /// <summary>
    /// Progress is passed as a short, so a caller receives whole percentage values only.
    /// </summary>
    public delegate void UpdatePercentage(short p_iPercentatge);

    public interface IDiskReader
    {
        event DriveCompletion eDriveCompletion;
        event DriveFound eDriveFound;
        event FileFound eFileFound;
        event FolderFound eFolderFound;
        event UpdatePercentage eGetPercentage;
        bool DeSerialize(DeserializeParams p_objDeserializeParams);
        uint GetAllDrives();
        uint GetAllFolders(DriveID p_objDriveID);
        SysFile GetFile(SysFileID p_objFileID);
        Folder GetFolder(FolderID p_objFolderId);
        uint GetFolderItems(FolderID p_objFolderItemsID);
        /// <summary>
        /// This overload adds a GetParams argument to the plain FolderID overload above.
        /// </summary>
        uint GetFolderItems(FolderID p_objFolderItemsID, GetParams p_objGetParams);
        Guid GetReaderGuid();
        void Reset();
        bool ScanDisk(ScanParams p_objscanParams);
        uint SearchItems(SearchParams p_objSearchParams);
        bool Serialize(string p_strSerialiseFilePath);
        bool StopProcess();
    }
}
