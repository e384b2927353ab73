/*
 * Builds one comma-joined record per access transaction from a configured column list and delivers
 * it over UDP, to an appended file, or both. The constructor loads the column definitions from a
 * settings table and reads the file path and UDP endpoints from the service's config file, and
 * they stay fixed for the object's life. Send fills the columns in Position order, then tries UDP
 * and the file separately. Each delivery failure is logged and swallowed, so an error on one
 * channel never stops the other.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using EVVETIA.Wireless.BLayer.ServerImplementators;
using Eplex = EVVETIA.Eplex.PCMU.BLayer;
using KTools = EVVETIA.GEN.Tools;
using System.Data;

namespace EPLEXServer
{
    internal class OutputModule
    {
        /// <summary>
        /// Static logger shared by all instances; both delivery channels report their failures
        /// through it.
        /// </summary>
        private static KTools.LogMessages LogEvent = new KTools.LogMessages("Wireless");

        private List<OutputModuleColumn> _columns;

        public OutputModule()
        {
            // Settings are read only here, so later changes to the config file reach Send only
            // through a new instance.
            GetSettings();
        }

        /// <summary>
        /// Created on first read, so callers never see null; GetSettings fills it through this
        /// property.
        /// </summary>
        public List<OutputModuleColumn> Columns
        {
            get
            {
                if (_columns == null) _columns = new List<OutputModuleColumn>();

                return _columns;
            }
        }


        private string _outputFilePath;
        public string OutputFilePath { get { return _outputFilePath; } }

        private string _udpRemoteHost;
        public string UDPRemoteHost { get { return _udpRemoteHost;  } }

        /// <summary>
        /// -1 means the port was missing or not numeric; Send treats any negative port as UDP being
        /// switched off.
        /// </summary>
        private int _udpRemotePort = -1;
        public int UDPRemotePort { get { return _udpRemotePort; } }

        private string _udpLocalIPAddress;
        public string UDPLocalIPAddress { get { return _udpLocalIPAddress; } }

        private int _udpLocalPort = -1;
        public int UDPLocalPort { get { return _udpLocalPort;  } }

        public void Send(
            int transType,
            DateTime timeStamp,
            int deviceNumber,
            string deviceName,
            Guid devieID,
            Guid panelID,
            string panelName,
            Guid siteID,
            string siteCustomID,
            string siteName,
            Guid credentialID,
            string credentialNumber,
            Guid personID,
            string personCustomID,
            string givenName,
            string surname,
            string email)
        {
            // A record is built only if at least one channel is complete: UDP needs all four
            // settings with ports >= 0, while the file needs only a path. For example, with a path
            // set and the remote port still -1, the record is built and only written to the file.
            if ((!string.IsNullOrWhiteSpace(UDPLocalIPAddress) && UDPLocalPort >= 0 &&
                !string.IsNullOrWhiteSpace(UDPRemoteHost) && UDPRemotePort >= 0) ||
                !string.IsNullOrWhiteSpace(OutputFilePath))
            {
                List<string> outputStuff = new List<string>();

                // Only the columns marked Used. OrderBy is stable, so columns with equal Position keep
                // their load order. A type with no case below adds no field, and a null string becomes
                // an empty field in string.Join.
                foreach (OutputModuleColumn column in Columns.Where(o => o.Used).OrderBy(o => o.Position))
                {
                    switch (column.OutputModuleType)
                    {
                        case Eplex.OutputModuleTypes.TransactionType:
                            outputStuff.Add(transType.ToString());
                            break;
                        case Eplex.OutputModuleTypes.TimeStamp:
                            // Milliseconds follow a colon rather than a dot, as in 14:05:09:042,
                            // and the time is written as given with no time-zone conversion.
                            outputStuff.Add(timeStamp.ToString("yyyy-MM-dd HH:mm:ss:fff"));
                            break;
                        case Eplex.OutputModuleTypes.DeviceID:
                            outputStuff.Add(devieID.ToString());
                            break;
                        case Eplex.OutputModuleTypes.DeviceNumber:
                            outputStuff.Add(deviceNumber.ToString());
                            break;
                        case Eplex.OutputModuleTypes.DeviceName:
                            outputStuff.Add(deviceName);
                            break;
                        case Eplex.OutputModuleTypes.PanelID:
                            outputStuff.Add(panelID.ToString());
                            break;
                        case Eplex.OutputModuleTypes.PanelName:
                            outputStuff.Add(panelName);
                            break;
                        case Eplex.OutputModuleTypes.SiteID:
                            outputStuff.Add(siteID.ToString());
                            break;
                        case Eplex.OutputModuleTypes.SiteCustomID:
                            outputStuff.Add(siteCustomID);
                            break;
                        case Eplex.OutputModuleTypes.SiteName:
                            outputStuff.Add(siteName);
                            break;
                        case Eplex.OutputModuleTypes.CredentialID:
                            outputStuff.Add(credentialID.ToString());
                            break;
                        case Eplex.OutputModuleTypes.CredentialNumber:
                            outputStuff.Add(credentialNumber);
                            break;
                        case Eplex.OutputModuleTypes.PersonID:
                            outputStuff.Add(personID.ToString());
                            break;
                        case Eplex.OutputModuleTypes.PersonCustomID:
                            outputStuff.Add(personCustomID);
                            break;
                        case Eplex.OutputModuleTypes.GivenName:
                            outputStuff.Add(givenName);
                            break;
                        case Eplex.OutputModuleTypes.Surname:
                            outputStuff.Add(surname);
                            break;
                        case Eplex.OutputModuleTypes.Email:
                            outputStuff.Add(email);
                            break;
                        default:
                            break;
                    }
                }

                try
                {
                    if (!string.IsNullOrWhiteSpace(UDPLocalIPAddress) && UDPLocalPort >= 0 &&
                        !string.IsNullOrWhiteSpace(UDPRemoteHost) && UDPRemotePort >= 0)
                    {
                        // IPAddress.Parse throws on a malformed local address; the catch below
                        // logs it, and the file write still runs.
                        IPEndPoint localEndPoint = new IPEndPoint(IPAddress.Parse(UDPLocalIPAddress), Convert.ToInt32(UDPLocalPort));

                        // A new client is bound to the local endpoint for every record and
                        // disposed after sending, so a local port already in use makes each send
                        // fail and log.
                        using (UdpClient udpClient = new UdpClient(localEndPoint))
                        {
                            // ASCII encoding turns characters outside ASCII, such as accented
                            // names, into '?'. The datagram carries no line ending, unlike the
                            // file line.
                            byte[] bytesToSend = Encoding.ASCII.GetBytes(string.Join(",", outputStuff));

                            udpClient.Send(bytesToSend, bytesToSend.Length, UDPRemoteHost, Convert.ToInt32(UDPRemotePort));
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The log entry puts the label first, then a blank line, then the exception
                    // text and the stack trace, each on its own line.
                    LogEvent.LogError(string.Format("{3}{0}{0}{1}{0}{2}{0}", Environment.NewLine, ex.ToString(), ex.StackTrace, "UDP Error"));
                }


                try
                {
                    if (!string.IsNullOrWhiteSpace(OutputFilePath))
                    {
                        // Opens in append mode, creating the file if it is absent. The file is
                        // opened and closed for each record, so no handle is held between calls.
                        // StreamWriter's default UTF-8 keeps the characters that the UDP path
                        // turns into '?'.
                        using (StreamWriter file = new StreamWriter(OutputFilePath, true))
                        {
                            // WriteLine ends the record with Environment.NewLine, so each
                            // transaction takes one line.
                            file.WriteLine(string.Join(",", outputStuff));
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogEvent.LogError(string.Format("{3}{0}{0}{1}{0}{2}{0}", Environment.NewLine, ex.ToString(), ex.StackTrace, "Output File Path Error"));
                }
            }
        }

        private void GetSettings()
        {
            CWirelessManager manager = new CWirelessManager();

            DataTable results = manager.GetOutputModuleSettings();

            // On a null table the config file is never read either, so the path and hosts stay
            // null, the ports stay -1, and Send does nothing.
            if (results == null) return;

            foreach (DataRow row in results.Rows)
            {
                // When rows repeat a Type, only the first is kept. The casts throw if a cell is
                // DBNull or of another type, and nothing here catches that, so the constructor
                // fails.
                if (Columns.FirstOrDefault(c => c.OutputModuleType == (Eplex.OutputModuleTypes)row["Type"]) == null)
                    Columns.Add(new OutputModuleColumn() { OutputModuleType = (Eplex.OutputModuleTypes)row["Type"], Used = (bool)row["Used"], Position = (int)row["Position"] });
            }

            KTools.EVVETIATools tools = new KTools.EVVETIATools();
            // The path is built from the application's base directory, not the current directory,
            // which for a Windows service is not the install folder.
            var strAppPath = AppDomain.CurrentDomain.BaseDirectory;
            var strFilePath = Path.Combine(strAppPath, "EPLEXServer.exe.config");

            _outputFilePath = tools.GetKeyValueFromConfigFile(strFilePath, "OutputFilePath");

            _udpLocalIPAddress = tools.GetKeyValueFromConfigFile(strFilePath, "UDPLocalHost");

            string strLocalValue = tools.GetKeyValueFromConfigFile(strFilePath, "UDPLocalPort");

            // The port is converted only when the value is not blank and passes IsNumeric;
            // otherwise it keeps -1.
            if (!string.IsNullOrWhiteSpace(strLocalValue) && KTools.EVVETIATools.IsNumeric(strLocalValue))
                _udpLocalPort = Convert.ToInt32(strLocalValue);

            _udpRemoteHost = tools.GetKeyValueFromConfigFile(strFilePath, "UDPRemoteHost");

            string strValue = tools.GetKeyValueFromConfigFile(strFilePath, "UDPRemotePort");

            if (!string.IsNullOrWhiteSpace(strValue) && KTools.EVVETIATools.IsNumeric(strValue))
                _udpRemotePort = Convert.ToInt32(strValue);
        }
    }
}
