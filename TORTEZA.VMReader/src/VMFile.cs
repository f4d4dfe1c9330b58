/*
 * File entry for a file on a virtual disk, holding its location data: a resident flag with the
 * resident data offset, or lists of start offsets and allocated clusters. Read packs these into
 * ReadParams, trims the request to the file size and passes it to the owning VMReaderManager,
 * which performs the disk access. The reader reference is not serialized, so a deserialized or
 * parameterless-built VMFile has no reader, and Read inside the file logs the exception and
 * returns null.
 */
using System;
using System.Security.Cryptography;
using TORTEZA.SysDiskItems;
using Logger;

namespace TORTEZA.VMReader
{
    [Serializable]
    class VMFile : SysFile
    {
        internal static ExceptionLogger m_objLogFile = new ExceptionLogger("");

        internal bool IsResident;
        internal System.Collections.ArrayList m_arrStartOffsets;
        internal System.Collections.ArrayList m_arrAllocClusters;
        internal System.Collections.ArrayList m_arrAncestors;
        internal int m_iResDtOffset;
        internal uint m_dwMftParentDir;
        internal DriveID m_objDriveID;
        [NonSerialized]
        internal VMReaderManager m_VMReader;

         internal VMFile()
        {

            m_arrStartOffsets = new System.Collections.ArrayList();
            m_arrAllocClusters = new System.Collections.ArrayList();
            m_objFileID = new SysFileID();
        }

         internal VMFile(VMReaderManager p_VMreader)
         {
             m_arrStartOffsets = new System.Collections.ArrayList();
             m_arrAllocClusters = new System.Collections.ArrayList();
             m_VMReader = p_VMreader;
             m_objFileID = new SysFileID();
             
         }
        /// <summary>
        /// Copies metadata and location from p_objToCopy; the two run lists are shared with the
        /// source rather than copied, the file ID is new, and m_arrAncestors is not taken over.
        /// </summary>
        internal VMFile(VMReaderManager  p_VMreader,VMFile p_objToCopy)
         {
             m_arrStartOffsets = new System.Collections.ArrayList();
             m_arrAllocClusters = new System.Collections.ArrayList();
             m_VMReader = p_VMreader;
             m_objFileID = new SysFileID();
             
             this.m_Extension = p_objToCopy.Extension;
             this.m_bIsFolder = p_objToCopy.m_bIsFolder;
             this.Created = p_objToCopy.Created;
             this.Modified = p_objToCopy.Modified;
             this.LastAccess = p_objToCopy.LastAccess;
             this.m_dwAttributes = p_objToCopy.m_dwAttributes;
             this.m_dwMftParentDir = p_objToCopy.m_dwMftParentDir;
             this.FileNameLong = p_objToCopy.FileNameLong;
             this.FileName = p_objToCopy.FileName;
             this.Size = p_objToCopy.Size;
             this.SizeOnDisk = p_objToCopy.SizeOnDisk;
             this.m_arrStartOffsets = p_objToCopy.m_arrStartOffsets;
             this.m_arrAllocClusters = p_objToCopy.m_arrAllocClusters;
             this.m_objDriveID = p_objToCopy.m_objDriveID;
             this.IsResident = p_objToCopy.IsResident;
             this.m_iResDtOffset = p_objToCopy.m_iResDtOffset;
   
         }

         /// <summary>
         ///         Method to read data of the passed file        
         /// </summary>
         /// <param name="Offset">Offset from which the data needs to be read</param>
         /// <param name="p_Size">Size of the data to be read</param>
         /// <returns>Returns file data</returns>
         public override byte[] Read(long Offset, int p_Size)
         {
             ReadParams objReadParams = null;
             byte[] bytBuffer = null;
             try
             {
                 objReadParams = new ReadParams(this.IsResident, Offset, p_Size, m_iResDtOffset,
                     m_arrStartOffsets, m_arrAllocClusters, m_objFileID);
                 // Offsets at or past the end return null. With Size 1000, Offset 900 and p_Size
                 // 500, the request is trimmed to 100 bytes.
                 if (Offset < base.Size)
                 {
                     if (Offset + p_Size > base.Size)
                     {
                         p_Size = (int)(base.Size - Offset);
                         objReadParams.Size = p_Size;
                     }
                     bytBuffer = m_VMReader.Read(objReadParams);
                 }

             }
             catch (Exception e)
             {
                 m_objLogFile.LogError("VMFile", "Read", e);                
             }
             return bytBuffer;
         }
         
        
    }
}
