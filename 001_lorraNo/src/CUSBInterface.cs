/*
 * Manages one USB HID gateway. It finds the device by its product and vendor IDs, keeps a receive
 * thread polling it, and exchanges framed messages with it using an ENQ/ACK handshake, passing
 * decoded messages on to the server manager. Every report from the device is queued by the HID
 * data event and drained by ReadUSB, which both the receive thread and the sender call. The lock
 * on objUSBStreaming and two manual-reset events let only one side talk to the device at a time. A
 * connection runs InitializeConnection, then StartUSBHandshaking/StartRouting to start the thread,
 * then DetectHub to wait for the gateway's identification reply; WMI insert and remove watchers
 * repeat this on plug-in and report offline status on removal.
 */
using EVVETIA.Wireless.BLayer.WirelessTools;
using GenericTools;
using System;
using System.Diagnostics;
using System.Diagnostics.Eventing.Reader;
using System.IO.Ports;
using System.Management;
using System.ServiceProcess;
using System.Threading;
using System.Windows.Forms;
using UsbLibrary;

namespace lorraNo
{
    [Serializable]
    public class CUSBInterface : Form
    {
        /// <summary>
        /// Set to true only by the receive path when an identification message is decoded.
        /// DetectHub and IsDeviceIdentified poll it. While it is false, SendMessageToUSBGateway
        /// sends just the first 32 bytes of a message.
        /// </summary>
        public bool bGatewayRouterIdentified;
        /// <summary>
        /// Last identification message decoded by ReceiveMessageFromUSBGateway.
        /// </summary>
        public XDHSP_GatewayRouterIdentification GatewayRouterIdentification;

        /// <summary>
        /// Set while the receive thread is not talking to the device: the thread resets it under
        /// the lock and sets it again after each pass. SendMessageToUSBGateway waits on it with no
        /// timeout before taking the lock. It starts unset, so a send made before StartRouting sets
        /// it blocks.
        /// </summary>
        private ManualResetEvent ReceivingFromGateway = new ManualResetEvent(false);

        // Whenever sending
        private ManualResetEvent SendingToGateway = new ManualResetEvent(false);

        private Thread ReceiveGatewayThreadID;
        /// <summary>
        /// Polled by the receive thread after each pass. StopReceiveGatewayThread sets it and then
        /// waits for bReceiveGatewayThreadStopped.
        /// </summary>
        private bool bStopReceiveGatewayThread;
        private bool bReceiveGatewayThreadStopped;
        /// <summary>
        /// True between StartRouting and StopRouting; StopRouting does nothing while it is false.
        /// </summary>
        public bool bRoutingActive;

        private IntPtr deviceNotifyHandle;
        /// <summary>
        /// Filled by RegisterDeviceNotification and released with UnregisterDeviceNotification on
        /// service stop or shutdown and in the stop-service timer.
        /// </summary>
        private IntPtr deviceEventHandle;
        private IntPtr directoryHandle;

        /// <summary>
        /// Serial number of the open port, set by StartUSBHandshaking and cleared by StopRouting.
        /// </summary>
        public string sDeviceSN = string.Empty;

        /// <summary>
        /// The receive thread and SendMessageToUSBGateway each hold this lock for a whole exchange.
        /// This keeps the ENQ, ACK, message and confirmation reports of the two sides from
        /// interleaving on the shared queue.
        /// </summary>
        private object objUSBStreaming = "USBCommSync";

        private object objSendUSBMessageSync = "SendUSBMessageSync";

        /// <summary>
        /// Kept in a field so the delegate handed to RegisterServiceCtrlHandlerEx stays reachable;
        /// a delegate held only by native code can be garbage-collected.
        /// </summary>
        private Win32.ServiceControlHandlerEx myCallback;

        /// <summary>
        /// Static, so every instance shares one HID port. InitializeConnection replaces it, and
        /// CloseConnection disposes it and sets it to null.
        /// </summary>
        public static UsbHidPort usb;

        /// <summary>
        /// Set to true by StartUSBHandshaking and to false by StopRouting; passed to
        /// CheckDevicePresent and ParseMessagesServiceAPP.
        /// </summary>
        public bool m_bDeviceConnected;

        /// <summary>
        /// Holds each raw HID report as usb_OnDataRecieved delivers it; each successful ReadUSB
        /// call removes one.
        /// </summary>
        public PriorityQueueManager<byte[]> m_USBMessageFromGWYQueue = new PriorityQueueManager<byte[]>();
        public PriorityQueueManager<M_DHSP> m_USBMessageToGWYRetryQueue = new PriorityQueueManager<M_DHSP>();

        private int m_GatewayID;

        /// <summary>
        /// Once StartReadTimeoutTimer runs, ticks every 3 seconds to check bStopService.
        /// </summary>
        private System.Timers.Timer CheckStopServiceTimer = new System.Timers.Timer();

        private System.Timers.Timer CheckRequestIdentificationTimer = new System.Timers.Timer();

        public string CurrentRoutingUSBSN = string.Empty;

        private bool ConfigEnableIncrementalCollisionTimeout;
        private int ConfigCollisionMinDelay = 100;
        private int ConfigCollisionMaxDelay = 800;
        private int iRetryCnt;
        private int MAXRETRYCNT = 10;
        private int iRetryDelay;

        // Event triggered when USB HUB remove
        public event EventHandler OnUSBFeedbackDeviceRemoved;

        /// <summary>
        /// Both watchers are created only when not running on Mono, so they can be null.
        /// </summary>
        public ManagementEventWatcher removeWatcher;
        public ManagementEventWatcher insertWatcher;
        /// <summary>
        /// Set to true once InitializeUSBConnection succeeds from the constructor or the insert
        /// watcher. While it is true the insert watcher ignores events; the remove watcher clears
        /// it when the device is gone.
        /// </summary>
        private bool bUSBDeviceIdentified;
        /// <summary>
        /// Written by the HID port through ParseMessagesServiceAPP's ref parameter; when true, the
        /// next timer tick ends the process.
        /// </summary>
        public bool bStopService;
        public XDHSP_MiscellaneousRequest GatewayMiscRequest;

        /// <summary>
        /// Set by ReadUSB whenever it dequeues any report; IsDeviceStillConnected clears it and
        /// waits for it.
        /// </summary>
        private bool bIsMessageHandshakedSuccessfully;
        /// <summary>
        /// Checked between attempts in InitializeUSBConnection and watcher_EventArrived to break
        /// out of the reconnect loops.
        /// </summary>
        public bool bStopUSBConnectionManagerThread;

        /// <summary>
        /// ENQ and ACK match the bytes 0x05 and 0x06 that SendMessageToUSBGateway and
        /// ReceiveMessageFromUSBGateway exchange with the device.
        /// </summary>
        public enum eHandShake
        {
            STX = 0x00,
            ENQ = 0x05,
            ACK = 0x06,
            NAK = 0x15,
            BUSY = 0x11
        };

        /// <summary>
        /// Starts the WMI watchers first so a later plug-in is caught, then tries to connect at
        /// once. InitializeUSBConnection runs synchronously and can retry several times, so
        /// construction can take many seconds when no device answers. Any exception is logged and
        /// the object is still built.
        /// </summary>
        public CUSBInterface()
        {
            try
            {
                bGatewayRouterIdentified = false;
                // WMI exists on Windows only: Mono's watchers throw, even from their finalizer
                if (Type.GetType("Mono.Runtime") == null)
                {
                //Binding to  Win32_DeviceChangeEvent
                removeWatcher = new ManagementEventWatcher();
                // EventType = 3 is the device-removal event of Win32_DeviceChangeEvent. It carries
                // no device ID, so watcher_EventRemoved has to rescan with findUSBHub.
                var wmiQueryRemove = new WqlEventQuery(
                    "SELECT * FROM Win32_DeviceChangeEvent WHERE EventType = 3");
                removeWatcher.EventArrived += new EventArrivedEventHandler(watcher_EventRemoved);
                removeWatcher.Query = wmiQueryRemove;
                removeWatcher.Start();

                insertWatcher = new ManagementEventWatcher();
                // WITHIN 2 makes WMI poll every 2 seconds for any new PnP entity;
                // watcher_EventArrived filters these on the device ID.
                var wmiQueryInsert = new WqlEventQuery(
                    "SELECT * FROM __InstanceCreationEvent " +
                    "WITHIN 2 WHERE TargetInstance ISA 'Win32_PnPEntity'");
                insertWatcher.EventArrived += new EventArrivedEventHandler(watcher_EventArrived);
                insertWatcher.Query = wmiQueryInsert;
                insertWatcher.Start();
                }

                if (bUSBDeviceIdentified == false)
                {
                    if (InitializeUSBConnection(false))
                    {
                        bUSBDeviceIdentified = true;

                        // Status goes to the server only when HMS.m_bServerConnectionEnabled is
                        // set. OnLine makes SendUSBGatewayStatusToServer send an identification
                        // request.
                        if (HMS.m_bServerConnectionEnabled)
                        {
                            SendUSBGatewayStatusToServer(InternalGatewayStatus.OnLine);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logging.WriteEventLog(string.Format("CreateUBInterface:{0}{1}", Environment.NewLine, ex.Message), EventLogEntryType.Error); 
            }
        }

        /// <summary>
        /// Looks for the gateway among USB controller associations by matching both "C000" and
        /// "1D16" in each object's string form. These are the product and vendor IDs passed in
        /// InitializeUSBConnection. Returns true at the first match and false when none matches or
        /// nothing is listed.
        /// </summary>
        private bool findUSBHub()
        {
            //search system usb information
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("Select * From Win32_USBControllerDevice"))
            {
                using (ManagementObjectCollection collection = searcher.Get())
                {
                    foreach (ManagementBaseObject information in collection)
                    {
                        string convertString = (Convert.ToString(information));
                        if ((convertString.Contains("C000")) && (convertString.Contains("1D16")))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Sends one identification request, then polls bGatewayRouterIdentified every 100 ms, 100
        /// times, so it gives up after about 10 seconds. The flag is set on the receive thread once
        /// the identification reply is decoded.
        /// </summary>
        private bool DetectHub()
        {
            try
            {
                // When HMS.m_bServerConnectionEnabled is false no request goes out, and only a
                // flag that is already set can make this succeed.
                RequestRouterIdentification();

                for (int iCount = 0; iCount < 100; iCount++)
                {
                    Thread.Sleep(100);
                    if (bGatewayRouterIdentified)
                    {
                        return true;
                    }
                }
                return false;
            }
            catch (Exception exception)
            {
                Logging.WriteEventLog(string.Format("DetectHub failed:{0}{1}", Environment.NewLine, exception.ToString()), EventLogEntryType.Error);
                return false;
            }
        }

        /// <summary>
        /// The same roughly 10-second poll as DetectHub, without sending a request.
        /// </summary>
        public bool IsDeviceIdentified()
        {
            for (int iCount = 0; iCount < 100; iCount++)
            {
                Thread.Sleep(100);
                if (bGatewayRouterIdentified)
                {
                    return true;
                }
            }
            return false;
        }

        public bool StartReadTimeoutTimer()
        {
            try
            {
                // Removing the handler before adding it keeps a single subscription, since
                // InitializeConnection calls this on every connection attempt.
                CheckStopServiceTimer.Elapsed -= new System.Timers.ElapsedEventHandler(this.StopServiceTimer_Elapsed);
                CheckStopServiceTimer.Elapsed += new System.Timers.ElapsedEventHandler(this.StopServiceTimer_Elapsed);
                CheckStopServiceTimer.Interval = 3000;
                CheckStopServiceTimer.Start();
                CheckStopServiceTimer.Enabled = true;
                return true;
            }
            catch (Exception ex)
            {
                Logging.WriteEventLog(string.Format("StartReadTimeoutTimerr:{0}{1}", Environment.NewLine, ex.Message), EventLogEntryType.Error);
                return false;
            }
        }

        public bool StopReadTimeoutTimer()
        {
            try
            {
                CheckStopServiceTimer.Enabled = false;
                CheckStopServiceTimer.Stop();
                return true;
            }
            catch (Exception ex)
            {
                Logging.WriteEventLog(string.Format("StopReadTimeoutTimer:{0}{1}", Environment.NewLine, ex.Message), EventLogEntryType.Error);
                return false;
            }
        }

        /// <summary>
        /// Runs on a timer thread. When bStopService has been set, it stops routing, waits,
        /// releases the handles and ends the process with exit code 0; otherwise the tick does
        /// nothing.
        /// </summary>
        public void StopServiceTimer_Elapsed(object myObject, EventArgs myEventArgs)
        {
            if (bStopService)
            {
                StopRouting();
                Thread.Sleep(2000);
                UnregisterHandles();
                bool bResult = Win32.UnregisterDeviceNotification(deviceEventHandle);
                Thread.Sleep(200);
                Environment.Exit(0);
            }
        }

        /// <summary>
        /// Service control callback registered by RegisterDeviceNotification. Every call first lets
        /// the HID port parse the control, which can set bStopService; stop (1) and shutdown (5)
        /// also close the device connection.
        /// </summary>
        private int ServiceControlHandler(int control, int eventType, IntPtr eventData, IntPtr context)
        {
            try
            {
                string errorString = string.Empty;
                if (usb != null)
                {
                    usb.ParseMessagesServiceAPP(control, eventType, m_bDeviceConnected, ref errorString, ref bStopService);
                }
                if ((control == 1) || (control == 5)) //1 = SERVICE STOP, 5 = SERVICE SHUTDOWN
                {
                    CloseConnection();
                    Win32.UnregisterDeviceNotification(deviceEventHandle);
                }
                return 0;
            }
            catch (Exception ex)
            {
                Logging.WriteEventLog(string.Format("ServiceControlHandler:{0}{1}", Environment.NewLine, ex.Message), EventLogEntryType.Error);
                return 0;
            }
            finally
            {
                // The finally block runs on every path, so the process ends after any control code
                // reaches this handler, including on the error path.
                Environment.Exit(0);
            }
        }

        /// <summary>
        /// Each handle is released only when non-zero and then zeroed, so the repeated calls from
        /// CloseConnection and the stop timer do not release a handle twice.
        /// </summary>
        private void UnregisterHandles()
        {
            try
            {
                if (directoryHandle != IntPtr.Zero)
                {
                    Win32.CloseHandle(directoryHandle);
                    directoryHandle = IntPtr.Zero;
                }
                if (deviceNotifyHandle != IntPtr.Zero)
                {
                    Win32.UnregisterDeviceNotification(deviceNotifyHandle);
                    deviceNotifyHandle = IntPtr.Zero;
                }
            }
            catch (Exception ex)
            {
                Logging.WriteEventLog(string.Format("UnregisterHandles:{0}{1}", Environment.NewLine, ex.Message), EventLogEntryType.Error);
            }
        }

        //Register this service to receive device notifications for HID devices
        private void RegisterDeviceNotification(string sServiceName)
        {
            try
            {
                // Stored in myCallback before registration so the callback outlives this method.
                this.myCallback = new Win32.ServiceControlHandlerEx(this.ServiceControlHandler);
                // r, the handle returned for the service control handler, is used below as the
                // recipient of device notifications.
                IntPtr r = Win32.RegisterServiceCtrlHandlerEx(sServiceName, this.myCallback, IntPtr.Zero);

                Win32.DEV_BROADCAST_DEVICEINTERFACE devBroadcastDeviceInterface = new Win32.DEV_BROADCAST_DEVICEINTERFACE();
                // dbcc_size must hold the marshalled size of the structure, because Windows reads
                // the structure from the unmanaged buffer.
                int size = System.Runtime.InteropServices.Marshal.SizeOf(devBroadcastDeviceInterface);
                devBroadcastDeviceInterface.dbcc_size = size;
                // Device type 5 marks the structure as a device-interface filter, matching
                // DEV_BROADCAST_DEVICEINTERFACE.
                devBroadcastDeviceInterface.dbcc_devicetype = 5;
                IntPtr devBroadcastDeviceInterfaceBuffer = System.IntPtr.Zero;
                devBroadcastDeviceInterfaceBuffer = System.Runtime.InteropServices.Marshal.AllocHGlobal(size);
                System.Runtime.InteropServices.Marshal.StructureToPtr(devBroadcastDeviceInterface, devBroadcastDeviceInterfaceBuffer, true);
                // Register for service event notification
                deviceEventHandle = Win32.RegisterDeviceNotification(r, devBroadcastDeviceInterfaceBuffer, 5);
            }
            catch (Exception ex)
            {
                Logging.WriteEventLog(string.Format("RegisterDeviceNotification:{0}{1}", Environment.NewLine, ex.Message), EventLogEntryType.Error);
            }
        }

        /// <summary>
        /// Creates a fresh HID port for the given product and vendor IDs and asks it whether the
        /// device is present. A non-empty string written back by CheckDevicePresent counts as
        /// success and is returned through sUSBSN; an empty one returns false. Each call also
        /// starts the stop-service timer and attaches the data handler before the presence check.
        /// </summary>
        public bool InitializeConnection(int ProductID, int VendorID, string sServiceName, int iCfgUSBCollisionMinDelayVal, int iCfgUSBCollisionMaxDelayVal, ref string sUSBSN)
        {
            try
            {
                iRetryCnt = 0;
                ConfigEnableIncrementalCollisionTimeout = false;

                usb = new UsbHidPort();
                StartReadTimeoutTimer();
                // Applies process-wide: controls touched from the timer and receive threads no
                // longer raise cross-thread exceptions.
                Control.CheckForIllegalCrossThreadCalls = false;
                string errorString = string.Empty;

                usb.ProductId = ProductID;
                usb.VendorId = VendorID;
                usb.OnDataRecieved -= new DataRecievedEventHandler(usb_OnDataRecieved);
                usb.OnDataRecieved += new DataRecievedEventHandler(usb_OnDataRecieved);
                usb.CheckDevicePresent(m_bDeviceConnected, ref errorString);
                if (errorString != string.Empty)
                {
                    sUSBSN = errorString;
                    return true;
                }
                return false;
            }
            catch (Exception exception)
            {
                Logging.WriteEventLog("InitializeConnection:" + Environment.NewLine + exception.ToString(), EventLogEntryType.Error);
                return false;
            }
        }

        /// <summary>
        /// Clears bIsMessageHandshakedSuccessfully, sends an identification request, then polls the
        /// flag every 250 ms for 31 checks (iCount 0 to 30), about 7.75 seconds. ReadUSB sets the
        /// flag on any dequeued report, including the device's reply to the ENQ inside the send, so
        /// any traffic from the device counts, not only the identification reply.
        /// </summary>
        public bool IsDeviceStillConnected()
        {
            try
            {
                bIsMessageHandshakedSuccessfully = false;
                RequestRouterIdentification();

                int iCount = 0;
                do
                {
                    Thread.Sleep(250);
                    if (bIsMessageHandshakedSuccessfully == true)
                    {
                        return true;
                    }
                    iCount++;
                }
                while (iCount <= 30);
                return false;
            }
            catch (Exception exception)
            {
                Logging.WriteEventLog("IsDeviceStillConnected:" + Environment.NewLine + exception.ToString(), EventLogEntryType.Error);
                return false;
            }
        }

        /// <summary>
        /// Needs the port from InitializeConnection. It starts routing for the port's serial
        /// number, which includes the 5-second wait in StartReceiveGatewayThread, then marks the
        /// device connected and waits one more second.
        /// </summary>
        public bool StartUSBHandshaking(bool addDelay)
        {
            if (usb == null)
            {
                return false;
            }

            StartRouting(usb.SpecifiedDevice.sSerialNumber, addDelay);
            sDeviceSN = usb.SpecifiedDevice.sSerialNumber;
            m_bDeviceConnected = true;
            Thread.Sleep(1000);

            return true;
        }

        /// <summary>
        /// Runs on the HID port's data event. Each report goes into the queue with priority 0xFF
        /// and is read back by ReadUSB on whichever thread is polling.
        /// </summary>
        private void usb_OnDataRecieved(object sender, DataRecievedEventArgs args)
        {
            m_USBMessageFromGWYQueue.Enqueue((byte)0xFF, args.data);
        }

        /// <summary>
        /// Called by the receive thread, under objUSBStreaming, after the device has sent ENQ. It
        /// answers with ACK, reassembles the message from reports, decodes it and returns a
        /// four-byte confirmation. Only then does it hand the message to the server manager and,
        /// for identification messages, record the gateway.
        /// </summary>
        private void ReceiveMessageFromUSBGateway()
        {
            // ReadUSB replaces this array with whatever report it dequeues, so the preallocated
            // size does not limit a report.
            byte[] byteResultMsg = new byte[100000];
            try
            {
                byte[] requestDataBuffer;
                int iResult = 0;
                requestDataBuffer = new byte[1];

                // The device sends the message only after this ACK byte.
                requestDataBuffer[0] = 0x06;
                if (SendUSB(requestDataBuffer, 1) == 1)
                {
                    iResult = ReadUSB(ref byteResultMsg, 3000);
                    if (iResult > 0)
                    {
                        int iMessageLen = 0;
                        // The length is a little-endian 32-bit value at buffer indexes 25 to 28.
                        // These are message bytes 24 to 27, because index 0 of every report is
                        // skipped. For example, 0x46,0x00,0x00,0x00 gives 70.
                        iMessageLen = (int)byteResultMsg[25];    //LengthSMByte
                        iMessageLen |= (int)byteResultMsg[26] << 8;
                        iMessageLen |= (int)byteResultMsg[27] << 16;
                        iMessageLen |= (int)byteResultMsg[28] << 24;    //LengthLGByte

                        // Lengths above this bound end the exchange without a confirmation. A
                        // value with the top bit set is negative, fails the check below and is
                        // dropped as well.
                        if (iMessageLen > 1270000000)
                        {
                            return;
                        }

                        if (iMessageLen > 0)
                        {
                            byte[] bRead;
                            int iLeftLen;
                            int iMoveLen;

                            bRead = new byte[iMessageLen];
                            // The first report already holds the start of the message from index
                            // 1, so up to iResult - 1 bytes are taken from it.
                            iMoveLen = iMessageLen <= (iResult - 1) ? iMessageLen : (iResult - 1);
                            Array.Copy(byteResultMsg, 1, bRead, 0, iMoveLen);
                            // Each further report adds its payload without the leading byte until
                            // the total matches. With 33-byte reports, a 70-byte message takes 32
                            // + 32 + 6 bytes from three reports.
                            while (iMoveLen != iMessageLen)
                            {
                                iResult = ReadUSB(ref byteResultMsg, 3000);
                                iLeftLen = iMessageLen - iMoveLen >= (iResult - 1) ? (iResult - 1) : (iMessageLen - iMoveLen);
                                // A read that times out returns 0, which makes iLeftLen -1. A
                                // missing report therefore abandons the message after about 3
                                // seconds without sending a confirmation.
                                if (iLeftLen <= 0)
                                {
                                    Logging.WriteEventLog("ReceiveMessageFromUSBGateway: timeout while receiving data", EventLogEntryType.Error);
                                    return;
                                }
                                Array.Copy(byteResultMsg, 1, bRead, iMoveLen, iLeftLen);
                                iMoveLen += iLeftLen;
                            }

                            M_XDHSP msdhsp = new M_XDHSP();
                            // Decoded first with the flag true and, if that fails, with false.
                            // This result picks the confirmation byte and drives the class checks
                            // below.
                            bool bResult = msdhsp.DeSerialize(bRead, true, eWirelessTechnology.ZIGBEE_WIRELESS_TECHNOLOGY);
                            if (!bResult)
                            {
                                bResult = msdhsp.DeSerialize(bRead, false, eWirelessTechnology.ZIGBEE_WIRELESS_TECHNOLOGY);
                            }

                            //Defect-595 - Need to send 'Consider data transmission confirmation' for even failure cases also. 
                            byte[] respDataBuffer = new byte[4];
                            // Both cases send the same first three bytes; the last byte is 0x00
                            // when decoding worked and 0x01 when it failed.
                            if (bResult)
                            {
                                respDataBuffer[0] = 0xF0;
                                respDataBuffer[1] = 0xFE;
                                respDataBuffer[2] = 0x30;
                                respDataBuffer[3] = 0x00;
                            }
                            else
                            {
                                respDataBuffer[0] = 0xF0;
                                respDataBuffer[1] = 0xFE;
                                respDataBuffer[2] = 0x30;
                                respDataBuffer[3] = 0x01;
                            }
                            // SendUSB returns the buffer length on success, so 4 means the
                            // confirmation went out; only then is the message used.
                            int iBytesSent = SendUSB(respDataBuffer, 2);
                            //Defect-595 - Need to send 'Consider data transmission confirmation' for even failure cases also. 
                            if (iBytesSent == 4)
                            {
                                if (iMoveLen == iMessageLen)
                                {
                                    M_XDHSP xdhspObj = new M_XDHSP();

                                    // A third decode uses the configured
                                    // HMS.m_bEnableEncryptionLegacy flag, and only this result is
                                    // queued for the server. The class checks below use msdhsp
                                    // from the first decode.
                                    bResult = xdhspObj.DeSerialize(bRead, HMS.m_bEnableEncryptionLegacy, eWirelessTechnology.ZIGBEE_WIRELESS_TECHNOLOGY);
                                    if (bResult)
                                    {
                                        Hex myHex = new Hex();
                                        string errorString = string.Empty;
                                        myHex.ConvertByteArrayToHexDisplayString(msdhsp.GetMessage().GatewayUniqueID, ref errorString);

                                        HMS.eComManagerObj.EnqueueMessageToServer(xdhspObj);
                                    }
                                    // Registration with the server manager happens before the
                                    // local fields change. bGatewayRouterIdentified, which
                                    // DetectHub polls from another thread, becomes true after the
                                    // identification object is stored.
                                    if (msdhsp.GetMessageClass() == eLegacyMessageClass.GatewayRouterIdentification)
                                    {
                                        HMS.eComManagerObj.RegisterGatewayUSB(msdhsp.GetMessage());
                                    }
                                    if (msdhsp.GetMessageClass() == eLegacyMessageClass.GatewayRouterIdentification)
                                    {
                                        GatewayRouterIdentification = (XDHSP_GatewayRouterIdentification)msdhsp.GetMessage();

                                        bGatewayRouterIdentified = true;

                                        m_GatewayID = msdhsp.GetMessage().GatewayID;
                                    }
                                }
                                bRead = null;
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                Logging.WriteEventLog("ReceiveMessageFromUSBGateway:" + Environment.NewLine + exception.ToString(), EventLogEntryType.Error);
            }
            finally
            {
                byteResultMsg = null;
            }
        }

        /// <summary>
        /// Sends one message with the handshake: wait until the receive thread is idle, take the
        /// lock, send ENQ (0x05) and expect ACK (0x06) at index 1 of the reply within about 0.6 s.
        /// It then sends the serialized message and waits about 3 s for the confirmation F0 FE 30
        /// 00. Returns true only when that confirmation arrives; every other outcome, including an
        /// exception, returns false, and SendingToGateway is set again on each exit.
        /// </summary>
        public bool SendMessageToUSBGateway(M_XDHSP XDHSPMsg, bool bRetryPostponedMessage)
        {
            string errorString = string.Empty;
            XDHSP xdhspObj = null;
            try
            {
                bool bErr = false;
                xdhspObj = XDHSPMsg.GetMessage();
                ushort iLength = 0;
                byte[] byteMessage = null;

                // Serialized before waiting, so the lock is held only for device I/O.
                byteMessage = xdhspObj.XSerialize(ref iLength, HMS.m_bEnableEncryptionLegacy);

                // Blocks with no timeout until the receive thread ends its pass.
                ReceivingFromGateway.WaitOne();

                lock (objUSBStreaming)
                {
                    // While this event is reset, the receive thread's 10 ms wait fails and it
                    // skips its pass instead of queuing on the lock.
                    SendingToGateway.Reset();

                    byte[] byteRet = new byte[1];

                    byteRet[0] = 0x05;
                    if (SendUSB(byteRet, 3) == 1)
                    {
                        // ReadUSB replaces byteRet with the dequeued report, so the one-byte array
                        // can come back longer; index 1 is the first payload byte.
                        int iRetApp = ReadUSB(ref byteRet, 500);

                        if ((iRetApp > 0) && (byteRet.Length >= 2))
                        {
                            if (byteRet[1] == 6)
                            {
                                int iSendLen = 0;
                                // Before the gateway has identified itself, only the first 32
                                // bytes go out, with message bytes 24 to 27 rewritten as the
                                // little-endian length 32. A serialized message shorter than 32
                                // bytes makes Array.Copy throw, and the send returns false.
                                if (bGatewayRouterIdentified == false)
                                {
                                    byte[] sendArry = new byte[32];
                                    System.Array.Copy(byteMessage, 0, sendArry, 0, 32);
                                    sendArry[24] = 32;
                                    sendArry[25] = 0x00;
                                    sendArry[26] = 0x00;
                                    sendArry[27] = 0x00;
                                    Hex myHex = new Hex();
                                    string errorString2 = string.Empty;
                                    myHex.ConvertByteArrayToHexDisplayString(sendArry, ref errorString2);
                                    SendUSB(sendArry, 4);
                                    // Set to the full length so the confirmation check below still
                                    // runs after the truncated send.
                                    iSendLen = byteMessage.Length;
                                }
                                else
                                {
                                    iSendLen = SendUSB(byteMessage, 5);
                                }

                                if (iSendLen == byteMessage.Length)
                                {
                                    byte[] confirmationDataBuffer = new byte[4];
                                    // The returned report replaces the four-byte buffer, and its
                                    // bytes 1 to 4 must read F0 FE 30 00. A report shorter than
                                    // five bytes throws and ends in the catch, returning false.
                                    int iResult = ReadUSB(ref confirmationDataBuffer, 3000);
                                    if ((confirmationDataBuffer[1] == 0xF0) && (confirmationDataBuffer[2] == 0xFE) && (confirmationDataBuffer[3] == 0x30) && (confirmationDataBuffer[4] == 0x00))
                                    {
                                        SendingToGateway.Set();
                                        return true;
                                    }
                                    if (bGatewayRouterIdentified == false)
                                    {
                                        bErr = false;
                                    }
                                    else
                                    {
                                        bErr = true;
                                    }
                                }
                                else
                                {
                                    bErr = true;
                                }
                            }
                            else
                            {
                                bErr = true;
                            }
                        }
                        else
                        {
                            bErr = true;
                        }
                    }
                    else
                    {
                        bErr = true;
                    }
                }
                SendingToGateway.Set();
                return false;
            }
            catch (Exception exception)
            {
                SendingToGateway.Set();
                return false;
            }
        }

        /// <summary>
        /// Returns false and does nothing unless the server manager already has a USB gateway
        /// registered. OffLine signals the registered gateway's MAC as offline. OnLine does not
        /// signal directly; it sends an identification request, whose reply
        /// ReceiveMessageFromUSBGateway registers.
        /// </summary>
        protected internal bool SendUSBGatewayStatusToServer(InternalGatewayStatus eStatus)
        {
            try
            {
                GWYEngine gatewayInfo = new GWYEngine();

                if (HMS.eComManagerObj.IsUSBGatewayRegistered(ref gatewayInfo) == false)
                {
                    return false;
                }
                if (Equals(eStatus, InternalGatewayStatus.OffLine))
                {
                    HMS.eComManagerObj.SignalGatewayStatus(gatewayInfo.GWYMAC, eGWYConnectionStatus.OFFLINE);
                }
                else if (Equals(eStatus, InternalGatewayStatus.OnLine))
                {
                    RequestRouterIdentification();
                }
            }
            catch (Exception exception)
            {
                Logging.WriteEventLog("SendUSBGatewayStatusToServer:" + Environment.NewLine + exception.ToString(), EventLogEntryType.Error);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Parses the first 12 characters as six hex pairs; for example, "1F" becomes 0x1F. An
        /// empty string gives six zero bytes. A string that is too short or not hex stops at the
        /// failing pair, and the bytes already parsed come back with the rest left zero.
        /// </summary>
        private byte[] ConvertMACStringToByteArray(string MAC)
        {
            byte[] byteSerialNo = new byte[6];
            try
            {
                if (MAC != string.Empty)
                {
                    string hexValue = MAC.Substring(0, 2);
                    byteSerialNo[0] = Convert.ToByte(hexValue, 16);

                    hexValue = MAC.Substring(2, 2);
                    byteSerialNo[1] = Convert.ToByte(hexValue, 16);

                    hexValue = MAC.Substring(4, 2);
                    byteSerialNo[2] = Convert.ToByte(hexValue, 16);

                    hexValue = MAC.Substring(6, 2);
                    byteSerialNo[3] = Convert.ToByte(hexValue, 16);

                    hexValue = MAC.Substring(8, 2);
                    byteSerialNo[4] = Convert.ToByte(hexValue, 16);

                    hexValue = MAC.Substring(10, 2);
                    byteSerialNo[5] = Convert.ToByte(hexValue, 16);
                }
            }
            catch (Exception)
            {
                // Error converting string to byte array;
            }
            return byteSerialNo;
        }

        /// <summary>
        /// Builds a status request asking the gateway to identify itself and sends it through the
        /// handshake. When HMS.m_bServerConnectionEnabled is false nothing is sent and true is
        /// returned. False comes back only when the send fails or throws.
        /// </summary>
        public bool RequestRouterIdentification()
        {
            try
            {
                try
                {
                    if (HMS.m_bServerConnectionEnabled == true)
                    {
                        M_XDHSP gatewayMiscRequest = new M_XDHSP(eLegacyMessageClass.StatusRequest);
                        XDHSP_StatusRequest gatewayStatusRequest = (XDHSP_StatusRequest)gatewayMiscRequest.GetMessage();

                        gatewayStatusRequest.ClientTransactionID = 0;
                        gatewayStatusRequest.ClientTransactionStatus = eTransactionStatus.Pending2Hub;
                        gatewayStatusRequest.DetailEventID = eWirelessCommandType.RequestIdentityGateway;
                        gatewayStatusRequest.DeviceID = 0;
                        gatewayStatusRequest.DeviceType = eDeviceTypes.None;
                        gatewayStatusRequest.GatewayID = 0;
                        gatewayStatusRequest.GatewayUniqueID = new byte[6];
                        gatewayStatusRequest.MessageTime = DateTime.Now;
                        gatewayStatusRequest.MessageTTL = 0xff;
                        gatewayStatusRequest.OperatorName = "Discover";
                        gatewayStatusRequest.Priority = 0;
                        gatewayStatusRequest.TransactionID = 0;
                        gatewayStatusRequest.TransactionStatus = eTransactionStatus.Pending2Hub;
                        gatewayStatusRequest.SelectedRequest = XDHSP_StatusRequest.eStatusRequestAttributes.ESGIP_REQUEST_IDENTIFY;

                        if (SendMessageToUSBGateway(gatewayMiscRequest, false) == false)
                        {
                            return false;
                        }
                    }
                }
                catch (Exception exception)
                {
                    Logging.WriteEventLog("RequestRouterIdentification #1a:" + Environment.NewLine + exception.ToString(), EventLogEntryType.Error);
                    return false;
                }
                return true;
            }
            catch (Exception exception)
            {
                Logging.WriteEventLog("RequestRouterIdentification #1b:" + Environment.NewLine + exception.ToString(), EventLogEntryType.Error);
                return false;
            }
        }

        /// <summary>
        /// StopRouting runs first, leaving bRoutingActive false, so a new receive thread is started
        /// and recorded for sSN. The two events are set only after the thread has started; until
        /// then senders block and the thread's first waits fail.
        /// </summary>
        public void StartRouting(string sSN, bool addDelay)
        {
            string errorString = string.Empty;
            try
            {
                StopRouting();
                if (bRoutingActive == false)
                {
                    StartReceiveGatewayThread(addDelay);
                    ReceivingFromGateway.Set();
                    SendingToGateway.Set();
                    bRoutingActive = true;
                    CurrentRoutingUSBSN = sSN;
                }
                else if (CurrentRoutingUSBSN.ToUpper() != sSN.ToUpper())
                {
                    //Defect-601 - This condition will not get executed.
                    Logging.WriteEventLog("There is currently a connected and registered USB gateway which is in normal routing mode [MAC ADDRESS =" + CurrentRoutingUSBSN + "] and a second USB hub has been plugged on this workstation [MAC ADDRESS = " + sSN.ToUpper() + "\r\n\r\nThis could be a temporary normal operation if you are currently attempting to commissioning a new hub. Otherwhise, the software supports only one USB gateway in normal routing mode.", EventLogEntryType.Warning);
                }
            }
            catch (Exception exception)
            {
                Logging.WriteEventLog("StartRouting:" + Environment.NewLine + exception.ToString(), EventLogEntryType.Error);
            }
        }

        /// <summary>
        /// Stops the receive thread before unregistering and disposing the HID port, so no read is
        /// in progress on a port being torn down. With the static port null, later SendUSB calls
        /// end in their catch and return 0.
        /// </summary>
        public void CloseConnection()
        {
            try
            {
                StopRouting();
                StopReadTimeoutTimer();

                //KILL ALL CLASSES AND HANDLES
                UnregisterHandles();
                if (usb != null)
                {
                    bool bresult = (bool)usb.UnregisterHandle();
                    usb.Dispose();
                    usb = null;
                }
            }
            catch (Exception exception)
            {
                Logging.WriteEventLog("StopRouting:" + Environment.NewLine + exception.ToString(), EventLogEntryType.Error);
            }
        }

        /// <summary>
        /// Acts only while routing is active: it waits for the receive thread to leave its loop,
        /// then clears the serial numbers and the connection flag.
        /// </summary>
        public void StopRouting()
        {
            string errorString = string.Empty;
            try
            {
                if (bRoutingActive == true)
                {
                    StopReceiveGatewayThread();
                    CurrentRoutingUSBSN = string.Empty;
                    bRoutingActive = false;
                    m_bDeviceConnected = false;
                    sDeviceSN = string.Empty;
                }
            }
            catch (Exception exception)
            {
                Logging.WriteEventLog("StopRouting:" + Environment.NewLine + exception.ToString(), EventLogEntryType.Error);
            }
        }

        /// <summary>
        /// Waits 5 seconds, then starts the receive loop on a new foreground thread. The stop flag
        /// is cleared first, so a thread started after StopRouting keeps running.
        /// </summary>
        private void StartReceiveGatewayThread(bool addDelay)
        {
            try
            {
                Thread.Sleep(5000);
                bStopReceiveGatewayThread = false;
                ReceiveGatewayThreadID = new Thread(new ThreadStart(ReceiveGatewayThread));
                ReceiveGatewayThreadID.Start();
            }
            catch (Exception exception)
            {
                Logging.WriteEventLog("StartReceiveGatewayThread:" + Environment.NewLine + exception.ToString(), EventLogEntryType.Error);
            }
        }

        /// <summary>
        /// Sets the stop flag and sleeps in 1 ms steps until the thread reports that it has left
        /// its loop. That can take one full pass: up to a 0.6 s read plus any message being
        /// received.
        /// </summary>
        private void StopReceiveGatewayThread()
        {
            try
            {
                bStopReceiveGatewayThread = true;
                do
                {
                    Thread.Sleep(1);
                } while (bReceiveGatewayThreadStopped == false);
            }
            catch (Exception exception)
            {
                Logging.WriteEventLog("StopReceiveGatewayThread:" + Environment.NewLine + exception.ToString(), EventLogEntryType.Error);
            }
        }

        // Thread
        public void ReceiveGatewayThread()
        {
            try
            {
                // Cleared here so StopReceiveGatewayThread waits for this run of the loop.
                bReceiveGatewayThreadStopped = false;
                do
                {
                    // Proceeds only when no sender holds the device. The 10 ms timeout keeps the
                    // stop flag checked while a send is under way.
                    if (SendingToGateway.WaitOne(10) == true)
                    {
                        lock (objUSBStreaming)
                        {
                            // Reset inside the lock, so a sender waiting before the lock stays
                            // blocked until this pass ends.
                            ReceivingFromGateway.Reset();
                            byte[] byteResultMsg = new byte[100000];

                            try
                            {
                                int iResult = 0;

                                // Waits about 0.6 s for one report. Only a report whose first
                                // payload byte is 0x05 (ENQ) starts a message transfer; any other
                                // report is dequeued and dropped.
                                iResult = ReadUSB(ref byteResultMsg, 500);
                                if ((iResult > 0) && (byteResultMsg[1] == 5))
                                {
                                    // Defect-269 - Adding try-catch statement to ensure thread not terminated abnormaly and en-queue code is available  
                                    try
                                    {
                                        ReceiveMessageFromUSBGateway();
                                    }
                                    catch (Exception ex)
                                    {
                                        Logging.WriteEventLog("ReceiveGatewayThread:" + Environment.NewLine + ex.ToString(), EventLogEntryType.Error);
                                    }
                                }
                            }
                            catch (System.Net.Sockets.SocketException Socketex)
                            {
                                Logging.WriteEventLog("ReceiveGatewayThread:" + Environment.NewLine + Socketex.ToString(), EventLogEntryType.Error);
                            }
                            catch (Exception exception)
                            {
                                Logging.WriteEventLog("ReceiveGatewayThread:" + Environment.NewLine + exception.ToString(), EventLogEntryType.Error);
                            }
                            finally
                            {
                                byteResultMsg = null;
                            }
                            // Set after every pass, including failed reads, so waiting senders can
                            // proceed.
                            ReceivingFromGateway.Set();
                        }
                        if (Type.GetType("Mono.Runtime") != null)   // Mono's Set wakes no waiter that the Reset above comes before: let a sender take its turn as on Windows
                            Thread.Sleep(1);
                    }
                } while (bStopReceiveGatewayThread == false);
                bReceiveGatewayThreadStopped = true;
            }
            catch (Exception exception)
            {
                Logging.WriteEventLog("ReceiveGatewayThread:" + Environment.NewLine + exception.ToString(), EventLogEntryType.Error);
            }
        }

        /// <summary>
        /// Splits the buffer into 32-byte pieces, each placed at index 1 of a zeroed 34-byte report
        /// with index 0 left zero, and sends them in order. For example, a 70-byte buffer goes out
        /// as 32, 32 and 6 bytes in three reports. Returns the full length when every report was
        /// sent, and 0 as soon as one send fails, the device is gone or the port is null; an empty
        /// buffer sends nothing and returns 0.
        /// </summary>
        public int SendUSB(byte[] SendBuffer, int ID)
        {
            try
            {
                int iCount = 0;
                int iPos = 0;
                int iLen = SendBuffer.Length;
                byte[] temp;
                while (iLen != 0)
                {
                    iCount++;
                    int iBytes = 0;
                    temp = new byte[0x22];
                    Array.Clear(temp, 0, temp.Length);
                    if (iLen > 32)
                    {
                        Array.Copy(SendBuffer, iPos, temp, 1, 32);
                        iLen -= 32;
                        iPos += 32;
                        iBytes = 32;
                    }
                    else
                    {
                        Array.Copy(SendBuffer, iPos, temp, 1, iLen);
                        iPos += iLen;
                        iLen = 0;
                        iBytes = iLen;
                    }
                    if (usb.SpecifiedDevice != null)
                    {
                        bool bResult = usb.SpecifiedDevice.SendData(temp);
                        if (bResult == false)
                        {
                            return 0;
                        }
                        temp = null;
                    }
                    else
                    {
                        return 0;
                    }
                    iLen = SendBuffer.Length - iPos;
                }

                return SendBuffer.Length;
            }
            catch (Exception exception)
            {
                Logging.WriteEventLog("SendUSB:" + Environment.NewLine + exception.ToString(), EventLogEntryType.Error);
                return 0;
            }
        }

        /// <summary>
        /// Polls the report queue every 100 ms and returns the length of the first report found,
        /// replacing the caller's array with that report. It checks iReadMs / 100 + 1 times, so 500
        /// gives six checks, about 600 ms, and returns 0 when nothing arrives. Any dequeued report
        /// sets bIsMessageHandshakedSuccessfully.
        /// </summary>
        public int ReadUSB(ref byte[] ReceiveBuffer, int iReadMs)
        {
            try
            {
                int i = 0;
                do
                {

                    if (m_USBMessageFromGWYQueue.Count > 0)
                    {
                        ReceiveBuffer = m_USBMessageFromGWYQueue.Dequeue();
                        bIsMessageHandshakedSuccessfully = true;
                        return ReceiveBuffer.Length;
                    }
                    Thread.Sleep(100);
                    i++;

                } while (i <= (iReadMs / 100));
                return 0;
            }
            catch (Exception exception)
            {
                Logging.WriteEventLog("ReadUSB:" + Environment.NewLine + exception.ToString(), EventLogEntryType.Error);
                return 0;
            }
        }

        /// <summary>
        /// Runs on a WMI thread for each new PnP entity while the device is unidentified, and acts
        /// only when the device ID contains both the product and vendor IDs. It then keeps calling
        /// InitializeUSBConnection, each call with its own retry loop, until one succeeds or
        /// bStopUSBConnectionManagerThread is set. Any exception, such as a missing property, ends
        /// the handler silently.
        /// </summary>
        private void watcher_EventArrived(object sender, EventArrivedEventArgs e)
        {
            if (bUSBDeviceIdentified)
            {
                return;
            }

            try
            {
                var targetInstance = (ManagementBaseObject)e.NewEvent["TargetInstance"];

                string device = targetInstance.Properties["PNPDeviceID"].Value.ToString();
                if ((device.Contains("C000")) && (device.Contains("1D16")))
                {
                    do
                    {
                        if (InitializeUSBConnection(false))
                        {
                            bUSBDeviceIdentified = true;
                            if (HMS.m_bServerConnectionEnabled)
                            {
                                SendUSBGatewayStatusToServer(InternalGatewayStatus.OnLine);
                            }
                            break;
                        }
                        else
                        {
                            bUSBDeviceIdentified = false;
                        }
                    } while ((bStopUSBConnectionManagerThread == false) && (bUSBDeviceIdentified == false));
                }
            }
            catch
            {
                return;
            }
            return;
        }

        /// <summary>
        /// Removal events name no device, so this rescans with findUSBHub. Only when the gateway is
        /// no longer listed does it clear bUSBDeviceIdentified, which lets the insert watcher
        /// reconnect, and report offline status.
        /// </summary>
        private void watcher_EventRemoved(object sender, EventArrivedEventArgs e)
        {
            bool findUSB = findUSBHub();
            if (findUSB == false)
            {
                bUSBDeviceIdentified = false;

                if (HMS.m_bServerConnectionEnabled)
                {
                    SendUSBGatewayStatusToServer(InternalGatewayStatus.OffLine);
                }
            }
        }

        /// <summary>
        /// Tries up to HMS.m_iUSBCommissioningRetryAttempts + 1 times (iCount runs from 0 through
        /// that value, so 2 gives three attempts). Each attempt opens the port, starts routing and
        /// waits up to about 10 s in DetectHub; an attempt that fails at any step is torn down by
        /// CloseConnection before the next. bStopUSBConnectionManagerThread ends the loop early,
        /// and a thrown exception closes the connection and returns false.
        /// </summary>
        public bool InitializeUSBConnection(bool addDelay)
        {
            int iCount = 0;
            try
            {
                do
                {
                    string currUSBHidSN = string.Empty;
                    // 0xC000 and 0x1D16 are the product and vendor IDs that findUSBHub and
                    // watcher_EventArrived match as text.
                    if (InitializeConnection(0xC000, 0x1D16, HMS.sServiceName, 0, 0, ref currUSBHidSN))
                    {
                        StartUSBHandshaking(addDelay);
                        if (DetectHub() == true)
                        {
                            return true;
                        }
                    }
                    CloseConnection();

                    if (bStopUSBConnectionManagerThread == true)
                    {
                        break;
                    }

                    iCount++;
                } while (iCount <= HMS.m_iUSBCommissioningRetryAttempts);
                return false;
            }
            catch (Exception exception)
            {
                CloseConnection();
                return false;
            }
        }

        /// <summary>
        /// Stops and disposes both WMI watchers, checked through insertWatcher alone since the
        /// constructor creates the pair together. It then passes control code 1, the stop code
        /// handled in ServiceControlHandler, to the HID port, closes the connection and disposes
        /// the form.
        /// </summary>
        public bool DisposeUSBPortForDevice()
        {
            if (insertWatcher != null)
            {
            insertWatcher.Stop();
            insertWatcher.Dispose();
            insertWatcher.EventArrived -= new EventArrivedEventHandler(watcher_EventArrived);
            removeWatcher.Stop();
            removeWatcher.Dispose();
            removeWatcher.EventArrived -= new EventArrivedEventHandler(watcher_EventRemoved);
            }
            string errorString = string.Empty;
            if (usb != null)
            {
                usb.ParseMessagesServiceAPP(1, 0, m_bDeviceConnected, ref errorString, ref bStopService);
            }
            CloseConnection();
            StopRouting();
            Dispose();
            return true;
        }
    }
}
