using System;
using System.Collections.Generic;
using System.Linq;

namespace TORTEZA.SysReader2Helper
{
    /// <summary>
    /// This structure is created to overcome the size limit of a single DotNet Dictionary.
    /// The structure contains an array of dictionaries, each holding at most MAX_LIMIT items.
    /// Assumption that keys are unique in this strcture
    /// using enumarator so that we need not care about the indexers
    /// </summary>
    /// <typeparam name="TKey">Key</typeparam>
    /// <typeparam name="TValue">Value</typeparam>
    
    [Serializable]
    public class LeafNodeDictionary<TKey, TValue>
    {
        /// <summary>
        /// This guards the array in TryGetValue, Add, Clear and Remove. Walking through the
        /// enumerator takes no lock.
        /// </summary>
        private object lockObject;
        internal Dictionary<TKey, TValue>[] m_DictArrList;
        internal Int32    m_iTotalCount ;                         // Total count of dictionary's Objects
        /// <summary>
        /// This is the length of m_DictArrList. Only the constructors set it.
        /// </summary>
        internal int m_iNoOfDicts = 5;                        // Number of dictionaries in the structure
        /// <summary>
        /// One enumerator serves the instance's whole lifetime, so every GetEnumerator call returns
        /// the same object with a shared position.
        /// </summary>
        PrinoVexDictEnum<TKey, TValue> m_SysIEnum = null;   // Inumerator for user
        /// <summary>
        /// Total capacity is MAX_LIMIT times m_iNoOfDicts, e.g. 5 dictionaries give 100,000,000
        /// items.
        /// </summary>
        static private int MAX_LIMIT = 20000000;                // Maximum number of items any dictionary holds
        
        /// <summary>
        /// Number of items in the dictionary
        /// </summary>
        public Int32 Count
        {
            get { return m_iTotalCount; }
        }

        /// <summary>
        /// Return the value of specified key
        /// </summary>
        public TValue this[TKey key]
        {
            get
            {
                // A missing key gives default(TValue) instead of an exception, so a stored default
                // and a missing key look alike.
                TValue val = default(TValue);

                TryGetValue(key, out val);

                return val;
            }
        }

        public static Logger.ExceptionLogger m_objLogFile = new Logger.ExceptionLogger("TORTEZA.OLMReader");
        public string CLASS_NAME;
        public string METHOD_NAME;
        /// <summary>
        /// Initializes the internal dictionary structure
        /// </summary>
        public LeafNodeDictionary()
        {
            CLASS_NAME = "LeafNodeDictionary";
            METHOD_NAME = "LeafNodeDictionary";
            m_iTotalCount = 0;
            m_iNoOfDicts = 5;

            m_DictArrList = new Dictionary<TKey, TValue>[m_iNoOfDicts];
            for (int i = 0; i < m_iNoOfDicts; ++i)
            {
                m_DictArrList[i] = new Dictionary<TKey, TValue>();
            }

            m_SysIEnum = new PrinoVexDictEnum<TKey, TValue>(m_DictArrList);

            lockObject = new object();
            
        }

        /// <summary>
        /// Initializes the internal dictionary structure
        /// </summary>
        public LeafNodeDictionary(int p_iDictArraySize)
        {
            CLASS_NAME = "LeafNodeDictionary";
            METHOD_NAME = "LeafNodeDictionary";
            m_iTotalCount = 0;
            // A size of zero or less falls back to 5 dictionaries.
            if (p_iDictArraySize > 0)
            {
                m_iNoOfDicts = p_iDictArraySize;
            }
            else
            {
                m_iNoOfDicts = 5;
            }

            m_DictArrList = new Dictionary<TKey, TValue>[m_iNoOfDicts];
            for (int i = 0; i < m_iNoOfDicts; ++i)
            {
                m_DictArrList[i] = new Dictionary<TKey, TValue>();
            }

            m_SysIEnum = new PrinoVexDictEnum<TKey, TValue>(m_DictArrList);

            lockObject = new object();

        }

        /// <summary>
        /// Tries to return the value of specified key
        /// </summary>
        /// <param name="key">Key </param>
        /// <param name="value">Value</param>
        /// <returns>true/false</returns>
        public bool TryGetValue(TKey key, out TValue value)
        {
            METHOD_NAME = "TryGetValue";
            bool bFound = false;
            value = default(TValue);

            try
            {
                lock (this.lockObject)
                {
                    // Search all dicts to get the key
                    for (int ix = 0; ix < m_iNoOfDicts; ++ix)
                    {
                        // Empty dictionaries are skipped and the first one holding the key wins.
                        // The result is exact only because keys are assumed unique across the
                        // array.
                        if (m_DictArrList[ix].Count > 0)
                        {
                            bFound = m_DictArrList[ix].TryGetValue(key, out value);
                            if (bFound)
                            {
                                break;
                            }
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                m_objLogFile.LogError(CLASS_NAME, METHOD_NAME, ex.Message);
                m_objLogFile.LogError(CLASS_NAME, METHOD_NAME, ex.StackTrace);
                // A failure is logged and reported as not found.
                return false;
            }

            return bFound;

        }

        /// <summary>
        /// Checks if the dictionary has specific key
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public bool ContainsKey(TKey key)
        {
            METHOD_NAME = "ContainsKey";
            TValue value = default(TValue);
            bool bFound = false;

            try
            {
                bFound = TryGetValue(key, out value);
            }
            catch (Exception ex)
            {
                m_objLogFile.LogError(CLASS_NAME, METHOD_NAME, ex.Message);
                m_objLogFile.LogError(CLASS_NAME, METHOD_NAME, ex.StackTrace);
                return false;
            }
                        
            return bFound;

        }


        /// <summary>
        /// Adds the values and key in one of the internal dictionaries
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public void Add(TKey key, TValue value)
        {
            try
            {
                METHOD_NAME = "Add";

                lock (this.lockObject)
                {
                    // Add in the first dictionary that has not reached the limit
                    for (int ix = 0; ix < m_iNoOfDicts; ++ix)
                    {
                        if (m_DictArrList[ix].Count < MAX_LIMIT)
                        {
                            try
                            {
                                // Dictionary.Add throws ArgumentException for a key already in
                                // this dictionary; the outer catch logs it and the count stays as
                                // it was. A key held in another dictionary is not checked for.
                                m_DictArrList[ix].Add(key, value);
                            }
                            catch (OutOfMemoryException)
                            {
                                // After an out-of-memory failure and a collection, the item goes
                                // to the next dictionary whatever that one's count.
                                System.GC.Collect();
                                if ((m_iNoOfDicts - ix) > 1)
                                {
                                    ix++;
                                    m_DictArrList[ix].Add(key, value);
                                }
                                else
                                {
                                    m_objLogFile.LogDebug("Fatal:last dictionary reached");                                    
                                }
                            }

                            m_iTotalCount++;
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                m_objLogFile.LogError(CLASS_NAME, METHOD_NAME, ex.Message);
                m_objLogFile.LogError(CLASS_NAME, METHOD_NAME, ex.StackTrace);
            }
        }

        /// <summary>
        /// Returns the enumerator over all internal dictionaries
        /// </summary>
        /// <returns></returns>
        public PrinoVexDictEnum<TKey, TValue> GetEnumerator() 
        {
            // This is the shared enumerator, so call Reset before walking again.
            return m_SysIEnum;
        }

        /// <summary>
        /// Clears the entire dictionary structure i.e. all dictionaries
        /// </summary>
        public void Clear()
        {
            METHOD_NAME = "Clear";
            try
            {
                lock (this.lockObject)
                {
                    // The enumerator holds the same array, so this empties the dictionaries of
                    // m_DictArrList. The enumerator position is not reset.
                    m_SysIEnum.Clear();
                    m_iTotalCount = 0;
                }
            }
            catch (Exception ex)
            {
                m_objLogFile.LogError(CLASS_NAME, METHOD_NAME, ex.Message);
                m_objLogFile.LogError(CLASS_NAME, METHOD_NAME, ex.StackTrace);
            }
        }

        /// <summary>
        /// Removes the specified key from one of the internal dictionaries
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public Boolean Remove(TKey key)
        {
            METHOD_NAME = "Remove";
            bool bRet = false;
            try
            {
                lock (this.lockObject)
                {
                    bRet = m_SysIEnum.Remove(key);
                    // The count is never taken below zero.
                    if (bRet && m_iTotalCount > 0)
                    {
                        m_iTotalCount--;
                    }
                }
            }
            catch (Exception ex)
            {
                m_objLogFile.LogError(CLASS_NAME, METHOD_NAME, ex.Message);
                m_objLogFile.LogError(CLASS_NAME, METHOD_NAME, ex.StackTrace);
                return false;
            }

            return bRet;
        }
    }
    

    
    /// <summary>
    /// Which item types a scan covers. GetScanObject fills it from a CheckItemType.
    /// </summary>
    [Serializable]
    public class scanObject
    {
        public bool m_bMail;
        public bool m_bCalendar;
        public bool m_bContact;
        public bool m_bTask;
        public bool m_bJournal;
        public bool m_bNote;
        public bool m_bDistList;
    }

}
