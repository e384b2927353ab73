using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Net;
using System.Net.Sockets;
using EVVETIA.Wireless.BLayer.WirelessTools;
using GenericTools;
using System.Diagnostics;
using System.Net.Security;

namespace lorraNo
{
    [SerializableAttribute()]
    public class ComManager
    {

        #region Member variables
        public PriorityQueueManager<M_DHSP> _commandsToServerQueue = new PriorityQueueManager<M_DHSP>();

        private static Hashtable GWYEngines = new Hashtable();

        public static CSSLStreamIF IPSSLStreamObj = new CSSLStreamIF();
        public static CSSLStreamIF LegacyIPSSLStreamObj = new CSSLStreamIF();

        ServerCommunicationsThread _serverCommunicationsThread;

        public static object objGatewayTableChangeSync = "GatewayTableChangeSync";
        public static object objSampleQueueCntSync = "SampleQueueCntSync";

        public CThreadPoolManager ThreadPoolManagerObj = new CThreadPoolManager();

        const uint InternalClientTransID = 0xFFFFFFFF;

        public int ToServerQueueCntPeak;
        public int FromServerQueueCntPeak;

        public bool bClientCertificateRequired = true;   // SecureTcpServer always asks the gateway for its certificate
        public CUSBInterface USBObj;

        public static bool CfgEnableIncrementalCollisionTimeoutVal = false;
        public static bool bEnableAudioFeedback = false;



        #endregion

        #region Constructors/Destructor

        /// <summary>
        /// Constructor of this object.
        /// </summary>
        public ComManager()
        {
            try
            {

                GWYEngines.Clear();

            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
        }
        #endregion

        #region Member functions

        /// <summary>
        /// Performs the initialization of this class including any setup that must be done.  This 
        /// must be performed after the default constructor or other major issues will occur.
        /// </summary>
        /// <returns>Indicates if initialization was successful.</returns>
        public bool Initialize()
        {
            bool bRetVal = false;
            
            try
            {
                try
                {
                    USBObj = new CUSBInterface();
                }
                catch (Exception ex)
                {
                    // The USB interface is a Form: without a display it cannot be made, and the IP gateways still start
                    Logging.WriteEventLog("CreateUSBInterface:" + Environment.NewLine + ex.Message, EventLogEntryType.Warning);
                }
                ThreadPoolManagerObj.Initialize();

                // Start the listening for the SSL Incoming Connection socket
                bRetVal = IPSSLStreamObj.Start(HMS._multiSegmentGatewayPort, bClientCertificateRequired);
                if (bRetVal)
                {
                    bRetVal = ComManager.LegacyIPSSLStreamObj.LegacyStart(HMS._legacyGatewayPort);
                }

                _serverCommunicationsThread = new ServerCommunicationsThread();

            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
                return false;
            }

            return bRetVal;
        }

        /// <summary>
        /// Responsible for performing safe dispose of communication process.
        /// </summary>
        public void Dispose()
        {
            // first, we need to kill the communications to the gateways
            try
            {
                // lets ensure that we lock the table while performing updates.
                Monitor.Enter(objGatewayTableChangeSync);
                
                ThreadPoolManagerObj.Dispose();
                // We need to close the socket if it exists
                if (USBObj != null)
                {
                    USBObj.DisposeUSBPortForDevice();
                }

                // Abort the server communicartions thread
                _serverCommunicationsThread.Dispose();

                // There are two communication points that are sending data simultaneously, need to lock the entire process
                foreach (DictionaryEntry ItemEntry in GWYEngines)
                {
                    // Store each item.  We need to index by key as we are not using the key part of the hashtable.

                    GWYEngine engineObj = ((GWYEngine)ItemEntry.Value);
                    engineObj.Dispose();

                    // make sure you clean up really well here.  Simply removing the entry from the table
                    // will not clean up the TcpClient object created from the communications with the device
                }

            }
            catch (Exception e)
            {
                System.Console.WriteLine(e.ToString());
            }
            finally
            {
                // unlock the table again.
                Monitor.Exit(objGatewayTableChangeSync);
            }
        }

        /// <summary>
        /// Responsible for updating a pre-newly-registered gateway within the Communication
        /// Manager's list of active gateway points.
        /// </summary>
        /// <param name="sMAC">Unique identifier of the Gateway to update</param>
        /// <returns>boolean result of true if success or false upon failure</returns>
        public bool UpdateGatewayEngine(string sMAC, GWYEngine GWYEngineObj)
        {
            try
            {

                // lets ensure that we lock the table while performing updates.
                Monitor.Enter(objGatewayTableChangeSync);

                GWYEngines[sMAC] = GWYEngineObj;

                return true;
            }
            catch (Exception e)
            {
                System.Console.WriteLine(e.ToString());
                return false;
            }
            finally
            {
                // unlock the table again.
                Monitor.Exit(objGatewayTableChangeSync);
            }
        }

        /// <summary>
        /// Responsible for adding a new gateway within the Communication Manager's 
        /// list of active gateway points.
        /// </summary>
        /// <param name="sMAC">Unique identifier of the Gateway to add</param>
        /// <returns>boolean result of true if success or false upon failure</returns>
        public bool AddGatewayEngine(string sMAC, GWYEngine GWYEngineObj)
        {
            try
            {

                // lets ensure that we lock the table while performing updates.
                Monitor.Enter(objGatewayTableChangeSync);


                GWYEngines.Add(sMAC, GWYEngineObj);

                return true;
            }
            catch (Exception e)
            {
                System.Console.WriteLine(e.ToString());
                return false;
            }
            finally
            {
                // unlock the table again.
                Monitor.Exit(objGatewayTableChangeSync);
            }

        }

        /// <summary>
        /// Responsible for updating the gateway engine table.
        /// Transfers contents from the parameteized hashtable.
        /// </summary>
        /// <param name="GatewayEnginesCopy">New gateway engines update</param>
        /// <returns>boolean result of true if success or false upon failure</returns>
        public bool UpdateGatewayEngineList(Hashtable GatewayEnginesCopy)
        {

            try
            {

                // lets ensure that we lock the table while performing updates.
                Monitor.Enter(objGatewayTableChangeSync);

                // Copy all the data
                foreach (DictionaryEntry ItemEntry in GatewayEnginesCopy)
                {
                    // Store each item.  We need to index by key as we are not using the key part of the hashtable.
                    GWYEngines[ItemEntry.Key] = (GWYEngine)ItemEntry.Value;
                }

                return true;
            }
            catch (Exception e)
            {
                System.Console.WriteLine(e.ToString());
                return false;
            }
            finally
            {
                // unlock the table again.
                Monitor.Exit(objGatewayTableChangeSync);
            }
        }

        /// <summary>
        /// Responsible for registering a new gateway that just connected to the HMS server.
        /// Also handling the registration for a gateway already connected and attempting to
        /// re-establish connection.
        /// </summary>
        /// <param name="DHSPMsg">DHSP message object containing information about registration</param>
        /// <param name="GWYSSLStream">SSL stream created for the new gateway (if exists)</param>
        /// <param name="GWYSocket">TCP socket created for the new gateway (if exists)</param>
        /// <returns>boolean result of true if success or false upon failure</returns>
        public bool RegisterGateway(DHSP DHSPMsg, SslStream GWYSSLStream, TcpClient GWYSocket)
        {
            try
            {
                Hex hexHelper = new Hex();
                string sGWYMAC = String.Empty;

                hexHelper.ConvertByteArrayToHexDisplayString(DHSPMsg.GatewayUniqueID, ref sGWYMAC);
                Logging.WriteEventLog(String.Format("Registering Gateway: {0} - {1} ",
                                                    sGWYMAC,
                                                    GWYSocket.Client.RemoteEndPoint.ToString()),
                                                    EventLogEntryType.Information);

                bool bGatewayPrevRegistered = false;
                GWYEngine ExistGWY = null;

                ExistGWY = (GWYEngine)GWYEngines[sGWYMAC];
                if (ExistGWY == null)
                {
                    bGatewayPrevRegistered = false;
                }
                else
                {
                    bGatewayPrevRegistered = true;
                }

                // Is this an ex-comer?
                if (bGatewayPrevRegistered)
                {
                    ExistGWY.GWYConnectCnt++;
                    ExistGWY.GWYCollisionCnt = 0;

                    // process an existing gateway update
                    ExistGWY.GWYPort = ((System.Net.IPEndPoint)GWYSocket.Client.RemoteEndPoint).Port;
                    ExistGWY.GWYIP = System.Net.IPAddress.Parse(((System.Net.IPEndPoint)GWYSocket.Client.RemoteEndPoint).Address.ToString());
                    ExistGWY.GWYID = Convert.ToInt32(DHSPMsg.GatewayID);

                    if (ExistGWY.GWYSSLStream != null)
                    {
                        ExistGWY.GWYSSLStream.Close();
                    }
                    if (ExistGWY.GWYSocket != null)
                    {
                        ExistGWY.GWYSocket.Close();
                    }

                    // Keep track of the created stream
                    ExistGWY.GWYSocket = GWYSocket;
                    ExistGWY.GWYConnectionStatus = eGWYConnectionStatus.ONLINE;
                    ExistGWY.GWYSSLStream = GWYSSLStream;

                    // Stop the Routing and restart
                    ExistGWY.SSLStreamEngineIFObj.StopRouting();
                    ExistGWY.SSLStreamEngineIFObj.StartRouting(GWYSSLStream, GWYSocket, sGWYMAC);

                    ExistGWY.LastDataIn = DateTime.Now;
                    ExistGWY.LastConnect = DateTime.Now;
                    UpdateGatewayEngine(sGWYMAC, ExistGWY);

                    // registration success
                    bGatewayPrevRegistered = true;

                    if (DHSPMsg is uDHSP)
                    {
                        ExistGWY.IsLegacy = false;
                    }
                    else
                    {
                        ExistGWY.IsLegacy = true;
                    }
                }
                else
                {
                    // this is a new comer

                    ExistGWY = new GWYEngine();

                    ExistGWY.GWYConnectCnt = 1;
                    ExistGWY.GWYCollisionCnt = 0;

                    // this is a new comer, create and add to hashtable
                    ExistGWY.GWYPort = ((System.Net.IPEndPoint)GWYSocket.Client.RemoteEndPoint).Port;
                    ExistGWY.GWYIP = System.Net.IPAddress.Parse(((System.Net.IPEndPoint)GWYSocket.Client.RemoteEndPoint).Address.ToString());

                    // Keep track of the created stream and socket
                    ExistGWY.GWYSocket = GWYSocket;
                    ExistGWY.GWYSSLStream = GWYSSLStream;

                    ExistGWY.GWYMAC = DHSPMsg.GatewayUniqueID;
                    ExistGWY.sGWYMAC = sGWYMAC;
                    ExistGWY.GWYConnectionStatus = eGWYConnectionStatus.ONLINE;
                    ExistGWY.LastDataIn = DateTime.Now;
                    ExistGWY.LastConnect = DateTime.Now;
                    ExistGWY.LastDisconnect = DateTime.MinValue;
                    ExistGWY.GWYID = Convert.ToInt32(DHSPMsg.GatewayID);

                    if (DHSPMsg is uDHSP)
                    {
                        ExistGWY.IsLegacy = false;
                    }
                    else
                    {
                        ExistGWY.IsLegacy = true;
                    }

                    // initialize the buffers and such
                    ExistGWY.Initialize();

                    // send the information to the gateway engine
                    AddGatewayEngine(sGWYMAC, ExistGWY);
                }

                // IF the server connection is disabled for test with gateway, then it becomes SIMULATOR Mode in system.
                if (HMS.m_bServerConnectionEnabled)
                {
                    SignalGatewayStatus(DHSPMsg.GatewayUniqueID, eGWYConnectionStatus.ONLINE);

                }

                ExistGWY.Dispose();
                ExistGWY = null;


            }
            catch (Exception e)
            {
                System.Console.WriteLine(e.ToString());
                return false;
            }
            return true;
        }

        /// <summary>
        /// Responsible for signaling the HMS server a change in connection status of a gateway.
        /// </summary>
        /// <param name="GatewayUniqueID">Unique identifier of the Gateway to signal</param>
        /// <param name="GWYStatus">Connection status of the gateway</param>
        /// <returns></returns>
        public bool SignalGatewayStatus(byte[] GatewayUniqueID, eGWYConnectionStatus GWYStatus)
        {
            try
            {
                Hex hexHelper = new Hex();
                string sGWYMAC = String.Empty;

                hexHelper.ConvertByteArrayToHexDisplayString(GatewayUniqueID, ref sGWYMAC);

                byte[] byStatusMsg = null;
                GWYEngine existGWYEngine = (GWYEngine)GWYEngines[sGWYMAC];

                InternalGatewayStatus internalStatus = (InternalGatewayStatus)GWYStatus;
                switch (GWYStatus)
                {
                    case eGWYConnectionStatus.OFFLINE:
                        internalStatus = InternalGatewayStatus.OffLine;
                        break;
                    case eGWYConnectionStatus.ONLINE:
                        internalStatus = InternalGatewayStatus.OnLine;
                        break;
                    case eGWYConnectionStatus.UNKNOWN:
                        internalStatus = InternalGatewayStatus.Unknown;
                        break;
                }

                // Get a Gateway status request message and enqueue to be sent to Server.
                if (!HMS.eComManagerObj.GetRequestInternalStatusMessage(existGWYEngine, internalStatus, ref byStatusMsg))
                {
                    return false;
                }

                // DeSerialize the message to send to the server
                bool bDeSerializeSuccess = false;
                bool bGetMsgResult = false;

                if (!existGWYEngine.IsLegacy)
                {
                    M_uDHSP GWYAdapterNotifyStatus = new M_uDHSP();
                    uDHSP GWYAdapterNotifyMsgObj = GetuDHSPMessage(byStatusMsg, ref bGetMsgResult);

                    bDeSerializeSuccess = GWYAdapterNotifyMsgObj != null && bGetMsgResult;
                    bDeSerializeSuccess = GWYAdapterNotifyStatus.DeSerialize(byStatusMsg, true, HMS._serviceType);
                    if (bDeSerializeSuccess)
                    {
                        HMS.eComManagerObj.EnqueueMessageToServer(GWYAdapterNotifyStatus);
                    }
                }
                else
                {
                    M_XDHSP GWYAdapterNotifyStatus = new M_XDHSP();
                    DHSP GWYAdapterNotifyMsgObj = GetXDHSPMessage(byStatusMsg, ref bGetMsgResult);

                    bDeSerializeSuccess = GWYAdapterNotifyMsgObj != null && bGetMsgResult;
                    bDeSerializeSuccess = GWYAdapterNotifyStatus.DeSerialize(byStatusMsg, true, eWirelessTechnology.ZIGBEE_WIRELESS_TECHNOLOGY);
                    if (bDeSerializeSuccess)
                    {
                        HMS.eComManagerObj.EnqueueMessageToServer(GWYAdapterNotifyStatus);
                    }
                }
                existGWYEngine.Dispose();
                existGWYEngine = null;
            }
            catch (Exception e)
            {
                System.Console.WriteLine(e.ToString());
                return false;
            }
            return true;
        }

        /// <summary>
        /// Responsible for building the delivery status of a message.
        /// </summary>
        /// <param name="msgObj">message whose delivery status needs to be signaled</param>
        /// <param name="MsgDeliveryStatus">new delivery status of the message</param>
        /// <returns></returns>
        public bool SignalDeliveryMessageStatus(DHSP msgObj, eMSGDeliveryStatus MsgDeliveryStatus)
        {
            try
            {
                byte[] GatewayUniqueID = msgObj.GatewayUniqueID;
                uint msgId = msgObj.TransactionID;

                if (MsgDeliveryStatus != eMSGDeliveryStatus.UNKNOWN)
                {
                    if ((msgObj is uDHSP && ((uDHSP)msgObj).MessageClass == eMultiSegmentMessageClass.UNDEFINDED) ||
                        (msgObj is XDHSP && ((XDHSP)msgObj).MessageClass == eLegacyMessageClass.TransactionResponse))
                    {
                        M_XDHSP GatewayMsgStatus = new M_XDHSP(eLegacyMessageClass.MessageDeliveryStatus);
                        XDHSP_MessageDeliveryStatus GWYStatus = (XDHSP_MessageDeliveryStatus)
                                                                 GatewayMsgStatus.GetMessage();


                        Hex hexhelper = new Hex();
                        string sGatewayMAC = string.Empty;

                        hexhelper.ConvertByteArrayToHexDisplayString(GatewayUniqueID, ref sGatewayMAC);

                        GWYEngine _GWYEngine = (GWYEngine)GWYEngines[sGatewayMAC];

                        //Set Proper Gateway ID and Uniqueid.
                        GWYStatus.GatewayUniqueID[0] = GatewayUniqueID[0];
                        GWYStatus.GatewayUniqueID[1] = GatewayUniqueID[1];
                        GWYStatus.GatewayUniqueID[2] = GatewayUniqueID[2];
                        GWYStatus.GatewayUniqueID[3] = GatewayUniqueID[3];
                        GWYStatus.GatewayUniqueID[4] = GatewayUniqueID[4];
                        GWYStatus.GatewayUniqueID[5] = GatewayUniqueID[5];

                        GWYStatus.GatewayID = (ushort)_GWYEngine.GWYID;
                        GWYStatus.TransactionID = msgId;


                        switch (MsgDeliveryStatus)
                        {
                            case eMSGDeliveryStatus.MSG_DELIVERY_SUCCESSFUL:
                                GWYStatus.DeliveryStatus = XDHSP_MessageDeliveryStatus.eDeliveryStatus.DELIVEREDTOHUB;
                                break;
                            case eMSGDeliveryStatus.MSG_DELIVERY_FAILED_HUB_OFFLINE:
                                GWYStatus.DeliveryStatus = XDHSP_MessageDeliveryStatus.eDeliveryStatus.HUB_OFFLINE;
                                break;
                            case eMSGDeliveryStatus.MSG_DELIVERY_FAILED_EXPIRED:
                                GWYStatus.DeliveryStatus = XDHSP_MessageDeliveryStatus.eDeliveryStatus.MSG_EXPIRED;
                                break;
                            case eMSGDeliveryStatus.MSG_DELIVERY_FAILED_MSGACK_FAILED:
                                GWYStatus.DeliveryStatus = XDHSP_MessageDeliveryStatus.eDeliveryStatus.MSG_ACKFAILED;
                                break;
                            case eMSGDeliveryStatus.UNKNOWN:
                                GWYStatus.DeliveryStatus = XDHSP_MessageDeliveryStatus.eDeliveryStatus.UNDEFINED;
                                break;

                            default:
                                break;
                        }

                        // We need to make sure that the message Gets through.
                        GWYStatus.Priority = 255;

                        EnqueueMessageToServer(GatewayMsgStatus);

                        _GWYEngine.Dispose();
                        _GWYEngine = null;
                    }
                }

            }
            catch (Exception e)
            {
                System.Console.WriteLine(e.ToString());
                return false;
            }
            return true;
        }

        /// <summary>
        /// Responsible for retrieving the gateway unique identifier and returning a gateway
        /// engine object if the gateway is found.  It will return the found engine object via 
        /// parameters and a valid boolean response.  Upon failure, it will return false 
        /// with a null engine object.
        /// </summary>
        /// <param name="sGatewayMAC">Unique identifier of the Gateway to find</param>
        /// <param name="GWYEngineObj">GWYEngine object of Gateway</param>
        /// <returns>boolean result of true if success or false upon failure</returns>
        public bool GetGatewayInfo(string sGatewayMAC, ref GWYEngine GWYEngineObj)
        {
            try
            {
                GWYEngineObj = ((GWYEngine)GWYEngines[sGatewayMAC]);

                if (GWYEngineObj == null)
                {
                    return false;
                }
            }
            catch (Exception e)
            {
                System.Console.WriteLine(e.ToString());
                return false;
            }
            return true;
        }

        /// <summary>
        /// Responsible for sending a message to the destination gateway
        /// </summary>
        /// <param name="sGatewayMAC">MAC address of the Gateway to receive the message</param>
        /// <param name="oMsg">M_DHSP message to send to the gateway</param>
        /// <returns>boolean result of true if success or false upon failure</returns>
        public bool SendToGatewayFromThreadPool(string sGatewayMAC, M_DHSP oMsg)
        {
            try
            {
                GWYEngine GWYEngineObj = null;

                try
                {
                    GWYEngineObj = ((GWYEngine)GWYEngines[sGatewayMAC]);
                }
                catch (Exception e)
                {
                    System.Console.WriteLine(e.ToString());
                    throw;
                }

                if (GWYEngineObj != null)
                {
                    // Send the gateway a command
                    if (GWYEngineObj.GWYSSLStream != null)
                    {
                        GWYEngineObj.SSLStreamEngineIFObj.StreamMessageToGatewayMultiSegment((M_uDHSP)oMsg);
                    }
                    else
                    {
                        if (GWYEngineObj.GWYIP == System.Net.IPAddress.None)
                        {
                            UpdateGatewayReadyToHandshake(sGatewayMAC);
                            this.USBObj.SendMessageToUSBGateway((M_XDHSP)oMsg, false);
                        }
                        else
                        {
                            GWYEngineObj.SSLStreamEngineIFObj.StreamMessageToGatewayLegacy((M_XDHSP)oMsg);
                        }

                    }
                }
                return true;

            }
            catch (Exception e)
            {
                System.Console.WriteLine(e.ToString());
                throw;
            }
        }

        /// <summary>
        /// Responsible for updating the LastDataIn property for a gateway
        /// </summary>
        /// <param name="DHSPMsg">DHSP message object containing information about gateway</param>
        /// <returns>boolean result of true if success or false upon failure</returns>
        public bool UpdateGatewayLastDataIn(DHSP DHSPMsg, string sSource)
        {
            GWYEngine GWYEngineObj = new GWYEngine();
            string sGatewayMAC = String.Empty;

            try
            {
                Hex hexhelper = new Hex();
                hexhelper.ConvertByteArrayToHexDisplayString(DHSPMsg.GatewayUniqueID, ref sGatewayMAC);

                GWYEngineObj = ((GWYEngine)GWYEngines[sGatewayMAC]);
                GWYEngineObj.LastDataIn = DateTime.Now;

                if (DHSPMsg is uDHSP)
                {
                    // When you receive uDHSP_GatewayRouterStatus, update Communication Manager's ZigBeeChannel property.
                    switch (((uDHSP)DHSPMsg).MessageClass)
                    {
                        case eMultiSegmentMessageClass.Gateway_Status:
                            uDHSP_GatewayRouterStatus status = (uDHSP_GatewayRouterStatus)DHSPMsg;
                            GWYEngineObj.ZigbeeChannel = status.ZigBeeChannel;
                            //I only want Standard gw's status
                            if (DHSPMsg.DeviceType == eDeviceTypes.Gateway)
                            {
                                uDHSP_GatewayRouterStatus _uDHSP_GWStatus = (uDHSP_GatewayRouterStatus)DHSPMsg;
                                IList<uDHSP_GatewayRouterStatus.ControllerStatusInfo> statusInfo = _uDHSP_GWStatus.GetControllerList();
                                uDHSP_GatewayRouterStatus.ControllerStatusInfo detailInfo = statusInfo[0];
                            }
                            break;
                        default:
                            break;
                    }
                }
                else
                {
                    switch (((XDHSP)DHSPMsg).MessageClass)
                    {
                        case eLegacyMessageClass.GatewayRouterStatus:
                        case eLegacyMessageClass.TransactionResponse:
                        case eLegacyMessageClass.MiscellaneousRequest:
                            break;

                        case eLegacyMessageClass.GatewayRouterIdentification:    //This is the status sent over USB
                            XDHSP_GatewayRouterIdentification status_ident = (XDHSP_GatewayRouterIdentification)DHSPMsg;
                            GWYEngineObj.ZigbeeChannel = status_ident.ZigbeeChannel;
                            break;

                        default:
                            break;
                    }

                    //I only want Standard gw's status
                    if (DHSPMsg.DeviceType == eDeviceTypes.Gateway)
                    {
                        XDHSP_GatewayRouterStatus _XDHSP_GWStatus = (XDHSP_GatewayRouterStatus)DHSPMsg;
                        IList<XDHSP_GatewayRouterStatus.ControllerStatusInfo> statusInfo = _XDHSP_GWStatus.GetControllerList();
                        XDHSP_GatewayRouterStatus.ControllerStatusInfo detailInfo = statusInfo[0];

                        // update join status to Communication Manager's gatewayZigbeeStatus property.
                        if ((((byte)detailInfo.m_ZigBeeState & (byte)XDHSP_GatewayRouterStatus.eZigBeeState.EnableJoin) ==
                                                                (byte)XDHSP_GatewayRouterStatus.eZigBeeState.EnableJoin))
                        {
                            GWYEngineObj.GWYZigbeeStatus = eGWYZigbeeStatus.JOIN_ON;
                        }
                        else
                        {
                            GWYEngineObj.GWYZigbeeStatus = eGWYZigbeeStatus.JOIN_OFF;
                        }

                        GWYEngineObj.LOCKCnt = string.Format("{0}/{1}", detailInfo.m_TotalLockCount, detailInfo.m_LockCount);
                    }
                }

                UpdateGatewayEngine(sGatewayMAC, GWYEngineObj);
                return true;
            }
            catch (Exception e)
            {
                System.Console.WriteLine(e.ToString());
                return false;
            }

        }

        /// <summary>
        /// Responsible for updating the LastDataOut property for a gateway
        /// </summary>
        /// <param name="sGatewayMAC">Unique identifier of the Gateway to update</param>
        /// <returns>boolean result of true if success or false upon failure</returns>
        public bool UpdateGatewayLastDataOut(string sGatewayMAC, DHSP eDHSPMsg)
        {
            try
            {
                GWYEngine GWYEngineObj = ((GWYEngine)GWYEngines[sGatewayMAC]);

                if (GWYEngineObj.GWYConnectionStatus != eGWYConnectionStatus.ONLINE)
                {
                    SignalGatewayStatus(GWYEngineObj.GWYMAC, eGWYConnectionStatus.ONLINE);
                }
                GWYEngineObj.GWYConnectionStatus = eGWYConnectionStatus.ONLINE;

                GWYEngineObj.LastDataOut = DateTime.Now;

                UpdateGatewayEngine(sGatewayMAC, GWYEngineObj);
                return true;
            }
            catch (Exception e)
            {
                System.Console.WriteLine(e.ToString());
                return false;
            }

        }

        /// <summary>
        /// Responsible for storing the gateway engine again in the table
        /// before a message is handed over to the USB gateway.
        /// </summary>
        /// <param name="sGatewayMAC">Unique identifier of the Gateway to update</param>
        /// <returns>boolean result of true if success or false upon failure</returns>
        public bool UpdateGatewayReadyToHandshake(string sGatewayMAC)
        {

            try
            {
                GWYEngine GWYEngineObj = ((GWYEngine)GWYEngines[sGatewayMAC]);

                UpdateGatewayEngine(sGatewayMAC, GWYEngineObj);
                return true;
            }
            catch (Exception e)
            {
                System.Console.WriteLine(e.ToString());
                return false;
            }
        }

        /// <summary>
        /// Responsible for updating the Collision Count property of a gateway engine
        /// </summary>
        /// <param name="sGatewayMAC">Unique identifier of the Gateway to update</param>
        /// <param name="CollisionCnt">New collision count of the gateway engine</param>
        /// <returns>boolean result of true if success or false upon failure</returns>
        public bool UpdateGatewayCollisionCnt(string sGatewayMAC, uint CollisionCnt)
        {
            try
            {
                GWYEngine GWYEngineObj = ((GWYEngine)GWYEngines[sGatewayMAC]);

                GWYEngineObj.GWYCollisionCnt = CollisionCnt;

                UpdateGatewayEngine(sGatewayMAC, GWYEngineObj);
                return true;
            }
            catch (Exception e)
            {
                System.Console.WriteLine(e.ToString());
                return false;
            }

        }

        /// <summary>
        /// Responsible for update the status of a gateway.  This can refer to a gateway going
        /// offline to sending information across the HMS system about unlock logs, unauthorized
        /// unlock attempts or base locked upon error.
        /// </summary>
        /// <param name="sGatewayMAC">Unique identifier of the Gateway to update</param>
        /// <param name="GWYStatus">Status of the gateway connection</param>
        /// <returns>boolean result of true if success or false upon failure</returns>
        public bool UpdateGatewayStatus(string sGatewayMAC, eGWYConnectionStatus GWYStatus)
        {
            try
            {
                GWYEngine GWYEngineObj = ((GWYEngine)GWYEngines[sGatewayMAC]);

                if (GWYStatus != GWYEngineObj.GWYConnectionStatus)
                {
                    SignalGatewayStatus(GWYEngineObj.GWYMAC, GWYStatus);
                }
                GWYEngineObj.GWYConnectionStatus = GWYStatus;

                UpdateGatewayEngine(sGatewayMAC, GWYEngineObj);
                return true;
            }
            catch (Exception e)
            {
                System.Console.WriteLine(e.ToString());
                return false;
            }
        }

        /// <summary>
        /// Responsible for checking a message bound to the HMS server against the waiting gateway threads.
        /// </summary>
        /// <param name="PQObj">M_DHSP object containing information to be sent to the HMS server</param>
        /// <param name="iPriority">priority of the message to be sent</param>
        /// <returns>boolean result of true if no exception is thrown</returns>
        public bool EnqueueMessageToServer(M_DHSP PQObj, int iPriority)
        {
            try
            {
                bCheckIsHubReady(PQObj);
            }
            catch (Exception e)
            {
                System.Console.WriteLine(e.ToString());
                return false;
            }
            return true;
        }

        /// <summary>
        /// Responsible for enqueueing the message into the server's message queue
        /// </summary>
        /// <param name="msg">M_DHSP object containing information to be sent to the HMS server</param>
        /// <returns>boolean</returns>
        public bool EnqueueMessageToServer(M_DHSP msg)
        {
            try
            {
                bCheckIsHubReady(msg);
                
                _commandsToServerQueue.Enqueue(msg.GetMessage().Priority, msg);

            }
            catch (Exception e)
            {
                System.Console.WriteLine(e.ToString());
                return false;
            }
            return true;
        }

        public bool bCheckIsHubReady(M_DHSP PQObj)
        {
            DHSP dhspMsg = PQObj.GetMessage();

            //If it is miscellaneous request messages without status, set thread to go back to top of the loop.
            if (dhspMsg is XDHSP && ((XDHSP)dhspMsg).MessageClass == (eLegacyMessageClass.MiscellaneousRequest))
            {
                XDHSP_MiscellaneousRequest status = (XDHSP_MiscellaneousRequest)dhspMsg;

                for (int i = 0; i < CThreadPoolManager.ThreadPoolList.Count; i++)
                {
                    if (CThreadPoolManager.ThreadPoolList[i].m_NodeUniqueID == BitConverter.ToString(status.GatewayUniqueID).Replace("-", string.Empty) &&
                                                                                !status.IsLockBusyProg &&
                                                                                !CThreadPoolManager.ThreadPoolList[i].WaitMsgInQueue.IsSet)
                    {
                        //Message from the gateway thread pool. Store the thread in the list.
                        CThreadPoolManager.ThreadPoolList[i].WaitMsgInQueue.Set();
                    }
                }
            }
            //If it is uDHSP GatewayRequest messages without status, set thread to go back to top of the loop.
            else if (dhspMsg is uDHSP && ((uDHSP)dhspMsg).MessageClass == eMultiSegmentMessageClass.Gateway_Request)
            {
                uDHSP_GatewayRequest statusPing = (uDHSP_GatewayRequest)dhspMsg;

                for (int i = 0; i < CThreadPoolManager.ThreadPoolList.Count; i++)
                {
                    if (CThreadPoolManager.ThreadPoolList[i].m_NodeUniqueID == BitConverter.ToString(statusPing.GatewayUniqueID).Replace("-", string.Empty) &&
                                                                                !CThreadPoolManager.ThreadPoolList[i].WaitMsgInQueue.IsSet)
                    {
                        //Message from the gateway thread pool. Store the thread in the list.
                        CThreadPoolManager.ThreadPoolList[i].WaitMsgInQueue.Set();
                    }
                }
            }
            return true;

        }

        /// <summary>
        /// Responsible for building a Notify signal to the server
        /// </summary>
        /// <param name="TransactionID">Transaction ID of the notify</param>
        /// <param name="NotifyTypeVal">Notify Type of the transaction</param>
        /// <param name="TransStatus">Transaction Status of the transaction</param>
        /// <param name="iPriority">priority of the notify to be sent</param>
        /// <returns>boolean result of true if it is built properly or false upon failure</returns>
        public bool EnqueueNotifyToServer(uint TransactionID, eNotifyType NotifyTypeVal, eTransactionStatus TransStatus, int iPriority)
        {
            try
            {
                CNotifyMsg NotifyOneObj = new CNotifyMsg();

                NotifyOneObj.NotifyType = NotifyTypeVal;
                NotifyOneObj.TransactionID = TransactionID;
                NotifyOneObj.TransactionStatus = TransStatus;

                NotifyOneObj = null;

            }
            catch (Exception e)
            {
                System.Console.WriteLine(e.ToString());
                return false;
            }
            return true;
        }

        /// <summary>
        /// Responsible for enqueueing a new message to the specified destination gateway
        /// </summary>
        /// <param name="PQueueMsg">M_DHSP object containing information to be sent to the requested gateway</param>
        /// <param name="sErrMsg">error message</param>
        /// <returns>boolean results of true upon success or false upon failure</returns>
        public bool EnqueueMessageToGateway(M_DHSP PQueueMsg, ref string sErrMsg)
        {
            try
            {
                ConsumerOfMessageFromServer(PQueueMsg);
                return true;
            }
            catch (Exception e)
            {
                System.Console.WriteLine(e.ToString());
                return false;
            }
        }

        /// <summary>
        /// Responsible for reporting to the HMS server all gateway communication statuses.  
        /// Usually performed in the beginning of communication process.
        /// </summary>
        /// <returns></returns>
        public bool ReportAllGatewayConnectionStatusToServer()
        {
            try
            {
                GWYEngine GWYEngineObj = null;

                foreach (DictionaryEntry item in GWYEngines)
                {
                    GWYEngineObj = ((GWYEngine)item.Value);

                    SignalGatewayStatus(GWYEngineObj.GWYMAC, GWYEngineObj.GWYConnectionStatus);
                }
                GWYEngineObj.Dispose();
                GWYEngineObj = null;
            }
            catch (Exception e)
            {
                System.Console.WriteLine(e.ToString());
            }

            return true;
        }

        /// <summary>
        /// Responsible for retrieving a gateway by unique identifier.  Returns a
        /// null GWYEngine object if gateway is not found.
        /// </summary>
        /// <param name="GatewayUniqueID">Unique identifier of the Gateway to retrieve</param>
        /// <returns>GWYEngine object related to the gateway</returns>
        public GWYEngine FindGateway(byte[] GatewayUniqueID)
        {
            Hex hexhelper = new Hex();
            string sGatewayMAC = string.Empty;

            hexhelper.ConvertByteArrayToHexDisplayString(GatewayUniqueID, ref sGatewayMAC);

            GWYEngine GWYEngineObj = ((GWYEngine)GWYEngines[sGatewayMAC]);

            return GWYEngineObj;
        }

        /// <summary>
        /// Responsible for consuming messages between the server and message queues traveling
        /// to the gateway.
        /// </summary>
        /// <param name="anObj">Object containing the message to be sent to the gateway</param>
        public void ConsumerOfMessageFromServer(M_DHSP anObj)
        {
            try
            {
                // [1] You need to find the Gateway Object and stream it across
                DHSP DHSPObj = anObj.GetMessage();
                Hex hexhelper = new Hex();
                string sGatewayMAC = string.Empty;

                hexhelper.ConvertByteArrayToHexDisplayString(DHSPObj.GatewayUniqueID, ref sGatewayMAC);

                GWYEngine GWYEngineObj = new GWYEngine();
                if (!GetGatewayInfo(sGatewayMAC, ref GWYEngineObj))
                {
                    // GWY is not communicating.
                    Logging.WriteEventLog(string.Format("Command for Gateway with MAC {0} is currently not communicating.", sGatewayMAC), EventLogEntryType.Information);
                    return;
                }
                else
                {
                    // May be we can set to consume if lock control messages.
                    if (DHSPObj is XDHSP && ((XDHSP)DHSPObj).MessageClass == (eLegacyMessageClass.LockControl))
                    {
                        //Lock control message. Setting wait event...
                        XDHSP_LockControl statusLockCtl = (XDHSP_LockControl)DHSPObj;
                        for (int i = 0; i < CThreadPoolManager.ThreadPoolList.Count; i++)
                        {
                            if (CThreadPoolManager.ThreadPoolList[i].m_NodeUniqueID == BitConverter.ToString(statusLockCtl.GatewayUniqueID).Replace("-", string.Empty) &&
                                                                                    !CThreadPoolManager.ThreadPoolList[i].WaitMsgInQueue.IsSet)
                            {
                                //Message from the gateway thread pool. Store the thread in the list.
                                CThreadPoolManager.ThreadPoolList[i].WaitMsgInQueue.Set();
                            }
                        }
                    }
                }

                bool bSuccess;
                //Succes of Thread search....
                bSuccess = ThreadPoolManagerObj.EnqueueMessageToThreadPool(anObj, sGatewayMAC);
            }
            catch (Exception e)
            {
                System.Console.WriteLine(e.ToString());
            }
        }
        // Legacy Support
        public bool IsUSBGatewayRegistered(ref GWYEngine GWYEngineInfo)
        {
            try
            {
                foreach (DictionaryEntry item in GWYEngines)
                {
                    GWYEngine GWYEngineObj = ((GWYEngine)item.Value);
                    if (GWYEngineObj.GWYIP == System.Net.IPAddress.None)
                    {
                        GWYEngineInfo = GWYEngineObj;
                        return true;
                    }
                }
                return false;
            }
            catch (Exception e)
            {
                Logging.WriteEventLog(String.Format("IsGatewayRegistered:{0}{1}",
                  System.Environment.NewLine,
                  e.ToString()), System.Diagnostics.EventLogEntryType.Error);
                return false;
            }
        }

        // Legacy Support
        public bool RegisterGatewayUSB(XDHSP XDHSPMsg)
        {
            try
            {
                Hex hexHelper = new Hex();
                string sGWYMAC = String.Empty;

                hexHelper.ConvertByteArrayToHexDisplayString(((DHSP)XDHSPMsg).GatewayUniqueID, ref sGWYMAC);

                if (((DHSP)XDHSPMsg).GatewayID == 0)
                {
                    return false;
                }
                Logging.WriteEventLog(String.Format("Registering Gateway: {0} - USB ", sGWYMAC), EventLogEntryType.Information);
                bool bGatewayPrevRegistered = false;
                GWYEngine ExistGWY = null;

                foreach (DictionaryEntry item in GWYEngines)
                {
                    ExistGWY = ((GWYEngine)item.Value);
                    if (ExistGWY.GWYIP == System.Net.IPAddress.None)
                    {
                        ExistGWY.GWYIP = System.Net.IPAddress.None;
                        ExistGWY.GWYStatus = eGWYStatus.ONLINE;
                        ExistGWY.GWYSocket = null;
                        ExistGWY.LastCommunication = DateTime.Now;
                        ExistGWY.LastConnect = DateTime.Now;
                        ExistGWY.GWYID = ((DHSP)XDHSPMsg).GatewayID;
                        GWYEngines[item.Key] = ExistGWY;
                        bGatewayPrevRegistered = true;
                        break;
                    }
                }

                // Is this an ex-comer?
                if (!bGatewayPrevRegistered)
                {
                    // this is a new comer
                    ExistGWY = new GWYEngine();

                    ExistGWY.GWYID = ((DHSP)XDHSPMsg).GatewayID;
                    ExistGWY.GWYIP = System.Net.IPAddress.None;
                    ExistGWY.GWYSocket = null;
                    ExistGWY.GWYMAC = ((DHSP)XDHSPMsg).GatewayUniqueID;
                    ExistGWY.sGWYMAC = sGWYMAC;
                    ExistGWY.GWYStatus = eGWYStatus.ONLINE;
                    ExistGWY.LastCommunication = DateTime.Now;
                    ExistGWY.LastConnect = DateTime.Now;
                    ExistGWY.LastDisconnect = DateTime.MinValue;

                    // initialize the buffers and such
                    ExistGWY.Initialize();

                    // send the information to the gateway engine
                    GWYEngines.Add(sGWYMAC, ExistGWY);
                }

                ExistGWY.Dispose();
                ExistGWY = null;


            }
            catch (Exception e)
            {
                Logging.WriteEventLog(String.Format("RegisterGateway:{0}{1}",
                   System.Environment.NewLine,
                   e.ToString()), System.Diagnostics.EventLogEntryType.Error);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Converts a data stream received from a compatible zigbee-only gateway,
        /// into an XDHSP object type (an uDHSP one where it parses only as multi-segment).
        /// </summary>
        /// <param name="FullStreamFromGateway">Byte array of data from the gateway</param>
        /// <param name="bGetXDHSPResult">Result of the conversion to be reported</param>
        /// <returns>XDHSP or uDHSP object that was built</returns>
        public DHSP GetXDHSPMessage(byte[] FullStreamFromGateway, ref bool bGetXDHSPResult)
        {
            try
            {
                M_XDHSP XDHSPZigBee = new M_XDHSP();

                // Check if Zigbee Message Deserializ is OK.
                bool bMsgSerializeResult = XDHSPZigBee.DeSerialize(FullStreamFromGateway, 
                                                HMS.m_bEnableEncryptionLegacy, eWirelessTechnology.ZIGBEE_WIRELESS_TECHNOLOGY);
                if (!bMsgSerializeResult)
                {
                    bMsgSerializeResult = XDHSPZigBee.DeSerialize(FullStreamFromGateway, 
                                            !HMS.m_bEnableEncryptionLegacy, eWirelessTechnology.ZIGBEE_WIRELESS_TECHNOLOGY);
                }

                if (!bMsgSerializeResult)
                {
                    M_uDHSP uDHSPZigBee = new M_uDHSP();
                    bMsgSerializeResult = uDHSPZigBee.DeSerialize(FullStreamFromGateway, HMS._serviceType);
                    if (bMsgSerializeResult)
                    {
                        bGetXDHSPResult = true;
                        return uDHSPZigBee.GetMessage();
                    }
                }

                bGetXDHSPResult = bMsgSerializeResult;

                return XDHSPZigBee.GetMessage();
            }
            catch (Exception e)
            {
                System.Console.WriteLine(e.ToString());
                return null;
            }
        }

        /// <summary>
        /// Converts a data stream received from a next-gen zigbee-WLC gateway,
        /// into an uDHSP object type.
        /// </summary>
        /// <param name="FullStreamFromGateway">Byte array of data from the gateway</param>
        /// <param name="bGetXDHSPResult">Result of the conversion to be reported</param>
        /// <returns>uDHSP object that was built</returns>
        public uDHSP GetuDHSPMessage(byte[] FullStreamFromGateway, ref bool bGetXDHSPResult)
        {
            try
            {
                M_uDHSP uDHSPMessage = new M_uDHSP();
                bool bMsgSerializeResult = uDHSPMessage.DeSerialize(FullStreamFromGateway, HMS._serviceType);

                bGetXDHSPResult = bMsgSerializeResult;

                return uDHSPMessage.GetMessage();
            }
            catch (Exception e)
            {
                System.Console.WriteLine(e.ToString());
                return null;
            }
        }

        /// <summary>
        /// Responsible for converting a gateway messages between it's internal packaging
        /// and the system wide default objects.
        /// </summary>
        /// <param name="gateway">Gateway engine that contains the gateway information</param>
        /// <param name="eStatus">enum status message to convert to an internal binary message</param>
        /// <param name="bMessage">byte array output of the conversion</param>
        /// <returns>boolean result of true if success or false upon failure</returns>
        public bool GetRequestInternalStatusMessage(GWYEngine gateway, InternalGatewayStatus eStatus, ref byte[] bMessage)
        {
            try
            {
                if (!gateway.IsLegacy)
                {
                    M_uDHSP GWSprayMsg = new M_uDHSP(eMultiSegmentMessageClass.Gateway_Status,
                                                    HMS._serviceType);

                    uDHSP_GatewayRouterStatus Status = (uDHSP_GatewayRouterStatus)
                                                        GWSprayMsg.GetMessage();

                    Status.ClientTransactionID = 0;
                    Status.ClientTransactionStatus = eTransactionStatus.Pending;
                    Status.DetailEventID = eWirelessCommandType.None;
                    Status.DeviceID = 0;
                    Status.DeviceType = eDeviceTypes.None;
                    Status.GatewayID = (ushort)gateway.GWYID;
                    Status.GatewayUniqueID = gateway.GWYMAC;
                    Status.MessageTime = DateTime.Now;
                    Status.MessageExpiry = 0xFF;
                    Status.OperatorName = "Discover";
                    Status.Priority = 0;
                    Status.TransactionID = 0;
                    Status.TransactionStatus = eTransactionStatus.Pending;

                    bMessage = GWSprayMsg.Serialize();
                }
                else
                {
                    M_XDHSP GWSprayMsg = new M_XDHSP(eLegacyMessageClass.MiscellaneousRequest);
                    XDHSP_MiscellaneousRequest Status = (XDHSP_MiscellaneousRequest)
                                                        GWSprayMsg.GetMessage();

                    Status.ClientTransactionID = 0;
                    if (Equals(eStatus, InternalGatewayStatus.OffLine))
                    {
                        Status.MiscellaneousRequestAttributes = XDHSP_MiscellaneousRequest.eMiscellaneousRequestAttributes.ESGIP_HUB_MISC_INTERNAL_GATEWAY_OFFLINE;
                        Status.ClientTransactionID = InternalClientTransID;
                    }

                    if (Equals(eStatus, InternalGatewayStatus.OnLine))
                    {
                        Status.MiscellaneousRequestAttributes = XDHSP_MiscellaneousRequest.eMiscellaneousRequestAttributes.ESGIP_HUB_MISC_INTERNAL_GATEWAY_ONLINE;
                        Status.ClientTransactionID = InternalClientTransID;
                    }
                    Status.ClientTransactionStatus = eTransactionStatus.Pending;
                    Status.DetailEventID = eWirelessCommandType.None;
                    Status.DeviceID = 0;
                    Status.DeviceType = eDeviceTypes.None;
                    Status.GatewayID = (ushort)gateway.GWYID;
                    Status.GatewayUniqueID = gateway.GWYMAC;
                    Status.MessageTime = DateTime.Now;
                    Status.MessageTTL = 0xFF;
                    Status.OperatorName = "Discover";
                    Status.Priority = 0;
                    Status.TransactionID = 0;
                    Status.TransactionStatus = eTransactionStatus.Pending;

                    bMessage = GWSprayMsg.Serialize(HMS.m_bEnableEncryptionLegacy);
                }
                    return true;
            }
            catch (Exception e)
            {
                System.Console.WriteLine(e.ToString());
                return false;
            }
        }

        #endregion
    }
}
