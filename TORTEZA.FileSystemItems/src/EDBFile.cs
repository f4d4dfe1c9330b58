using System;

namespace TORTEZA.FileSystemItems
{
    /// <summary>
    /// An Exchange database file (.edb): a SysFile built from the file found.
    /// </summary>
    [Serializable]
    public class EDBFile : SysFile
    {
        /// <summary>
        /// Copies each property of the found file. Lists, FileID and the stream are assigned by
        /// reference, so this EDBFile and p_objFile share them, and changing one list changes both.
        /// </summary>
        public EDBFile(SysFile p_objFile)
        {
            Name = p_objFile.Name;
            Created = p_objFile.Created;
            Modified = p_objFile.Modified;
            LastAccess = p_objFile.LastAccess;
            ActualSize = p_objFile.ActualSize;
            SizeOnDisk = p_objFile.SizeOnDisk;
            Offsets = p_objFile.Offsets;
            Sizes = p_objFile.Sizes;
            IsDataResident = p_objFile.IsDataResident;
            Deleted = p_objFile.Deleted;
            ParentFolderIDs = p_objFile.ParentFolderIDs;
            ParentFolderNames = p_objFile.ParentFolderNames;
            FilePath = p_objFile.FilePath;
            FileID = p_objFile.FileID;
            VMReaderStream = p_objFile.VMReaderStream;
        }
    }
}
