/*
 * Holds a lazily created shared pair of a disk reader and a VM reader manager, both null until
 * their setters run. CreateInstance must be called before any accessor, because the accessors
 * otherwise dereference a null instance.
 */
using System;
using TORTEZA.DiskReader;
using TORTEZA.VMReader;

namespace TORTEZA.VMwareCommonStructures
{
    [Serializable]
    class VMStreamObjects
    {
        IDiskReader m_objIDiskReader = null;
        VMReaderManager m_objVMReaderMgr = null;
        static VMStreamObjects m_objStreamObj = null;

        #region Constructor
        private VMStreamObjects() { }
        #endregion

        #region Create Instance
        internal static VMStreamObjects CreateInstance()
        {
            // Later calls return the existing instance and keep whatever readers were already
            // stored.
            if (m_objStreamObj == null)
                m_objStreamObj = new VMStreamObjects();

            return m_objStreamObj;
        }
        #endregion

        internal static IDiskReader GetIDiskReader()
        {
            return m_objStreamObj.m_objIDiskReader;
        }
        internal static void SetIDiskReader(IDiskReader p_objIDiskReader)
        {
            m_objStreamObj.m_objIDiskReader = p_objIDiskReader;
        }
        internal static VMReaderManager GetVMReaderMgr()
        {
            return m_objStreamObj.m_objVMReaderMgr;
        }
        /// <summary>
        /// The setters overwrite the previous value without disposing it.
        /// </summary>
        internal static void SetVMReaderMgr(VMReaderManager p_objVMReaderMgr)
        {
            m_objStreamObj.m_objVMReaderMgr = p_objVMReaderMgr;
        }
    }
}
