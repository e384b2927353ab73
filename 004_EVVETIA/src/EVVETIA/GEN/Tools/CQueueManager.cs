using System;
using System.Threading;
using System.Collections;

namespace EVVETIA.GEN.Tools
{
    [Serializable]
    public class CQueueManager : IDisposable
    {
      
        #region "Public Member Data"
        //Peak count of messages in the Queue
        public int QueuePeak = 0;
        //Message Dispatcher Delegate
        public delegate void MsgConsumerCallbackHandler(object MsgData);
        //Message Dispatcher Event
        private event MsgConsumerCallbackHandler MsgConsumerCallback;
        static public Hashtable htThreadCnt = new Hashtable();// To get the count of pending messages to be process by all or multi-thread in the queue.
        static private Semaphore SemDispatchMsgs = new Semaphore(1, 1);
        #endregion
        #region "Private and protected Member Data"
        private void	PumpMsgsToConsumer()
        {
            try
            {
                if (!string.IsNullOrEmpty(QueueName))
                {
                    lock (htThreadCnt.SyncRoot)
                    {
                        int ThreadCount = 1;
                        if (htThreadCnt.Contains(QueueName))
                            ThreadCount = Convert.ToInt32(htThreadCnt[QueueName]) + 1;
                        htThreadCnt[QueueName] = ThreadCount;
                    }
                }

                // Tell the producer that it's OK to do work
                bThreadStarted = true;
                do 
                {
                    // Wait for a producer to queue some work
                    //Dequeue in Class

                      if (manualDequeueEvent.WaitOne())
                      {
                        object MsgData = null;
                        bool bDequeOk = false;
                        lock (MsgQueue)
                        {
                          if ((MsgQueue.Count > 0) && (!bPumpMsgsToConsumerSuspend)) 
                        {
                              if (MsgQueue.Count > QueuePeak)
                              {
                                QueuePeak = MsgQueue.Count;
                                QueuePeakDateTime = DateTime.Now;
                              }
                              //Without this consumer all the effort will be useless
                              if (MsgConsumerCallback != null)
                              {
                                //When Enqueueing one signal less
                                manualEnqueueEvent.Reset();
                                MsgData = MsgQueue.Dequeue();
                                bDequeOk = true;
                                manualEnqueueEvent.Set();
                              }
                        }
                        else
                          manualDequeueEvent.Reset();
                        }
                       //if message was dequeued calling MsgConsumerCallback here out side the lock
                      if (!object.Equals(MsgData, null) & bDequeOk)
                      {
                        try
                        {
                            MsgConsumerCallback(MsgData);
                        }
                        catch (Exception cbEx)
                        {
                            //log error
                            if (LogEvent != null)
                                LogEvent.LogError(cbEx);
                        }
                        MsgData = null;
                        //We do not have to release the dequeue event here because it was done previously
                      }
                      }

                      //Sleep the thread to let other do their job
                      Thread.Sleep(0);
                } while (bStopThread == false);
              
            }
            catch (Exception ex)
                {
                    manualEnqueueEvent.Set();
                    manualDequeueEvent.Reset();
                    //log error
                    if (LogEvent != null)
                        LogEvent.LogError(ex);
                }
            finally
            {
                // Tell the producer that the consumer is gone
                bThreadStarted = false;
                if (!string.IsNullOrEmpty(QueueName))
                {
                    lock (htThreadCnt.SyncRoot)
                    {
                        if (htThreadCnt.Contains(QueueName))
                        {
                            int ThreadCount = Convert.ToInt32(htThreadCnt[QueueName]) - 1;
                            htThreadCnt[QueueName] = Math.Max(ThreadCount, 0);
                        }
                    }
                   
                }
            }
        }//method

        private void	StartPumpingMsgsToConsumer(int DelayMs)
        {
            try
            {
                //Delay the thread starting for DelayMs miliseconds
                Thread.Sleep(DelayMs);
                //Init thread stop
                bStopThread = false;
                //Message pump function
                PumpMsgsToConsumerThreadID  = new Thread(new ThreadStart(PumpMsgsToConsumer));
                PumpMsgsToConsumerThreadID.IsBackground = true;
                PumpMsgsToConsumerThreadID.Start();
            }
            catch(Exception ex)
            {
                //log error
                if (LogEvent != null)
                    LogEvent.LogError(ex);
            }
        }//method

            
        private void	StartPumpingMsgsToConsumer()
        {
            try
            {
                //Init thread stop
                bStopThread = false;
                //Message pump function
                PumpMsgsToConsumerThreadID  = new Thread(new ThreadStart(PumpMsgsToConsumer));
                PumpMsgsToConsumerThreadID.IsBackground = true;
                PumpMsgsToConsumerThreadID.Start();
            }
            catch(Exception ex)
            {
                //log error
                if (LogEvent != null)
                    LogEvent.LogError(ex);
            }
        }//method

        private void	StopPumpingMsgsToConsumer()
        {
            try
            {
                //Init Signal to stop
                //Manual shutdown recommended (harmless)
                bStopThread = true;
                //let it live to be caught again
                manualDequeueEvent.Set();
                manualEnqueueEvent.Set();
            }
            catch(Exception ex)
            {
                //log error
                if (LogEvent != null)
                    LogEvent.LogError(ex);
            }
        }//method

        private void SuspendPumpingMsgsToConsumer()
        {
            //Suspend thread messages
            try
            {
                if (PumpMsgsToConsumerThreadID != null)
                {
                    if (LogEvent != null)
                        LogEvent.LogMessage("QUEUE SUSPENDED");
                    bPumpMsgsToConsumerSuspend = true;
                }
            }
            catch (Exception ex)
            {
                //log error
                if (LogEvent != null)
                    LogEvent.LogError(ex);
            }
        }//method

        private void ResumePumpingMsgsToConsumer()
        {
            //Resume thread messages
            try
            {
                if (PumpMsgsToConsumerThreadID != null)
                {
                    if (LogEvent != null)
                        LogEvent.LogMessage("QUEUE RESUMED");
                    bPumpMsgsToConsumerSuspend = false;
                    manualDequeueEvent.Set();//wake up the thread
                }
            }
            catch (Exception ex)
            {
                //log error
                if (LogEvent != null)
                    LogEvent.LogError(ex);
            }
        }//method

        public int PumpingRate
        {
            get
            {
                return msPumpingRate;
            }
            set
            {
                //Thread pumping rate in ms for checking messages not dpatched (100ms default)
                if (value > 0)
                    msPumpingRate = value;
            }
        }

        public bool TreadExist
        {

            get
            {
                return bThreadStarted;
            }
        }

        public string mQueueName
        {
            get
            {
                return QueueName;
            }

            set
            {
                if (!string.IsNullOrEmpty(QueueName))
                {
                    if (htThreadCnt.Contains(QueueName))
                    {
                        int ThreadCount = Convert.ToInt32(htThreadCnt[QueueName]);
                        QueueName = value + ": " + ThreadCount.ToString();
                    }
                    else
                        QueueName = value;
                }
                else
                    QueueName = value;
            }
        }
        #endregion

        public bool bPendingMessageToEnqueue = false;

        public volatile bool bStopThread = false;  // volatile=forcefully not from cache
        private bool	bThreadStarted = false;

        //We need signals for consumning <-> producing
        private bool	bStopEnqueuing = false;
        public bool bPumpMsgsToConsumerSuspend = false;
        private LogMessages LogEvent = null;
        //This is the message consumer that will get somewhere delivered.
        private Thread	PumpMsgsToConsumerThreadID = null;
        private Queue   MsgQueue = null;
        public DateTime QueuePeakDateTime = DateTime.Now;
        public String QueueName = String.Empty;
        private int	msPumpingRate = 100;
        //counters
        private int RunTimeMessageCnt = 0;
        //#######################################Manual management routines
        private ManualResetEvent manualDequeueEvent = new ManualResetEvent(false);
        private ManualResetEvent manualEnqueueEvent = new ManualResetEvent(true);
        //Class Constructor
        
        //defaults event handler to null
        public CQueueManager()
        {
            LogEvent = null;
            MsgConsumerCallback = null;
            MsgQueue = new Queue(512,10);
        }

        public CQueueManager(MsgConsumerCallbackHandler MessageConsumerHandler)
        {
            LogEvent = null;
            if (MessageConsumerHandler != null)
                MsgConsumerCallback += new MsgConsumerCallbackHandler(MessageConsumerHandler);
            else
                MsgConsumerCallback = null;
            //512 Messages init size      10 defines the increment 
            MsgQueue = new Queue(512,10); 
        }

        ~CQueueManager()
        {
            this.Dispose();
        }

        public CQueueManager(MsgConsumerCallbackHandler MessageConsumerHandler, ref LogMessages LogEventInterface)
        {
            if (LogEventInterface != null)
                LogEvent = LogEventInterface;
            else
                LogEvent = null;
            if (MessageConsumerHandler != null)
                MsgConsumerCallback += new MsgConsumerCallbackHandler(MessageConsumerHandler);
            else
                MsgConsumerCallback = null;
            //512 Messages init size      10 defines the increment 
            MsgQueue = new Queue(512,10);    
        }

        public CQueueManager(MsgConsumerCallbackHandler MessageConsumerHandler, ref LogMessages LogEventInterface,bool bStartPumping, int PumpingRateCheck)
        {
            if (LogEventInterface != null)
                LogEvent = LogEventInterface;
            else
                LogEvent = null;
            if (MessageConsumerHandler != null)
                MsgConsumerCallback += new MsgConsumerCallbackHandler(MessageConsumerHandler);
            else
                MsgConsumerCallback = null;
            //512 Messages init size      10 defines the increment 
            MsgQueue = new Queue(512,10);

            PumpMessages(bStartPumping);
            if (PumpingRateCheck > 0)
                msPumpingRate = PumpingRateCheck;
        }

        //Application wants to end
        public void StopQueue()
        {
            //Set enqueue down so all waiting messages (if any)can ge pumped to consumer
            bStopEnqueuing = true;    
            //Now wait 500 ms then set consumer and producer down
            System.Threading.Thread.Sleep(500);
            this.PumpMessages(false);
        }

        public bool IsQueueStopped()
        {
            return bStopEnqueuing;
        }
//                  *************************************Dequeue routine******************************************
        public object DequeueMsg()
        {
            try
            {
                //wait for enqueue
                if (!manualDequeueEvent.WaitOne(10000))//default = infinite
                {
                    if (LogEvent != null)
                        LogEvent.LogError("Failed to Dequeue message: timeout reached: " + QueueName);
                    return null;
                }
                
                object MsgData = null;
                lock (MsgQueue)
                {
                    if (MsgQueue.Count > 0) 
                    {
                        if (MsgQueue.Count > QueuePeak)
                        {
                            QueuePeak = MsgQueue.Count;
                            QueuePeakDateTime = DateTime.Now;
                        }
                        //Without this consumer all the effort will be useless
                        if (MsgConsumerCallback != null)
                        {
                            //When Enqueueing one signal less
                            manualEnqueueEvent.Reset();
                            MsgData = MsgQueue.Dequeue();
                            manualEnqueueEvent.Set();
                        }
                    }
                    else
                        manualDequeueEvent.Reset();
                }
                if (!object.Equals(MsgData, null))
                {   
                    
                    return MsgData;
                }
                return null;
                
            }
            catch (Exception ex)
            {
                manualEnqueueEvent.Set();
                manualDequeueEvent.Reset();
                //log error
                if (LogEvent != null)
                    LogEvent.LogError(ex);
                return null;
            }
            
        }//method

        //                  *************************************Dequeue routine******************************************
        public object DequeueMsgSync()
        {
            try
            {
                //wait for enqueue
                if (!manualDequeueEvent.WaitOne(10000))//default = infinite
                {
                    if (LogEvent != null)
                        LogEvent.LogError("Failed to Dequeue message: timeout reached: " + QueueName);
                    return null;
                }

                object MsgData = null;
                lock (MsgQueue)
                {
                    if (MsgQueue.Count > 0)
                    {
                        if (MsgQueue.Count > QueuePeak)
                        {
                            QueuePeak = MsgQueue.Count;
                            QueuePeakDateTime = DateTime.Now;
                        }
                        {
                            //When Enqueueing one signal less
                            manualEnqueueEvent.Reset();
                            MsgData = MsgQueue.Dequeue();
                            manualEnqueueEvent.Set();
                        }
                    }
                    else
                        manualDequeueEvent.Reset();
                }
                if (!object.Equals(MsgData, null))
                {

                    return MsgData;
                }
                return null;

            }
            catch (Exception ex)
            {
                manualEnqueueEvent.Set();
                manualDequeueEvent.Reset();
                //log error
                if (LogEvent != null)
                    LogEvent.LogError(ex);
                return null;
            }

        }//method

        //Internal data structures
        public MsgConsumerCallbackHandler ConsumerCallback
            {
                get
                {
                    return MsgConsumerCallback;
                }
                set
                {
                    //test if there is a time dispatch event routine
                    if (value != null)
                        MsgConsumerCallback += new MsgConsumerCallbackHandler(value);
                    else
                        MsgConsumerCallback = null;		
                }
        }

        public LogMessages LogEventObj
        {
            get
            {
                return LogEvent;
            }
            set
            {
                //test if there is a time dispatch event routine
                if (value != null)
                    LogEvent = value;
                else
                    LogEvent = null;		
            }
        }

        public void Dispose()
        {

            //Dispose Queue and all managed resources allocated by it.
            StopPumpingMsgsToConsumer();
            MsgQueue.Clear();       
        }

        public int GetQueueCount()
        {
            return MsgQueue.Count;
        }

        public void ResumeQueue(bool bVal)
        {
            if (bVal)
            {
                bPumpMsgsToConsumerSuspend = false;
                manualDequeueEvent.Set();//wake up the thread
            }
            else
            {
                bPumpMsgsToConsumerSuspend = true;
            }
        }

        //                  *************************************Enqueue routine*************************************
        public void EnqueueMessage(object Message)
        {

            //object enqueued message
            try
            {
                RunTimeMessageCnt++;
                bPendingMessageToEnqueue = true;
                //block access until finished and wait to signal
                lock (MsgQueue)
                {
                    if (!manualEnqueueEvent.WaitOne(10000)) //user interface should not freeze
                    {
                        if (LogEvent != null)
                            LogEvent.LogError("Failed to Enqueue message: timeout reached:  " + QueueName);
                        bPendingMessageToEnqueue = false;
                        RunTimeMessageCnt--;
                        return;
                    }
                    MsgQueue.Enqueue(Message);
                    //let it live to be caught again
                    manualDequeueEvent.Set();
                }
                bPendingMessageToEnqueue = false;
                RunTimeMessageCnt--;
            }
            catch(Exception ex)
            {
                //log error
                if (LogEvent != null)
                    LogEvent.LogError(ex);
                //try to avoid to hang the queue
                manualEnqueueEvent.Set();
                manualDequeueEvent.Reset();
            }
            //and return to the caller with design first results
        }//method

        public bool PumpMessages(bool bStart,int DelayMs )
        {
            //before starting be sure all events are wired
            if (MsgConsumerCallback ==null)
                return false;
            else
                if (bStart == true) 
            {
                StartPumpingMsgsToConsumer(DelayMs);
            }
            else
                StopPumpingMsgsToConsumer();
		
            return true;	//ok
        }

        public bool PumpMessages(bool bStart)
        {
            //before starting be sure all events are wired
            if (MsgConsumerCallback ==null)
                return false;
            else
                if (bStart == true) 
            {
                StartPumpingMsgsToConsumer();
            }
            else
                StopPumpingMsgsToConsumer();
		
            return true;	//ok
        }

        public bool MessagePumping(bool bResume)
        {
            if (this.MsgConsumerCallback == null)
                return false;
            else
                if (bResume == false) 
            {
                SuspendPumpingMsgsToConsumer();
            }
            else
            {
                //Resume enqueue function
                bStopEnqueuing = false;
                ResumePumpingMsgsToConsumer();
            }
		
            return true;	//ok
        }

    }

}
