/*
 * Keeps one shared, process-wide set of readers for an opened disk image file: a file stream with
 * a binary reader on it, a VMDK stream reader built from the file's folder, and a file system
 * reader that is set later. CreateInstance must run before any static accessor, because each
 * accessor dereferences the shared instance and throws NullReferenceException while it is null.
 * Boot sectors are read through the VMDK stream reader, not through the raw file stream.
 */
using System;
using System.IO;
using VMDKStreamReader;
using TORTEZA.FileSystemReader;
using TORTEZA.VMwareCommonStructures;

namespace TORTEZA.VMwareCommonStructures
{
    [Serializable]
    class StreamObjects
    {
        BinaryReader m_objReader = null;
        IFileSystemReader m_objFileSystemReader = null;
        FileStream m_objFileStream = null;
        VMDKStreamReader.VMDKStreamReader m_objVMStreamReader = null;
        static StreamObjects m_objStreamObj = null;

        #region Constructor
        private StreamObjects() { }
        private StreamObjects(string p_strFilePath)
        {
            // Throws if the path has no directory separator, since the index would be negative;
            // made first, so that no image stream is left open when it throws.
            m_objVMStreamReader = new VMDKStreamReader.VMDKStreamReader(p_strFilePath.Substring(0, p_strFilePath.LastIndexOf(Path.DirectorySeparatorChar)));
            m_objFileStream = new FileStream(p_strFilePath, FileMode.Open, FileAccess.Read, FileShare.Read);
            // Closing this reader later also closes the file stream it wraps.
            m_objReader = new BinaryReader(m_objFileStream);
        }
        #endregion
        #region Create Instance
        /// <summary>
        /// Always replaces the shared instance, and closes the image stream of the one it replaces.
        /// </summary>
        internal static StreamObjects CreateInstance(string p_strFilePath)
        {
            StreamObjects l_objOld = m_objStreamObj;
            // The new instance is built before the old one is touched, so a constructor exception
            // leaves the previous instance in place and still open.
            m_objStreamObj = new StreamObjects(p_strFilePath);
            if (l_objOld != null)
                l_objOld.m_objReader.Close();
            return m_objStreamObj;
        }
        #endregion
        internal static FileStream GetFileStm()
        {
            return m_objStreamObj.m_objFileStream;
        }
        internal static BinaryReader GetBinReader()
        {
            return m_objStreamObj.m_objReader;
        }
        internal static void SetFileSysReader(IFileSystemReader p_objFileSysReader)
        {
            m_objStreamObj.m_objFileSystemReader = p_objFileSysReader;
        }
        internal static IFileSystemReader GetFileSysReader()
        {
            return m_objStreamObj.m_objFileSystemReader;
        }
        internal static void SetVMStmReader(VMDKStreamReader.VMDKStreamReader p_objVMStmReader)
        {
            // Replaces the VMDK reader that the constructor made, without closing it.
            m_objStreamObj.m_objVMStreamReader = p_objVMStmReader;
        }
        internal static VMDKStreamReader.VMDKStreamReader GetVMStmReader()
        {
            return m_objStreamObj.m_objVMStreamReader;
        }
        internal static byte[] GetBootSector(long p_lngOffset)
        {
            byte[] bBuff;
            // Requests 512 bytes at the given offset from the VMDK reader, which fills the buffer
            // through the out parameter.
            m_objStreamObj.m_objVMStreamReader.Read(out bBuff, p_lngOffset, 512);

            return bBuff;
        }
    }
}
