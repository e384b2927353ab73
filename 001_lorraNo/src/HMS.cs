using EVVETIA.Wireless.BLayer.WirelessTools;
using Multi_SegmentRESTLibrary;
using System;
using System.ComponentModel;
using System.Configuration;
using System.Diagnostics;
using System.ServiceModel;
using System.ServiceProcess;
using System.Threading;
using System.Timers;
using System.Windows.Forms;

namespace lorraNo
{
    public class HMS : ServiceBase
    {
        public static string sServiceName = string.Empty;
        public static eWirelessTechnology _serviceType = eWirelessTechnology.EPlex;


        #region Service Control block
        public static ComManager eComManagerObj = new ComManager();
        public static bool bEnableIncrementalCollisionTimeout = true;
        public static bool m_GatewayConnectionEnabled = false;
        public static bool m_bEnableEncryptionLegacy = true;
        public static bool m_bEnableEncryptionMultiSegment = false;
        public static bool m_bServerConnectionEnabled = false;  // set to true when server connection is active
        public static int m_iMSGIOTraceLevel = 0; // default is off
        // Allow 10 retry attempts by default for USB communication
        public static int m_iUSBCommissioningRetryAttempts = 10;
        // Allow 1 second to wait for Handshaking for the USB commissioning process
        public static int m_iUSBCommissioningWaitHandshakingSecs = 1;
        public static int _multiSegmentGatewayPort = 28002;  // Default port if not specified in config
        public static int _legacyGatewayPort = 27702;        // Default port if not specified in config
        public static int m_iIPReceiveTimeout = 30000; // Read/write timeout. Default is 30 seconds.  
        public static string _hostComputerIP = "127.0.0.1";  // Localhost by default
        public static string _externalServiceIP = "127.0.0.1";
        public static int _externalServiceCommunicationPort = 6000;  // Port 6000 by default
        #endregion
        #region COM_MGMT variables
        public static bool m_bEnableRetry = true;
        public static uint m_RetryMinSeconds = 0; // Retry min exponential backoff on timeout detection 
        public static uint m_RetryMaxSeconds = 1; // Retry max exponential backoff on timeout detection  
        public static uint m_RetryExpirySeconds = 3600; // Message Expiration Window 
        public static int m_iThreadPoolLimit = 300;
        #endregion

        public static bool m_bEnableDebugInfoToEMon = true;  // Default value is 1 (true)

        private const string EPLEXServerLockFile = "/tmp/EPLEXServer.exe.lock";

        private ServiceHost oServiceHost;
        private System.ComponentModel.IContainer components = null;
        private System.Timers.Timer CheckServerStarted = new System.Timers.Timer();


        public HMS()
        {
            InitializeComponent();
        }

        protected override void OnStart(string[] args)
        {
            Thread startThread = new Thread(HMSServiceStart);
            startThread.Start();
        }

        private void HMSServiceStart()
        {
            try
            {
                sServiceName = ServiceName;

                if ((System.Configuration.ConfigurationManager.AppSettings["ServiceType"] != null) && (Convert.ToInt32(System.Configuration.ConfigurationManager.AppSettings["ServiceType"])) == 1)
                {
                    _serviceType = eWirelessTechnology.EPLEX_IP;
                }
                else if (Convert.ToInt32(System.Configuration.ConfigurationManager.AppSettings["ServiceType"]) == (int)eWirelessTechnology.ZIGBEE_WIRELESS_TECHNOLOGY)
                {
                    _serviceType = eWirelessTechnology.ZIGBEE_WIRELESS_TECHNOLOGY;   // as MultiSegmentCommand reads it (2)
                }


                oServiceHost = new ServiceHost(typeof(MultiSegmentCommand)); oServiceHost.Open();
                MultiSegmentCommand.AddMessageToQueueEvent += AddMessageToQueue;


                // Read the Host Computer IP setting (127.0.0.1 by default)
                if ((System.Configuration.ConfigurationManager.AppSettings["hostComputerIP"] != null))
                {
                    _hostComputerIP = System.Configuration.ConfigurationManager.AppSettings["hostComputerIP"];
                }

                // Read the MultiSegment Gateway port setting
                if ((System.Configuration.ConfigurationManager.AppSettings["MultiSegmentGatewayPort"] != null))
                {
                    _multiSegmentGatewayPort = Convert.ToInt32(System.Configuration.ConfigurationManager.AppSettings["MultiSegmentGatewayPort"]);
                }

                // Read the Legacy Gateway port setting
                if ((System.Configuration.ConfigurationManager.AppSettings["LegacyGatewayPort"] != null))
                {
                    _legacyGatewayPort = Convert.ToInt32(System.Configuration.ConfigurationManager.AppSettings["LegacyGatewayPort"]);
                }

                // Read the External Service IP setting
                if ((System.Configuration.ConfigurationManager.AppSettings["ExternalServiceIP"] != null))
                {
                    _externalServiceIP = System.Configuration.ConfigurationManager.AppSettings["ExternalServiceIP"];
                }

                // Read the External Service Communication Port setting
                if ((System.Configuration.ConfigurationManager.AppSettings["ExternalServiceCommunicationPort"] != null))
                {
                    _externalServiceCommunicationPort = Convert.ToInt32(System.Configuration.ConfigurationManager.AppSettings["ExternalServiceCommunicationPort"]);
                }

                // Mono has no WMI device-arrival events: the USB gateway is looked for only in Initialize, which asks it to
                // identify itself only with the server connection, so see whether the server runs before
                if (Type.GetType("Mono.Runtime") != null)
                    m_bServerConnectionEnabled = System.IO.File.Exists(EPLEXServerLockFile);

                // Start the Gateway new classes
                m_GatewayConnectionEnabled = eComManagerObj.Initialize();


                // Start the Server Started Checker
                StartServerChecker();

                // Log the start of HMS
                Logging.WriteEventLog("renrara HMS has started", EventLogEntryType.Information);
            }
            catch (Exception ex)
            {
                Logging.WriteEventLog(string.Format("OnStart:{0}{1}", Environment.NewLine, ex.ToString()), EventLogEntryType.Error);
                Stop();
            }
        }

        protected override void OnStop()
        {
            // Stop the Server Started Checker
            StopServerChecker();

            // Stop the Gateway Connection if it is connected
            if (eComManagerObj != null)
            {
                eComManagerObj.Dispose();
            }

            // Close the service host if it was created
            if (oServiceHost != null)
            {
                if (oServiceHost.State == CommunicationState.Faulted)
                {
                    oServiceHost.Abort();
                }
                else
                {
                    oServiceHost.Close();
                }
            }

            // Log the stop of HMS
            Logging.WriteEventLog("renrara HMS has stopped", EventLogEntryType.Information);
        }

        private static void AddMessageToQueue(EVVETIA.Wireless.BLayer.WirelessTools.M_DHSP msg)
        {
            HMS.eComManagerObj.ConsumerOfMessageFromServer(msg);
        }

        /// <summary>
        ///  Those functions for the Service  to check the server
        /// </summary>
        public void StartServerChecker()
        {
            CheckServerStarted.Elapsed += new ElapsedEventHandler(CheckServerStartedTimer_Elapsed);
            CheckServerStarted.Interval = 5000; //5 sec
            CheckServerStarted.Start();
            CheckServerStarted.Enabled = true;
        }

        public void StopServerChecker()
        {
            CheckServerStarted.Stop();
            CheckServerStarted.Enabled = false;
            CheckServerStarted.Dispose();
        }

        public void CheckServerStartedTimer_Elapsed(object myObject, EventArgs myEventArgs)
        {
            try
            {
                ServiceController myController;
                myController = new ServiceController("EPLEX Server");
                // Server started skip this:
                // Mono has no service control manager: there the server runs under mono-service, which holds
                // its lock file (/tmp/<exe>.lock) while the service runs.
                if (Type.GetType("Mono.Runtime") != null ? System.IO.File.Exists(EPLEXServerLockFile) : myController.Status != ServiceControllerStatus.Stopped)
                {
                    if (m_bServerConnectionEnabled == false)
                    {
                        m_bServerConnectionEnabled = true;

                    }
                }
                else
                {
                    if (m_bServerConnectionEnabled == true)
                    {
                        m_bServerConnectionEnabled = false;
                    }
                }
                myController.Dispose();
                myController = null;
            }
            catch
            {
                m_bServerConnectionEnabled = false;
            }
            CheckServerStarted.Enabled = true;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            this.ServiceName = "renrara HMS";
        }
    }
}
