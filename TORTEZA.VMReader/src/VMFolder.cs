/*
 * Folder subtype adding only an MFT parent directory number, zero until assigned.
 */
using TORTEZA.SysDiskItems;
using Logger;

namespace TORTEZA.VMReader
{
    class VMFolder : Folder
    {
        internal uint m_dwMftParentDir;
        public VMFolder()
        {
        }
    }
}
