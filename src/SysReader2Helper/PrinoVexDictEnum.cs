/*
 * Walks an array of dictionaries as one non-generic sequence of key/value pairs, moving to the
 * next dictionary when the current one is exhausted. MoveNext and Reset share the
 * current-dictionary index and the live enumerator, and Clear and Remove act directly on the same
 * dictionaries. Every public method catches its exceptions, logs them under the class and method
 * names, and returns a neutral result instead of throwing.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace TORTEZA.SysReader2Helper
{
    [Serializable]
    public class PrinoVexDictEnum<TKey, TValue> : IEnumerator
    {

        /// <summary>
        /// A null enumerator means walking has not started, so MoveNext creates one from the first
        /// dictionary.
        /// </summary>
        internal IEnumerator<KeyValuePair<TKey, TValue>> m_IEnum;
        internal Dictionary<TKey, TValue>[] m_DictArrList;
        /// <summary>
        /// Index of the dictionary whose enumerator is held in m_IEnum.
        /// </summary>
        internal int m_iCurrentdict;

        //Program Specific Exception Handling
        public static Logger.ExceptionLogger m_objLogFile = new Logger.ExceptionLogger("TORTEZA.OLMReader");
        public string CLASS_NAME = "PrinoVexDictEnum";
        /// <summary>
        /// Each method sets this shared field first so that log entries name the method that
        /// failed.
        /// </summary>
        public string METHOD_NAME = string.Empty;

        public PrinoVexDictEnum(Dictionary<TKey, TValue>[] p_dictArray)
        {
            // Keeps the caller's array reference, so Clear and Remove change the caller's
            // dictionaries.
            m_DictArrList = p_dictArray;
            m_iCurrentdict = 0;
        }
        public object Current
        {
            get
            {
                // Returns the pair saved by the last successful MoveNext, boxed as object; a
                // failed MoveNext leaves the previous pair in place.
                return m_CurrentElement;
            }
        }
        private KeyValuePair<TKey, TValue> m_CurrentElement;
        public bool MoveNext()
        {
            METHOD_NAME = "MoveNext";
            bool bReturn = false;
            try
            {
                if (m_IEnum == null && m_DictArrList.Length > 0)
                {
                    m_IEnum = m_DictArrList[m_iCurrentdict].GetEnumerator();
                }
                bReturn = m_IEnum.MoveNext();
                if (!bReturn)
                {
                    // Skips empty dictionaries. For example, with an empty first dictionary and a
                    // second holding one pair, 2 - 0 > 1 moves to index 1 and finds the pair. On
                    // the next call 2 - 1 is not > 1, so it returns false.
                    while (!bReturn && m_DictArrList.Length - m_iCurrentdict > 1)
                    {
                        m_iCurrentdict = m_iCurrentdict + 1;
                        m_IEnum = m_DictArrList[m_iCurrentdict].GetEnumerator();
                        bReturn = m_IEnum.MoveNext();
                    }
                }

                if (bReturn)
                {
                    m_CurrentElement = m_IEnum.Current;
                }
            }
            catch (Exception excep)
            {
                m_objLogFile.LogError(CLASS_NAME, METHOD_NAME, excep.Message);
                m_objLogFile.LogError(CLASS_NAME, METHOD_NAME, excep.StackTrace);
            }
            return bReturn;
        }
        public void Reset()
        {
            METHOD_NAME = "Reset";
            try
            {
                m_iCurrentdict = 0;
                m_IEnum = null;   // MoveNext takes the first dictionary's enumerator, so adds after Reset are walked
            }
            catch (Exception excep)
            {
                m_objLogFile.LogError(CLASS_NAME, METHOD_NAME, excep.Message);
                m_objLogFile.LogError(CLASS_NAME, METHOD_NAME, excep.StackTrace);
            }

        }
        public void Clear()
        {
            METHOD_NAME = "Clear";
            try
            {
                // Empties every dictionary in the array rather than a copy.
                for (int i = 0; i < m_DictArrList.Length; i++)
                {
                    m_DictArrList[i].Clear();
                }
            }
            catch (Exception excep)
            {
                m_objLogFile.LogError(CLASS_NAME, METHOD_NAME, excep.Message);
                m_objLogFile.LogError(CLASS_NAME, METHOD_NAME, excep.StackTrace);
            }
        }
        public bool Remove(TKey key)
        {
            METHOD_NAME = "Remove";
            bool bSuccess = false;
            try
            {
                // Stops at the first dictionary that removes the key, so the same key in a later
                // dictionary is kept.
                for (int i = 0; i < m_DictArrList.Length; i++)
                {
                    bSuccess = m_DictArrList[i].Remove(key);
                    if (bSuccess)
                    {
                        break;
                    }
                }
            }
            catch (Exception excep)
            {
                m_objLogFile.LogError(CLASS_NAME, METHOD_NAME, excep.Message);
                m_objLogFile.LogError(CLASS_NAME, METHOD_NAME, excep.StackTrace);
                bSuccess = false;
            }
            return bSuccess;
        }
    }
}
