using System;

namespace TORTEZA.VMReader
{
    /// <summary>
    /// Parameters for reading Disk item Asynchronously
    /// </summary>
    [Serializable]
    class ReadDiskItemParams
    {
        /// <summary>
        /// Inode number of the item to read on m_objVMDrive.
        /// </summary>
        internal int m_iInode;
        internal VMDrive m_objVMDrive;

        internal ReadDiskItemParams(int p_iInode, VMDrive p_objVMDrive)
        {
             m_iInode = p_iInode;
             m_objVMDrive = p_objVMDrive;
        }
    }
}
