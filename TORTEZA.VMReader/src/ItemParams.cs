/*
 * Carries the arguments for handling one disk item: item count, parent folder id, drive, inode and
 * whether to raise file and folder events. m_objGenericItem always starts null and is assigned
 * later. SearchItemParams adds the search settings to the same set.
 */
using System;

using TORTEZA.SysDiskItems;
using TORTEZA.VMwareCommon;

namespace TORTEZA.VMReader
{
    internal class ItemParams
    {
        internal uint m_uiItemCnt;
        internal int m_ParentFolderId;
        internal VMDrive m_vmDrive;
        internal int m_Inode;
        internal bool m_bRaiseFileEvent;
        internal bool m_bRaiseFolderEvent;
        internal GenericDiskItem m_objGenericItem;


        internal ItemParams(uint p_uiItemCnt, int p_ParentFolderId, VMDrive p_vmDrive, int p_Inode, bool p_bRaiseFileEvent, bool p_bRaiseFolderEvent)
        {

            m_uiItemCnt = p_uiItemCnt;
            m_ParentFolderId = p_ParentFolderId;
            m_vmDrive = p_vmDrive;
            m_Inode = p_Inode;
            m_bRaiseFileEvent = p_bRaiseFileEvent;
            m_bRaiseFolderEvent = p_bRaiseFolderEvent;
            m_objGenericItem = null;
        }
    }

    [Serializable]
    class SearchItemParams : ItemParams
    {
        internal SearchParams m_objSearchParams;
        internal SearchItemParams(uint p_uiItemcount, int p_ParentFolderId, VMDrive p_vmDrive, int p_Inode, bool p_bRaiseFileEvent, bool p_bRaiseFolderEvent, SearchParams p_objSearchParams)
            : base(p_uiItemcount, p_ParentFolderId, p_vmDrive, p_Inode, p_bRaiseFileEvent, p_bRaiseFolderEvent)
        {
            this.m_objSearchParams = p_objSearchParams;

        }
    }
}
