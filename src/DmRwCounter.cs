/*
 * Keeps pairs of running transaction counts that are shared process-wide through a static
 * dictionary. GetRwCounter creates or fetches a counter under a lock on the dictionary. Each
 * counter guards its two counts with its own lock, so increments and reads from several threads do
 * not interleave.
 */
#pragma warning disable 1591
using System.Collections.Generic;

namespace Renritia
{
    class DmRwCounters
    {
        /// <summary>
        /// Entries are never removed, so a counter lives for the whole process.
        /// </summary>
        static Dictionary<string, DmRwCounter> m_DmRwCounters = new Dictionary<string, DmRwCounter>();

        public static DmRwCounter GetRwCounter(string Server, int Port, double RwPercent, int threadid)
        {
            DmRwCounter dmRwCounter;
            // One counter is kept per server, port, ratio and thread id.
            string key = Server + "/" + Port.ToString() + "/" + RwPercent.ToString() + "/" + threadid.ToString();
            lock (m_DmRwCounters)
            {
                if (!m_DmRwCounters.ContainsKey(key))
                {
                    dmRwCounter = new DmRwCounter();
                    m_DmRwCounters.Add(key, dmRwCounter);
                }
                else
                {
                    dmRwCounter = m_DmRwCounters[key];
                }
            }

            return dmRwCounter;

        }
    }

    class DmRwCounter
    {
        long m_TrxS;
        long m_TrxP;
        object m_Lock = new object();

        public DmRwCounter()
        {
        }

        public void IncTrxP()
        {
            lock (m_Lock)
            {
                m_TrxP++;
                // The check fires as soon as the count reaches Int64.MaxValue, before it can wrap.
                // Both counts are then divided by 100, which keeps their ratio roughly the same;
                // for example, 9000 paired with MaxValue becomes 90.
                if (m_TrxP >= System.Int64.MaxValue)
                {
                    m_TrxP /= 100;
                    m_TrxS /= 100;
                }
            }
        }

        public void IncTrxS()
        {
            lock (m_Lock)
            {
                m_TrxS++;
                if (m_TrxS >= System.Int64.MaxValue)
                {
                    m_TrxP /= 100;
                    m_TrxS /= 100;
                }
            }
        }

        public long GetTrxP()
        {
            lock (m_Lock)
            {
                return m_TrxP;
            }
        }

        public long GetTrxS()
        {
            lock (m_Lock)
            {
                return m_TrxS;
            }
        }
    }
}
