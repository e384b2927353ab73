/*
 * Tracks deadlines for numbered transactions and calls back when a deadline passes before the
 * watch is removed. The static methods all work on one lazily created instance. AddWatch turns a
 * duration into an end time and appends an entry to an unsorted list, and RemoveWatch drops the
 * first entry with a matching number. A background thread started by InitWatch sweeps the list
 * every CheckEvery milliseconds, removing each expired entry and passing its number and user
 * object to the registered callback. The list is guarded by the syncRoot lock plus two
 * manual-reset events used as gates; Dispose stops the thread and clears the list.
 */
using System;
using System.Collections;
using System.Security.Cryptography.X509Certificates;
using System.Threading;

namespace EVVETIA.GEN.Tools
{
    public class CTimeoutWatcher
    {

        /// <summary>
        /// Volatile, so that the double-checked creation in Instance lets other threads see the
        /// fully constructed object.
        /// </summary>
        private static volatile CTimeoutWatcher instance = null;

        /// <summary>
        /// Guards creation of the instance and every access to the list. It is a Monitor lock, so a
        /// thread that already holds it can take it again; the sweep depends on this when a
        /// callback calls back into this class.
        /// </summary>
        private static object syncRoot = new Object();

        //This events are used to prevent the watcher thread and the transaction
        //core thread from corrutpting the dependecies of the list.
        private ManualResetEvent manualWatchListEvent = new ManualResetEvent(true);
        /// <summary>
        /// Both events start signalled. A method that works on the list waits on its gate, resets
        /// it while it works and sets it again afterwards.
        /// </summary>
        private ManualResetEvent manualAddListEvent = new ManualResetEvent(true);

        private static CTimeoutWatcher Instance
        {
            get
            {
                if (instance == null)
                {
                    lock (syncRoot)
                    {
                        if (instance == null)
                        {
                            instance = new CTimeoutWatcher();
                        }
                    }
                }

                return instance;
            }
        }

        private void StopWatchingTimeouts()
        {
            try
            {
                bStopThread = true; //this will tell the watcher to exit the outer while loop
                manualWatchListEvent.Set(); //in case the thread is waiting for these events (waiting for events to be set)
                manualAddListEvent.Set();   //will cause the thread to move along.

                //Just double check if the thread is still alive, abort it in that case
                if (TimeoutMsgsListThreadID != null)
                {
                    // Aborting after setting the flag ends the thread even while it is inside
                    // Thread.Sleep, which can last an hour with Hours granularity.
                    TimeoutMsgsListThreadID.Abort();
                    TimeoutMsgsListThreadID = null;
                }

            }
            catch (Exception ex)
            {
                if (LogEvent != null)
                    LogEvent.LogError("StopWatchingTimeouts failed: ", ex);
            }
        }


        private void StartWatchingTimeouts()
        {
            //create a thread that checks for timeouts any CheckEvery milliseconds
            try
            {

                bStopThread = false;
                TimeoutMsgsListThreadID = new Thread(new ThreadStart(WatchTimeOuts));
                TimeoutMsgsListThreadID.IsBackground = true; //thread wont be considered a task
                TimeoutMsgsListThreadID.Start();
            }

            catch (Exception ex)
            {
                if (LogEvent != null)
                    LogEvent.LogError("StartWatchingTimeouts failed: ", ex);
            }
        }


        private void WatchTimeOuts()
        {
            try
            {

                // Each pass holds syncRoot for the whole sweep, so AddWatch and RemoveWatch wait
                // until the sweep ends. The sleep at the bottom is outside the lock, and that is
                // when those calls get in.
                do
                {
                    lock (syncRoot)
                    {
                        manualWatchListEvent.WaitOne();
                        manualAddListEvent.WaitOne();
                        manualWatchListEvent.Reset();
                        manualAddListEvent.Reset();

                        TimeOutInfo curTOInfo;
                        int idx = 0;
                        IEnumerator toEnum;
                        bool bMsgNotified;

                        // The walk pairs an enumerator with the index idx. idx always points at
                        // the entry the enumerator is on, so RemoveAt(idx) removes exactly the
                        // expired entry.
                        toEnum = Instance.TimeoutMsgsList.GetEnumerator();
                        bMsgNotified = toEnum.MoveNext();

                        while ((Instance.TimeoutMsgsList.Count > idx) && (bMsgNotified == true))
                        {

                            curTOInfo = (TimeOutInfo)toEnum.Current;
                            // An entry fires on the first sweep at or after its end time, so a
                            // callback can come up to CheckEvery late. Example: a 30 second watch
                            // under Minutes granularity fires between 30 and about 90 seconds
                            // after it was added.
                            if (curTOInfo.EndDateTime > DateTime.Now)
                            {
                                bMsgNotified = toEnum.MoveNext();
                                idx++;
                            }
                            else
                            {
                                Instance.TimeoutMsgsList.RemoveAt(idx);

                                //This call notifies the consumer of the time out
                                manualAddListEvent.Set();
                                // Both gates must be open before the callback. A callback that
                                // calls AddWatch or RemoveWatch runs on this thread and re-enters
                                // syncRoot, so it would otherwise wait forever on a reset event.
                                manualWatchListEvent.Set();
                                Instance.MsgConsumerTOCallback(curTOInfo.RefTransNumber, curTOInfo.UserObj);
                                // The gates are closed again once the callback returns, because
                                // the sweep is still in progress.
                                manualWatchListEvent.Reset();
                                manualAddListEvent.Reset();

                                //Lets rebuild the enumerator just in case as, the message enumator got invalidated since we changed
                                //the message enumerator by droping the msg.
                                if (Instance.TimeoutMsgsList.Count > idx)
                                {
                                    // After RemoveAt, the next entry has moved down to idx, so the
                                    // new enumerator covers idx to the end and its first MoveNext
                                    // lands on that entry. If nothing remains past idx, the old
                                    // enumerator is kept, but the Count test in the loop condition
                                    // ends the walk.
                                    toEnum = Instance.TimeoutMsgsList.GetEnumerator(idx, (Instance.TimeoutMsgsList.Count - idx));
                                    bMsgNotified = toEnum.MoveNext();
                                }
                            }//end else

                        }//end watch list

                        manualAddListEvent.Set();
                        manualWatchListEvent.Set();
                    }//end lock
                    // CheckEvery is read on each pass, so a change to Granularity takes effect
                    // after the current sleep.
                    Thread.Sleep(CheckEvery);
                } while (!bStopThread);
            }

            catch (Exception ex)
            {
                // The gates are reopened so that callers blocked on them can go on. A new watcher
                // thread then replaces this one unless a stop was requested.
                manualAddListEvent.Set();
                manualWatchListEvent.Set();
                if (LogEvent != null)
                    LogEvent.LogError("WatchTimeOuts failed: ", ex);
                lock (syncRoot)
                {
                    if (!bStopThread)
                        StartWatchingTimeouts();
                }
            }

        }//EOM


        public delegate void MsgConsumerTimeoutCallbackHandler(uint RefTransNumber, object UserObject);
        /// <summary>
        /// A private event, so InitWatch is the only place where handlers are added or cleared.
        /// </summary>
        private event MsgConsumerTimeoutCallbackHandler MsgConsumerTOCallback = null;

        private LogMessages LogEvent = null;
        public enum eGranularity { Seconds, Minutes, Hours };


        private Thread TimeoutMsgsListThreadID = null;

        /// <summary>
        /// Incremented and decremented inside the same lock in AddListMessage, so it returns to
        /// zero after each call.
        /// </summary>
        private static int RunTimeMessageCnt = 0;

        private ArrayList TimeoutMsgsList = null;

        public string ListName = string.Empty;

        private eGranularity eCurGranularity = eGranularity.Minutes;
        /// <summary>
        /// The sweep interval in milliseconds, kept in step with eCurGranularity by the Granularity
        /// setter.
        /// </summary>
        private int CheckEvery = 60000; //1 minutes

        private bool bStopThread = false;

        /// <summary>
        /// Sets both the default unit for the three-argument AddWatch and the sweep interval: Hours
        /// gives 3,600,000 ms, Minutes 60,000 ms and Seconds 1,000 ms.
        /// </summary>
        public static eGranularity Granularity
        {
            set
            {
                Instance.eCurGranularity = value;

                switch (Instance.eCurGranularity)
                {
                    case eGranularity.Hours:
                        Instance.CheckEvery = 3600000;
                        break;
                    case eGranularity.Minutes:
                        Instance.CheckEvery = 60000;
                        break;
                    case eGranularity.Seconds:
                        Instance.CheckEvery = 1000;
                        break;
                }

            }
            get
            {
                return Instance.eCurGranularity;
            }
        }//EOM


        private CTimeoutWatcher()
        {
            // The capacity of 512 only sizes the first allocation; the ArrayList grows past it as
            // needed.
            TimeoutMsgsList = new ArrayList(512);

            ListName = "Timeout Watcher";
        }
        /// <summary>
        /// Calls the static Dispose, which acts on the shared instance.
        /// </summary>
        ~CTimeoutWatcher()
        {
            Dispose();
        }


        /// <summary>
        /// Appends at the end, so entries stay in insertion order rather than end-time order. The
        /// sweep checks every entry, so this order does not change which entries fire.
        /// </summary>
        public void AddListMessage(Object Message)
        {
            try
            {
                lock (syncRoot)
                {
                    RunTimeMessageCnt++;
                    manualAddListEvent.WaitOne();
                    manualAddListEvent.Reset();
                    Instance.TimeoutMsgsList.Add(Message);
                    manualAddListEvent.Set();
                    RunTimeMessageCnt--;
                }
            }
            catch (Exception ex)
            {
                if (LogEvent != null)
                    LogEvent.LogError("AddListMessage failed: ", ex);
            }
        }//end AddListMessage


        /// <summary>
        /// Handlers accumulate: each non-null handler is added to those already registered, while
        /// passing null removes them all. Each call also starts a watcher thread, and the log
        /// handler stored here is used for every later error report.
        /// </summary>
        public static void InitWatch(MsgConsumerTimeoutCallbackHandler MessageConsumerTOHandler, ref LogMessages refLogEventHandler)
        {
            try
            {
                lock (syncRoot)
                {
                    Instance.LogEvent = refLogEventHandler;
                    if (MessageConsumerTOHandler != null)
                        Instance.MsgConsumerTOCallback += new MsgConsumerTimeoutCallbackHandler(MessageConsumerTOHandler);
                    else
                        Instance.MsgConsumerTOCallback = null;

                    Instance.StartWatchingTimeouts();
                }
            }
            catch (Exception ex)
            {
                if (Instance.LogEvent != null)
                    Instance.LogEvent.LogError("InitWatch failed: ", ex);
            }
        }//EOM


        /// <summary>
        /// Stops the watcher thread, drops all pending watches without firing them and removes all
        /// handlers. The instance itself stays, and InitWatch can start it again.
        /// </summary>
        public static void Dispose()
        {
            lock (syncRoot)
            {
                Instance.StopWatchingTimeouts();
                Instance.TimeoutMsgsList.Clear();
                Instance.MsgConsumerTOCallback = null;
            }

        }//end Dispose()

        /// <summary>
        /// Remove the tracking of a transaction based on the RefTransNumber
        /// </summary>
        /// <param name="RefTransNumber">Reference number of the watched transaction</param>
        public static bool RemoveWatch(uint RefTransNumber)
        {
            try
            {
                bool bFound = false;
                lock (syncRoot)
                {

                    Instance.manualAddListEvent.WaitOne();
                    Instance.manualWatchListEvent.WaitOne();
                    Instance.manualWatchListEvent.Reset();

                    TimeOutInfo curTOInfo;
                    int idx = 0;

                    // The loop stops at the first match, and the break skips idx++, so idx still
                    // points at that entry. With duplicate numbers only the first entry is
                    // removed, and the method returns false when nothing matches.
                    for (IEnumerator toEnum = Instance.TimeoutMsgsList.GetEnumerator(); (Instance.TimeoutMsgsList.Count > idx) && (bFound == false) && (toEnum.MoveNext() == true); idx++)
                    {

                        curTOInfo = (TimeOutInfo)toEnum.Current;
                        if (curTOInfo.RefTransNumber == RefTransNumber)
                        {
                            bFound = true;
                            break;
                        }

                    }

                    if (bFound == true)
                    {
                        Instance.manualAddListEvent.Reset();
                        Instance.TimeoutMsgsList.RemoveAt(idx);
                        Instance.manualAddListEvent.Set();
                    }



                    Instance.manualWatchListEvent.Set();
                }

                return bFound;
            }
            catch (Exception ex)
            {
                if (Instance.LogEvent != null)
                    Instance.LogEvent.LogError("RemoveWatch failed: ", ex);
                // The gates are reopened on failure so that later calls and the sweep do not block
                // on them.
                Instance.manualAddListEvent.Set();
                Instance.manualWatchListEvent.Set();
                return false;
            }

        }//EOM


        public static void AddWatch(uint DurationUnit, uint RefTransNumber, Object UserObject)
        {
            // Uses the current Granularity as the unit, so AddWatch(5, n, obj) means five minutes
            // under the default setting.
            AddWatch(DurationUnit, Instance.eCurGranularity, RefTransNumber, UserObject);
        }//EOM


        public static void AddWatch(uint DurationUnit, eGranularity durationGranularity, uint RefTransNumber, Object UserObject)
        {
            try
            {
                TimeOutInfo Timeout = new TimeOutInfo();

                Timeout.Duration = DurationUnit;
                Timeout.RefTransNumber = RefTransNumber;
                // Example: with Seconds and a DurationUnit of 90, EndDateTime becomes now plus 90
                // seconds. A granularity that no case matches leaves it at now, so the entry fires
                // on the next sweep.
                Timeout.EndDateTime = DateTime.Now;

                //This does the conversion to DataTime
                switch (durationGranularity)
                {
                    case eGranularity.Hours:
                        Timeout.EndDateTime = Timeout.EndDateTime.AddHours(DurationUnit);
                        break;
                    case eGranularity.Minutes:
                        Timeout.EndDateTime = Timeout.EndDateTime.AddMinutes(DurationUnit);
                        break;
                    case eGranularity.Seconds:
                        Timeout.EndDateTime = Timeout.EndDateTime.AddSeconds(DurationUnit);
                        break;
                    default:
                        break;
                }


                Timeout.UserObj = UserObject;

                Object outOwner = Timeout;

                Instance.AddListMessage(outOwner);

            }
            catch (Exception ex)
            {
                if (Instance.LogEvent != null)
                    Instance.LogEvent.LogError("AddWatch failed: ", ex);
            }

        }//EOM

    }
}
