using System;
using System.Collections.Generic;
using System.IO;

namespace VMDKStreamReader
{
    /// <summary>
    /// Reads raw bytes of a VMDK disk's data file(s) in one folder at file offsets that the caller
    /// has already mapped through the grain tables. With more than one .vmdk in the folder the
    /// smallest is the descriptor; the extents follow it in name order, read as one run of bytes.
    /// </summary>
    public class VMDKStreamReader
    {
        #region Members

        private List<string> m_lstExtentPaths;

        #endregion

        #region Constructor

        public VMDKStreamReader(string p_strFolderPath)
        {
            // With a single .vmdk, that file is kept as the data file. With none, the list is
            // empty and Read returns 0.
            List<string> lstFiles = new List<string>(Directory.GetFiles(p_strFolderPath, "*.vmdk"));
            if (lstFiles.Count > 1)
            {
                string strDescriptor = lstFiles[0];
                foreach (string strFile in lstFiles)
                {
                    // Strict less-than keeps the first-listed file when several share the smallest
                    // size.
                    if (new FileInfo(strFile).Length < new FileInfo(strDescriptor).Length)
                    {
                        strDescriptor = strFile;
                    }
                }
                lstFiles.Remove(strDescriptor);
            }
            // Ordinal sorting fixes the extent order whatever the culture or the order GetFiles
            // returns.
            lstFiles.Sort(StringComparer.Ordinal);
            m_lstExtentPaths = lstFiles;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Reads up to p_intSize bytes at p_lngOffset; returns the count read.
        /// </summary>
        public int Read(out byte[] p_btBuffer, long p_lngOffset, int p_intSize)
        {
            p_btBuffer = new byte[p_intSize];
            int intRead = 0;
            foreach (string strPath in m_lstExtentPaths)
            {
                using (FileStream objStream = new FileStream(strPath, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    // An offset at or past this extent's end skips it and becomes relative to the
                    // next extent. For example, offset 1500 with a 1000-byte first extent reads
                    // from 500 in the second.
                    if (p_lngOffset >= objStream.Length)
                    {
                        p_lngOffset -= objStream.Length;
                        continue;
                    }
                    objStream.Position = p_lngOffset;
                    while (intRead < p_intSize)
                    {
                        int intCount = objStream.Read(p_btBuffer, intRead, p_intSize - intRead);
                        if (intCount <= 0)
                        {
                            break;
                        }
                        intRead += intCount;
                    }
                    // A read that runs past this extent's end continues from the start of the next
                    // one.
                    p_lngOffset = 0;
                }
                if (intRead == p_intSize)
                {
                    break;
                }
            }
            // This is less than p_intSize when the range passes the last extent. The buffer is
            // still p_intSize long and zero past the count.
            return intRead;
        }

        #endregion
    }
}
