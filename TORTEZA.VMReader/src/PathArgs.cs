/*
 * Holds the inputs and result of resolving a path for an inode on a drive; m_InodePath starts
 * empty and the constructor leaves m_lMFTOffset at zero.
 */
namespace TORTEZA.VMReader
{
    class PathArgs
    {
        internal int m_InodeNo;
        internal int m_ParentInodeNo;
        internal long m_lMFTOffset;
        internal VMDrive m_VmDrive;
        internal string m_Path;
        internal string m_InodePath;
        internal bool m_bReadInodePath;

         
        internal PathArgs(int InodeNo, int ParentInodeNo,VMDrive p_VmDrive,
            string p_Path,bool p_bReadInodePath)
        {
            m_InodeNo = InodeNo;    
            m_ParentInodeNo = ParentInodeNo;
            m_VmDrive = p_VmDrive;
            m_Path = p_Path;
            m_bReadInodePath = p_bReadInodePath;
            m_InodePath = string.Empty;
             
        }
    }
}
