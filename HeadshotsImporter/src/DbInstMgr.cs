/*
 * Keeps a set of DBSupport connections that callers borrow with GetDbInst and hand back with
 * FreeDbInst. Idle instances sit in m_lstDbs and borrowed ones in m_lstBusyDbs; both lists change
 * only under m_objLock, and an instance is matched between them by its InstNum. When none is idle
 * the pool grows, up to MAX_POOL_SIZE busy instances. A waiting caller polls every 100 ms until an
 * instance frees up or the wait limit passes. A borrowed instance must be returned, as
 * ContestInfo.FillData does, or later callers wait and then get null.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using BLSoft;

namespace HeadshotsImporter
{
    public class DbPoolInst
    {
        /// <summary>
        /// Shared by all pools in the process and raised with Interlocked.Increment. The first
        /// instance gets 1, and every InstNum is distinct even when instances are created on
        /// different threads.
        /// </summary>
        private static int s_nInstNum = 0;

        public DBSupport Db;
        public int InstNum;

        public DbPoolInst(DBSupport objDb)
        {
            Db = objDb;
            InstNum = Interlocked.Increment(ref s_nInstNum);
        }
    }

    public class DbInstMgr
    {
        /// <summary>
        /// Compared against DateTime.Ticks, which count 100 ns units, so 40,000,000 ticks is a 4
        /// second wait limit in GetDbInst.
        /// </summary>
        private const long MAX_WAIT         = 40000000;
        private const int  MAX_POOL_SIZE    = 10;
        private const int  MIN_POOL_SIZE    = 5;

        private bool m_bInited;
        private bool m_bLogVerbose;
        private bool m_bClosing;
        private int  m_nPoolSize = MIN_POOL_SIZE;
        private List<DbPoolInst> m_lstDbs     = new List<DbPoolInst>();
        private List<DbPoolInst> m_lstBusyDbs = new List<DbPoolInst>();

        private object m_objLock = new object();

        public DbInstMgr(int nPoolSize = MIN_POOL_SIZE)
        {
            if (nPoolSize > 0)
            {
                // Clamps the requested size: 0 or less gives MIN_POOL_SIZE (5), 12 gives
                // MAX_POOL_SIZE (10), and 7 stays 7. Instances whose Init fails are logged and
                // skipped, so fewer may start.
                m_nPoolSize = (nPoolSize <= MAX_POOL_SIZE) ? nPoolSize : MAX_POOL_SIZE;
            }
            else
            {
                m_nPoolSize = MIN_POOL_SIZE;
            }

            string strTemp = "";
            for (int n = 0; n < m_nPoolSize; n++)
            {
                DBSupport objTemp = new DBSupport();
                if (objTemp.Init(ref strTemp))
                {
                    DbPoolInst objDbInst = new DbPoolInst(objTemp);
                    m_lstDbs.Add(objDbInst);
                }
                else
                {
                    ErrorLog.LogError("DbInstMgr: Failed to init Db instance #" + (n + 1).ToString() + " - " + strTemp);
                }
            }

            // The pool counts as usable if even one instance initialized; with none, GetDbInst
            // returns null at once.
            m_bInited = (m_lstDbs.Count > 0);

            if (LogVerbose)
            {
                ErrorLog.LogDebug(string.Format("DbInstMgr: Starting with {0} Db instances",m_lstDbs.Count));
            }
        }

        public bool Inited
        {
            get{ return m_bInited; }
        }

        public bool LogVerbose
        {
            get
            {
                return m_bLogVerbose;
            }
            set
            {
                m_bLogVerbose = value;
            }
        }

        public bool Closing
        {
            get
            {
                return m_bClosing;
            }
            set
            {
                m_bClosing = value;
            }
        }

        public DbPoolInst GetDbInst(bool bWait = true, string strCaller = "")
        {
            if (!Inited)
            {
                return null;
            }

            if (LogVerbose && !string.IsNullOrEmpty(strCaller))
            {
                ErrorLog.LogDebug("GetDbInst: Getting Db instance for '" + strCaller + "'.");
            }

            DbPoolInst objDb = null;

            bool bDone = false;
            long nStart = 0;
            string strErrMsg = "";

            bool bNoNewDb = false;
            bool bNewDb = false;
            int  nDbNum = 0;

            do
            {
                lock (m_objLock)
                {
                    // Takes the oldest idle instance first; FreeDbInst appends returned ones at
                    // the end, so reuse is first in, first out.
                    if (m_lstDbs.Count > 0)
                    {
                        objDb = m_lstDbs[0];
                        m_lstDbs.RemoveAt(0);
                        m_lstBusyDbs.Add(objDb);
                    }
                    else if (!bNoNewDb && (m_lstBusyDbs.Count < MAX_POOL_SIZE) && !Closing)
                    {
                        bNewDb = true;
                        nDbNum = m_lstBusyDbs.Count + 1;
                        DBSupport objTempDb = getNewDb(ref strErrMsg);
                        if (objTempDb != null)
                        {
                            objDb = new DbPoolInst(objTempDb);
                            m_lstBusyDbs.Add(objDb);
                        }
                        else
                        {
                            // Set once per call, so a failed creation is not retried in later loop
                            // passes and the caller only waits for a freed instance.
                            bNoNewDb = true;
                        }
                    }
                }

                // Logging happens after leaving the lock; the creation error is logged once, in
                // the pass where it failed.
                if (bNewDb)
                {
                    bNewDb = false;

                    if (bNoNewDb)
                    {
                        ErrorLog.LogError(string.Format("GetDbInst: Failed to create Db instance #{0}. Reason: ", nDbNum) + strErrMsg);
                    }
                    else if (LogVerbose)
                    {
                        ErrorLog.LogDebug(string.Format("GetDbInst: Added new Db Instance #{0}", nDbNum));
                    }
                }

                // With bWait false the call returns after one pass, possibly with null.
                if ((objDb != null) || !bWait)
                {
                    bDone = true;
                }
                else
                {
                    // The first empty pass only records the start time; later passes end the wait
                    // once more than MAX_WAIT ticks have gone by.
                    if (nStart == 0)
                    {
                        nStart = DateTime.Now.Ticks;
                    }
                    else if ((DateTime.Now.Ticks - nStart) > MAX_WAIT)
                    {
                        bDone = true; // we ran out of time
                    }

                    if (!bDone && !Closing)
                    {
                        Thread.Sleep(100);
                    }
                }

            } while (!bDone);

            if (LogVerbose)
            {
                if (objDb != null)
                {
                    ErrorLog.LogDebug(string.Format("GetDbInst: Assigning Db Instance #{0}.", objDb.InstNum));
                }
                else if (!string.IsNullOrEmpty(strCaller))
                {
                    ErrorLog.LogDebug("GetDbInst: Unable to assign a Db Instance for '" + strCaller + "'.");
                }
                else
                {
                    ErrorLog.LogDebug("GetDbInst: Unable to assign a Db Instance.");
                }
            }

            return objDb;
        }

        /// <summary>
        /// Returns an instance to the idle list by finding its InstNum in the busy list; null is
        /// ignored. An instance not found in the busy list stays where it is and is only reported
        /// when verbose logging is on.
        /// </summary>
        public void FreeDbInst(DbPoolInst objDbInst)
        {
            if (objDbInst == null)
            {
                return;
            }

            bool bFreed     = false;
            bool bIsListed  = false;

            lock (m_objLock)
            {
                if (m_lstBusyDbs.Count > 0)
                {
                    int i = m_lstBusyDbs.FindIndex(delegate (DbPoolInst k) { return k.InstNum == objDbInst.InstNum; });

                    if (i >= 0)
                    {
                        m_lstBusyDbs.RemoveAt(i);
                        m_lstDbs.Add(objDbInst);
                        bFreed = true;
                    }
                    else
                    {
                        // Used only to choose the log message: an instance already in the idle
                        // list is reported as freed twice.
                        i = (m_lstDbs.Count > 0) ? m_lstDbs.FindIndex(delegate (DbPoolInst k) { return k.InstNum == objDbInst.InstNum; }) : -1;
                        bIsListed = (i >= 0);
                    }
                }
            }

            if (LogVerbose)
            {
                if (bFreed)
                {
                    ErrorLog.LogDebug(string.Format("FreeDbInst: Freed Db Instance #{0}.", objDbInst.InstNum));
                }
                else
                {
                    if (bIsListed)
                    {
                        ErrorLog.LogDebug(string.Format("FreeDbInst: Db Instance #{0} was already freed.", objDbInst.InstNum));
                    }
                    else
                    {
                        ErrorLog.LogDebug(string.Format("FreeDbInst: Db Instance #{0} is not found!", objDbInst.InstNum));
                    }
                }
            }
        }

        private DBSupport getNewDb(ref string strErrMsg)
        {
            DBSupport objTemp = new DBSupport();
            if (objTemp.Init(ref strErrMsg))
            {
                return objTemp;
            }

            return null;
        }
    }
}
