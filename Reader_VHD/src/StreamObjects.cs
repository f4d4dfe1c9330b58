using TORTEZA.FileSystemReader;
using System;
using System.Collections.Generic;
using System.IO;
namespace Reader_VHD
{
    /// <summary>
    /// Holds all the variables required for streaming binary reader and filestream.
    /// </summary>
    [Serializable]
    internal class StreamObjects
    {
        BinaryReader m_objReader;
        List<IFileSystemReader> m_objFileSystemReaderLst;
        FileStream m_objFileStream;
        /// <summary>
        /// One instance is shared by every reader in the process. Being static, it is not
        /// serialized with the class.
        /// </summary>
        static StreamObjects m_objStreamObj;

        /// <summary>
        /// Initializes a new instance of the <see cref="StreamObjects"/> class.
        /// </summary>
        private StreamObjects()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="StreamObjects"/> class.
        /// </summary>
        /// <param name="p_strFilePath">The p_str file path.</param>
        private StreamObjects(String p_strFilePath)
        {
            // FileShare.Read lets other readers open the image while this stream holds it, but
            // writers are refused.
            m_objFileStream = new FileStream(p_strFilePath, FileMode.Open, FileAccess.Read, FileShare.Read);
            // The reader wraps the same stream, so seeking through either moves both.
            m_objReader = new BinaryReader(m_objFileStream);
            m_objFileSystemReaderLst = new List<IFileSystemReader>();
        }

        /// <summary>
        /// Creates the instance.
        /// </summary>
        /// <param name="p_strFilePath">The p_str file path.</param>
        /// <returns></returns>
        internal static StreamObjects CreateInstance(String p_strFilePath)
        {
            // Each call replaces the shared instance, so the static getters always act on the most
            // recently opened image, and the earlier stream is closed.
            StreamObjects objOld = m_objStreamObj;
            // The new stream opens before the old one closes; if opening throws, the earlier
            // instance stays current and open.
            m_objStreamObj = new StreamObjects(p_strFilePath);
            // Closing the BinaryReader also closes its FileStream, and the file system readers
            // added to the old instance are dropped with it.
            if (objOld != null)
                objOld.m_objReader.Close();
            return m_objStreamObj;
        }

        /// <summary>
        /// Gets the file stm.
        /// </summary>
        /// <returns></returns>
        internal static FileStream GetFileStm()
        {
            // The static getters and AddFileSysReader need CreateInstance to have run first;
            // otherwise they fail with a null reference.
            return m_objStreamObj.m_objFileStream;
        }

        /// <summary>
        /// Gets the bin reader.
        /// </summary>
        /// <returns></returns>
        internal static BinaryReader GetBinReader()
        {
            return m_objStreamObj.m_objReader;
        }

        /// <summary>
        /// Adds the file sys reader.
        /// </summary>
        /// <param name="p_objFileSysReader">The p_obj file sys reader.</param>
        internal static void AddFileSysReader(IFileSystemReader p_objFileSysReader)
        {
            // File system readers are kept in the order they are added, and GetFileSysReader finds
            // them by that position.
            m_objStreamObj.m_objFileSystemReaderLst.Add(p_objFileSysReader);
        }

        /// <summary>
        /// Gets the file sys reader.
        /// </summary>
        /// <param name="p_intIndex">Index of the p_int.</param>
        /// <returns></returns>
        internal static IFileSystemReader GetFileSysReader(int p_intIndex)
        {
            // An index outside the list throws ArgumentOutOfRangeException.
            return m_objStreamObj.m_objFileSystemReaderLst[p_intIndex];
        }
    }
}
