using System;
using System.Collections.Generic;
using System.Collections;

using TORTEZA.SysDiskItems;
using TORTEZA.VMwareCommon;
using log4net;


namespace TORTEZA.VMReader
{
    /// <summary>
    /// Enumerator For Dictionaries
    /// </summary>
    /// <typeparam name="TKey"></typeparam>
    /// <typeparam name="TValue"></typeparam>
    [Serializable]
    class PrinoVexDictEnum<TKey, TValue> : IEnumerator
    {
        /// <summary>
        /// Presents an array of dictionaries as one sequence. A null slot in the array ends the
        /// sequence.
        /// </summary>
        private static ILog m_objLogFile = LogManager.GetLogger("PrinoVexDictEnum");
        /// <summary>
        /// Current Position of KeyValuePair Enumerator
        /// </summary>
        internal KeyValuePair<TKey, TValue> m_CurrentElement;

        /// <summary>
        /// Enumerator over the dictionary at m_iCurrentdict. It is null until the first MoveNext.
        /// </summary>
        internal IEnumerator<KeyValuePair<TKey, TValue>> m_IEnum;
        /// <summary>
        /// Array of Dictionary
        /// </summary>
        internal Dictionary<TKey, TValue>[] m_DictArrList;
        /// <summary>
        /// Index of the dictionary being enumerated. MoveNext only moves it forward, and Reset sets
        /// it back to 0.
        /// </summary>
        internal int m_iCurrentdict;
        
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="p_dictArray">Dictionary array</param>
        public PrinoVexDictEnum(Dictionary<TKey, TValue>[] p_dictArray)
        {

            // The array is kept by reference, so the caller's later changes to it or to its
            // dictionaries are seen here.
            this.m_DictArrList = p_dictArray;
            m_iCurrentdict = 0;

        }


        /// <summary>
        /// Clears the dictionaries
        /// </summary>
        public void Clear()
        {
            try
            {
                // Stops at the first null slot, so dictionaries after it are left untouched.
                for (int iDictArr = 0; iDictArr < m_DictArrList.Length; iDictArr++)
                {
                    if (m_DictArrList[iDictArr] == null)
                    {
                        break;
                    }
                    m_DictArrList[iDictArr].Clear();
                }
            }
            catch (Exception e)
            {
                // Failures are only written to the debug log, and the remaining dictionaries are
                // not cleared.
                m_objLogFile.Debug(e.Message);
                m_objLogFile.Debug(e.StackTrace); 
            }
        }
        /// <summary>
        /// Move to Next element
        /// </summary>
        /// <returns>Returns False if it reaches the end of dictionary</returns>
        public bool MoveNext()
        {

            bool retVal = false;
            try
            {
                // The enumerator is created lazily, starting at the dictionary at m_iCurrentdict.
                if (m_IEnum == null && m_DictArrList.Length > 0)
                {
                    // With an empty array no enumerator is made. The call on the next line then
                    // throws, which is caught, so false is returned.
                    m_IEnum = m_DictArrList[m_iCurrentdict].GetEnumerator();
                }

                // A dictionary changed after its enumerator was created makes this throw. That is
                // caught, and MoveNext returns false.
                retVal = m_IEnum.MoveNext();

                // When the current dictionary is exhausted, moves on to the next non-null one,
                // past any that are empty.
                while (!retVal && ((m_DictArrList.Length - m_iCurrentdict) > 1)
                    && (m_DictArrList[(m_iCurrentdict + 1)] != null))
                {
                    // The slot index is advanced before its enumerator is taken. A null slot ends
                    // the loop, so later dictionaries are never reached.
                    m_IEnum = (m_DictArrList[m_iCurrentdict=m_iCurrentdict + 1]).GetEnumerator();
                    retVal = m_IEnum.MoveNext();
                }

                // Current only changes on success, so after the end it still holds the last
                // element.
                if (retVal)
                {
                    m_CurrentElement = m_IEnum.Current;
                }


            }
            catch (Exception e)
            {
                // Exceptions are only logged, and the call then returns false.
                m_objLogFile.Debug(e.Message);
                m_objLogFile.Debug(e.StackTrace); 
            }
            return (retVal);

        }
        /// <summary>
        /// Remove based on Key
        /// </summary>
        /// <param name="key">key to search</param>
        /// <returns>Returns True if it finds key else False</returns>
        public bool Remove(TKey key)
        {
            bool bRetVal = false;
            try
            {
                for (int iDictArr = 0; iDictArr < m_DictArrList.Length; iDictArr++)
                {
                    if (m_DictArrList[iDictArr] == null)
                    {
                        break;
                    }
                    // Removes only the first match, searching the dictionaries in array order.
                    bRetVal = m_DictArrList[iDictArr].Remove(key);
                    // If the key is in more than one dictionary, the copies in later dictionaries
                    // stay.
                    if (bRetVal)
                    {
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                m_objLogFile.Debug(e.Message);
                m_objLogFile.Debug(e.StackTrace); 
                // Any exception gives false, even if a dictionary had already removed the key.
                return false;
            }
            return bRetVal;
        }
        /// <summary>
        /// Resets the Object to first element
        /// </summary>
        public void Reset()
        {
            try
            {
                for (int iCnt = 0; iCnt < m_DictArrList.Length; iCnt++)
                {
                    if (m_DictArrList[iCnt] == null)
                    {
                        break;
                    }

                    if (m_DictArrList[iCnt].Count > 0)
                    {
                        m_IEnum = m_DictArrList[iCnt].GetEnumerator();
                        m_IEnum.Reset();
                    }
                }

                // Goes back to the first dictionary so that the next MoveNext starts from the
                // beginning.
                if (m_DictArrList.Length > 0)
                {
                    // m_CurrentElement is not cleared, so Current keeps the last element until the
                    // next successful MoveNext.
                    m_IEnum = m_DictArrList[0].GetEnumerator();
                    m_iCurrentdict = 0;
                }

            }
            catch (Exception e)
            {

                m_objLogFile.Debug(e.Message);
                m_objLogFile.Debug(e.StackTrace); 
            }
        }

        /// <summary>
        /// Current element in dictionary
        /// </summary>
        public object Current
        {
            // The pair is boxed. Before the first successful MoveNext this is the default pair.
            get
            {
                return m_CurrentElement;
            }
        }



    }

}
