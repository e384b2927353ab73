using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using EVVETIA.Wireless.BLayer.WirelessTools;
using GenericTools;

namespace lorraNo
{
    /// <summary>
    /// One worker thread per gateway (keyed by its MAC string), at most HMS.m_iThreadPoolLimit. Messages for a
    /// gateway wait in that worker's queue; the worker hands them one by one to
    /// ComManager.SendToGatewayFromThreadPool, so a gateway gets one message at a time and a slow gateway does
    /// not hold up the others.
    /// </summary>
    public class CThreadPoolManager
    {
        public static List<CThreadPoolThread> ThreadPoolList = new List<CThreadPoolThread>();

        private static object objThreadPoolListSync = "ThreadPoolListSync";

        public bool Initialize()
        {
            lock (objThreadPoolListSync)
            {
                ThreadPoolList.Clear();
            }
            return true;
        }

        /// <summary>
        /// Queues a message for the gateway with MAC sGatewayMAC, starting that gateway's worker if it has none.
        /// </summary>
        /// <returns>false when the pool is full and the gateway has no worker</returns>
        public bool EnqueueMessageToThreadPool(M_DHSP msg, string sGatewayMAC)
        {
            CThreadPoolThread worker = null;

            lock (objThreadPoolListSync)
            {
                for (int i = 0; i < ThreadPoolList.Count; i++)
                {
                    if (ThreadPoolList[i].m_NodeUniqueID == sGatewayMAC)
                    {
                        worker = ThreadPoolList[i];
                        break;
                    }
                }

                if (worker == null)
                {
                    if (ThreadPoolList.Count >= HMS.m_iThreadPoolLimit)
                    {
                        Logging.WriteEventLog(string.Format("Thread pool limit of {0} reached: message for Gateway with MAC {1} dropped.", HMS.m_iThreadPoolLimit, sGatewayMAC), EventLogEntryType.Warning);
                        return false;
                    }

                    worker = new CThreadPoolThread(sGatewayMAC);
                    ThreadPoolList.Add(worker);
                    worker.Start();
                }
            }

            worker.Enqueue(msg);
            return true;
        }

        public void Dispose()
        {
            lock (objThreadPoolListSync)
            {
                foreach (CThreadPoolThread worker in ThreadPoolList)
                {
                    worker.Stop();
                }
                ThreadPoolList.Clear();
            }
        }
    }

    /// <summary>
    /// The worker of one gateway. WaitMsgInQueue is set whenever there may be work: a message queued for it, or
    /// the gateway telling HMS it is ready (ComManager sets it then), which sends the worker back to the top of
    /// its loop.
    /// </summary>
    public class CThreadPoolThread
    {
        public string m_NodeUniqueID;
        public ManualResetEventSlim WaitMsgInQueue = new ManualResetEventSlim(false);
        public eThreadPoolThreadInstanceState State = eThreadPoolThreadInstanceState.INITIATED;

        private PriorityQueueManager<M_DHSP> m_MessageQueue = new PriorityQueueManager<M_DHSP>();
        private Thread m_Thread;
        private volatile bool m_bStop;

        public CThreadPoolThread(string sGatewayMAC)
        {
            m_NodeUniqueID = sGatewayMAC;
        }

        public void Start()
        {
            m_Thread = new Thread(Run);
            m_Thread.IsBackground = true;
            m_Thread.Name = "Gateway " + m_NodeUniqueID;
            m_Thread.Start();
        }

        public void Enqueue(M_DHSP msg)
        {
            m_MessageQueue.Enqueue(msg.GetMessage().Priority, msg);
            WaitMsgInQueue.Set();
        }

        public void Stop()
        {
            m_bStop = true;
            WaitMsgInQueue.Set();
            if (m_Thread != null && m_Thread != Thread.CurrentThread)
            {
                m_Thread.Join(5000);
            }
            State = eThreadPoolThreadInstanceState.DISPOSED;
        }

        private void Run()
        {
            while (!m_bStop)
            {
                State = eThreadPoolThreadInstanceState.IDLE;
                WaitMsgInQueue.Wait();
                WaitMsgInQueue.Reset();

                M_DHSP msg;
                while (!m_bStop && (msg = m_MessageQueue.Dequeue()) != null)
                {
                    State = eThreadPoolThreadInstanceState.BUSY;
                    try
                    {
                        HMS.eComManagerObj.SendToGatewayFromThreadPool(m_NodeUniqueID, msg);
                    }
                    catch (Exception ex)
                    {
                        Logging.WriteEventLog(string.Format("ThreadPool Gateway {0}:{1}{2}", m_NodeUniqueID, Environment.NewLine, ex.ToString()), EventLogEntryType.Error);
                    }
                }
            }
            State = eThreadPoolThreadInstanceState.DISPOSED;
        }
    }
}
