/*
 * Holds serializable records for transaction notifications and firmware update progress, plus
 * GWYEngine, which keeps the state of one gateway: its TCP socket and SSL stream, address, MAC,
 * counters, timestamps and Zigbee settings. Initialize passes the stream, socket and MAC string to
 * the SSL stream interface object to start routing, then resets the queue-count log. Dispose stops
 * that routing, so GWYSSLStream, GWYSocket and sGWYMAC must be set before Initialize runs.
 */
using System;
using System.Collections;
using System.Net.Sockets;
using System.Net.Security;
using EVVETIA;
using EVVETIA.Wireless.BLayer.WirelessTools;
using System.Net;
using System.Windows.Forms;

namespace lorraNo
{
    [Serializable]
    public class CNotifyMsg
    {
        public uint TransactionID;

        /// <summary>
        /// Stays UNKNOWN until a sender assigns a real type.
        /// </summary>
        public eNotifyType NotifyType = eNotifyType.UNKNOWN;
        public eTransactionStatus TransactionStatus;
    }

    [Serializable]
    public class CFWUpdateProgressInfo
    {
        public uint TransactionID;
        public eFirmwareUpdateState FWUpdateState = eFirmwareUpdateState.FWUPDATESTATE_UNKNOWN;
        public Boolean bCompleted;
        public Boolean bSuccess;
    }

    [Serializable]
    public class GWYEngine
    {
        public eGWYCommStatus GWYCommStatus;
        public eGWYStatus GWYStatus = eGWYStatus.OFFLINE;
        public object objLogHandshakingToFileSyncAccess;
        public uint GWYConnectCnt;
        public uint GWYCollisionCnt;
        public CSSLStreamIF SSLStreamEngineIFObj = new CSSLStreamIF();

        public DateTime LastCommunication = DateTime.MinValue;

        public eGWYConnectionStatus GWYConnectionStatus = eGWYConnectionStatus.UNKNOWN;
        public eGWYZigbeeStatus GWYZigbeeStatus = eGWYZigbeeStatus.UNKNOWN;

        public string LOCKCnt = "N/A";

        public TcpClient GWYSocket;
        public SslStream GWYSSLStream;
        public System.Net.IPAddress GWYIP = System.Net.IPAddress.None;
        public int GWYPort;
        public int GWYID;
        /// <summary>
        /// Six bytes, the length of a MAC address; sGWYMAC holds the string form that Initialize
        /// uses.
        /// </summary>
        public byte[] GWYMAC = new byte[6];
        public String sGWYMAC = String.Empty;
        public bool bRoutingActive;
        public ArrayList QueueCntLog = new ArrayList();
        public Boolean IsLegacy = true;
        public System.DateTime LastConnect = System.DateTime.MinValue;
        public System.DateTime LastDisconnect = System.DateTime.MinValue;
        public System.DateTime LastDataIn = System.DateTime.MinValue;
        public System.DateTime LastDataOut = System.DateTime.MinValue;
        public int QueueCntPeak;

        public bool GatewayBusy;

        private byte[] _XPANID = new byte[8];		//64bit address
        public byte[] XPANID
        {
            get
            {
                return _XPANID;
            }
            set
            {
                // Compares array references, not contents, so a new array with the same bytes
                // still replaces the stored one.
                if (value != _XPANID)
                {
                    _XPANID = value;
                }
            }
        }
        public byte ZigbeeChannel;

        public void Initialize()
        {
            SSLStreamEngineIFObj.StartRouting(GWYSSLStream, GWYSocket, sGWYMAC);
            // The MAC string object becomes the lock object for handshake logging.
            objLogHandshakingToFileSyncAccess = sGWYMAC;
            // Reserves room for 1000 entries, then empties the log and zeroes the peak so counting
            // starts fresh.
            this.QueueCntLog.Capacity = 1000;
            this.QueueCntLog.Clear();
            this.QueueCntPeak = 0;
        }
        public void Dispose()
        {
            // Stops the routing begun in Initialize; the socket and stream fields are left
            // unchanged.
            SSLStreamEngineIFObj.StopRouting();
        }
    }
}
