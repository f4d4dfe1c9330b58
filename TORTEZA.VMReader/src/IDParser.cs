/*
 * Parses a comma-separated id: the first field is the parent id, the second the inode number.
 */
using System;
using TORTEZA.SysDiskItems;

namespace TORTEZA.VMReader
{
    class IDParser
    {
        internal int m_iInodeNo;
        internal int m_iParentId;

        /// <summary>
        /// With fewer than two fields both stay zero and extra fields are ignored; a non-numeric
        /// field makes int.Parse throw out of the constructor.
        /// </summary>
        internal IDParser(string p_FullId)
        {

            string[] arrSId = p_FullId.Split(",".ToCharArray());
            if (arrSId != null && arrSId.Length >= 2)
            {
                m_iParentId = int.Parse(arrSId[0]);
                m_iInodeNo = int.Parse(arrSId[1]);
            }
        }


    }
}
