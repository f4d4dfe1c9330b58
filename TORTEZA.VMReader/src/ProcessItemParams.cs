/*
 * Bundles the drive, file, MFT offset and a byte buffer for processing one item; the buffer
 * reference is stored, not copied.
 */
using System;

namespace TORTEZA.VMReader
{
    [Serializable]
    class ProcessItemParams
    {

        internal VMDrive m_objVMdrive;
        internal VMFile m_objVMFile;
        internal long m_lMftOffset;
        internal byte[] m_bytArrFile0;
        internal ProcessItemParams(VMDrive p_objVMdrive, VMFile p_objVMFile, long p_lMftOffset, byte[]p_bytArrFile0)
        {
            m_objVMdrive = p_objVMdrive;
            m_objVMFile = p_objVMFile;
            m_lMftOffset = p_lMftOffset;
            m_bytArrFile0=p_bytArrFile0;
        }

    }
}
