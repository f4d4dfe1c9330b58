/*
 * Groups the buffer, item list, drive id, path flag and reader id passed along when an entry is
 * processed. The constructor leaves m_bReadAncestors false and m_objVMFile null until something
 * assigns them.
 */
using TORTEZA.SysDiskItems;
using TORTEZA.VMwareCommon;
using System.Collections;

namespace TORTEZA.VMReader

{
    class File0EntryParams
    {
        internal byte[] m_buffer;
        internal ArrayList m_arrGenericItems;
        internal DriveID m_objDriveId;
        internal bool m_bReadPath;
        internal string m_readerID;
        internal bool m_bReadAncestors;
        internal VMFile m_objVMFile;

        internal File0EntryParams(byte[] p_buffer, ArrayList p_arrGenericItems, DriveID p_objDriveId, bool p_bReadPath, string p_readerID)
        {
            m_buffer = p_buffer;
            m_arrGenericItems = p_arrGenericItems;
            m_objDriveId = p_objDriveId;
            m_bReadPath = p_bReadPath;
            this.m_readerID = p_readerID;
        }
    }



}
