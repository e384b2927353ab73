/*
 * Messages from ComManager's server queue leave this process over one connection. The constructor
 * subscribes to the queue's newObjectQueued event and starts a background thread that runs Run.
 * Run connects only when something is waiting, sends one message per pass, and on a write failure
 * puts the message back and drops the connection, so the next pass reconnects. The connection
 * fields are shared by Run and Dispose. Dispose sets the stop flag, unsubscribes, wakes the
 * thread, waits for it and then closes the connection.
 */
using System;
using System.Diagnostics;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using EVVETIA.Wireless.BLayer.WirelessTools;

namespace lorraNo
{
    /// <summary>
    /// Sends the messages ComManager puts on _commandsToServerQueue to the EPLEX Server: TLS 1.2 to
    /// ExternalServiceIP:ExternalServiceCommunicationPort, presenting HMS's certificate, each message as its
    /// M_DHSP.SerializeToJson() text followed by the two characters \N, highest priority first. When the server
    /// cannot be reached the messages stay queued and the connection is tried again every 5 seconds.
    /// </summary>
    public class ServerCommunicationsThread
    {
        private const string MessageTerminator = @"\N";
        private const int ReconnectDelayMs = 5000;

        private readonly Thread m_Thread;
        /// <summary>
        /// Starts signalled, so the first pass of Run does not wait. Several Sets before one wait
        /// count as a single wake-up, which is enough because Run checks the queue's Count again on
        /// every pass.
        /// </summary>
        private readonly AutoResetEvent m_NewMessage = new AutoResetEvent(true);
        /// <summary>
        /// Volatile, so Run's loop sees the value written by Dispose on another thread.
        /// </summary>
        private volatile bool m_bStop;
        private TcpClient m_Client;
        /// <summary>
        /// Null means not connected: Connect sets m_Client and m_Stream, CloseConnection clears
        /// them, and Run reconnects whenever m_Stream is null.
        /// </summary>
        private SslStream m_Stream;

        public ServerCommunicationsThread()
        {
            // The handler only sets m_NewMessage, so the queue's event never runs network code on
            // the thread that enqueues.
            HMS.eComManagerObj._commandsToServerQueue.newObjectQueued += OnNewObjectQueued;
            m_Thread = new Thread(Run);
            m_Thread.IsBackground = true;
            m_Thread.Name = "ServerCommunications";
            m_Thread.Start();
        }

        public void Dispose()
        {
            m_bStop = true;
            HMS.eComManagerObj._commandsToServerQueue.newObjectQueued -= OnNewObjectQueued;
            // The stop flag is set before the wake-up, so the woken thread leaves its loop instead
            // of waiting again.
            m_NewMessage.Set();
            m_Thread.Join(5000);
            CloseConnection();
        }

        private void OnNewObjectQueued()
        {
            m_NewMessage.Set();
        }

        private void Run()
        {
            while (!m_bStop)
            {
                if (HMS.eComManagerObj._commandsToServerQueue.Count == 0)
                {
                    // The one-second timeout lets the loop see m_bStop and the queue again even if
                    // no event arrives.
                    m_NewMessage.WaitOne(1000);
                    continue;
                }

                if (m_Stream == null && !Connect())
                {
                    // After a failed connect the loop waits up to 5 seconds, but a newly queued
                    // message sets the event and shortens that wait.
                    m_NewMessage.WaitOne(ReconnectDelayMs);
                    continue;
                }

                M_DHSP msg = HMS.eComManagerObj._commandsToServerQueue.Dequeue();
                // A null result sends the loop back to its top without touching the connection.
                if (msg == null)
                    continue;

                try
                {
                    // Encoding.ASCII replaces every non-ASCII character with '?', so the JSON text
                    // must be plain ASCII to arrive unchanged.
                    byte[] bytes = Encoding.ASCII.GetBytes(msg.SerializeToJson() + MessageTerminator);
                    m_Stream.Write(bytes, 0, bytes.Length);
                    m_Stream.Flush();
                }
                catch (Exception ex)
                {
                    Logging.WriteEventLog("ServerCommunications Send:" + Environment.NewLine + ex.ToString(), EventLogEntryType.Error);
                    // keep the message for the next connection
                    HMS.eComManagerObj._commandsToServerQueue.Enqueue(msg.GetMessage().Priority, msg);
                    // Clearing m_Stream here makes the next pass call Connect, which also reports
                    // all gateway states again.
                    CloseConnection();
                }
            }
        }

        private bool Connect()
        {
            try
            {
                m_Client = new TcpClient();
                m_Client.Connect(HMS._externalServiceIP, HMS._externalServiceCommunicationPort);
                // With leaveInnerStreamOpen false, closing the SslStream also closes the TCP
                // stream under it.
                m_Stream = new SslStream(m_Client.GetStream(), false, OnValidateServerCertificate);

                X509CertificateCollection clientCertificates = new X509CertificateCollection();
                X509Certificate2 certificate = SecureTcpServer.GetCertificate(HMS._hostComputerIP);
                // When no certificate is found for the host IP, the handshake goes ahead with an
                // empty client certificate list.
                if (certificate != null)
                    clientCertificates.Add(certificate);

                // The server IP doubles as the name the server certificate is checked against.
                // Revocation is not checked (false).
                m_Stream.AuthenticateAsClient(HMS._externalServiceIP, clientCertificates, SslProtocols.Tls12, false);

                Logging.WriteEventLog(string.Format("Connected to the server {0}:{1}", HMS._externalServiceIP, HMS._externalServiceCommunicationPort), EventLogEntryType.Information);

                // Report the state of every gateway at the beginning of the communication process
                HMS.eComManagerObj.ReportAllGatewayConnectionStatusToServer();
                return true;
            }
            catch (Exception ex)
            {
                Logging.WriteEventLog(string.Format("ServerCommunications Connect {0}:{1}:{2}{3}", HMS._externalServiceIP, HMS._externalServiceCommunicationPort, Environment.NewLine, ex.Message), EventLogEntryType.Warning);
                // Clears the half-built client and stream, so Run's null check triggers another
                // attempt later.
                CloseConnection();
                return false;
            }
        }

        /// <summary>
        /// Errors from Close are only printed, and both fields are set to null either way.
        /// </summary>
        private void CloseConnection()
        {
            try
            {
                if (m_Stream != null)
                    m_Stream.Close();
                if (m_Client != null)
                    m_Client.Close();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
            m_Stream = null;
            m_Client = null;
        }

        // Chain errors are accepted: the server's certificate may be self-signed.
        private static bool OnValidateServerCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            // The comparison is exact, so a combination fails: RemoteCertificateNameMismatch
            // together with RemoteCertificateChainErrors equals neither value and is rejected.
            if (sslPolicyErrors == SslPolicyErrors.None || sslPolicyErrors == SslPolicyErrors.RemoteCertificateChainErrors)
                return true;

            Logging.WriteEventLog("Server Certificate Validation: " + (certificate == null ? "No certificate" : certificate.Subject) + " - " + sslPolicyErrors.ToString(), EventLogEntryType.Error);
            return false;
        }
    }
}
