/*
 * Accepts TCP clients on an IPv4 listener bound to all local addresses and runs a one-exchange
 * handshake with each. Start creates the listener and posts the first BeginAcceptTcpClient. While
 * the started flag is set, OnAcceptConnection posts the next accept and then handles its client:
 * it reads an ENQ byte, answers ACK, reads one message, decodes it through M_XDHSP and replies
 * with a four-byte status. Clients whose message is accepted go to
 * HMS.eComManagerObj.RegisterGateway and stay open; all other clients are closed. StopListening
 * and Dispose clear the flag and stop the listener.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Diagnostics;
using EVVETIA.Wireless.BLayer.WirelessTools;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Runtime.Serialization.Json;
using System.Security.Cryptography.X509Certificates;
using System.Security.Authentication;
using System.Net.Security;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace lorraNo
{
  public class TcpServer : IDisposable
  {
    #region Members
    /// <summary>
    /// Ports outside 1–65535 are rejected before anything is stored; the callback delegate is built
    /// once and reused by every BeginAcceptTcpClient call.
    /// </summary>
    public TcpServer(int listenPort)
    {
      if (listenPort < 1 || listenPort > 65535)
      {
        throw new ArgumentOutOfRangeException("listenPort");
      }
      
      this.listenPort = listenPort;
      this.onAcceptConnection = new AsyncCallback(OnAcceptConnection);
    }
    #endregion

    #region Methods
    /// <summary>
    /// (Re-)starts the TCP server when it is not already running.
    /// </summary>
    /// <exception cref="System.InvalidOperationException" />
    /// <exception cref="System.NotSupportedException" />
    public void Start()
    {
      try
      {
        if (this.started)
        {
          throw new InvalidOperationException("Already started...");
        }

        // A listener is created only when none exists, so a restart after StopListening reuses the
        // same TcpListener, while after Dispose a new one is built.
        if (Socket.OSSupportsIPv4 && this.listenerV4 == null)
        {
          this.listenerV4 = new TcpListener(IPAddress.Any, this.listenPort);
        }

        if (this.listenerV4 != null)
        {
          this.listenerV4.Start();
          // Passing the listener as async state lets the callback post further accepts on it
          // without reading the field.
          this.listenerV4.BeginAcceptTcpClient(this.onAcceptConnection, listenerV4);
        }
        this.started = true;
      }
      catch(Exception ex)
      {
        Logging.WriteEventLog("TCPStart:" + System.Environment.NewLine + ex.ToString(), EventLogEntryType.Error);
        throw;
      }
    }

    /// <summary>
    /// Stop listening for clients.
    /// </summary>
    public void StopListening()
    {
      try
      {
        if (!this.started)
        {
          return;
        }
        // Cleared before Stop, so the callback that fires when the listener stops sees started as
        // false and returns early.
        this.started = false;

        if (this.listenerV4 != null)
        {
          this.listenerV4.Stop();
        }
      }
      catch (Exception ex)
      {
        Logging.WriteEventLog("TCPStopListening:" + System.Environment.NewLine + ex.ToString(), EventLogEntryType.Error);
      }
    }

    /// <summary>
    /// Callback for BeginAcceptTcpClient method
    /// </summary>
    /// <param name="result"></param>
    private void OnAcceptConnection(IAsyncResult result)
    {
      TcpListener listener = result.AsyncState as TcpListener;
      TcpClient client = null;
      try
      {
        // The next accept is posted before this client is handled, so later callers are not
        // blocked by this handshake; once stopped, the callback returns without calling
        // EndAcceptTcpClient.
        if (this.started)
        {
          listener.BeginAcceptTcpClient(this.onAcceptConnection, listener);
        }
        else
        {
          return;
        }
        client = listener.EndAcceptTcpClient(result);
        Logging.WriteEventLog("IP " + client.Client.RemoteEndPoint.ToString() + " Called-in", EventLogEntryType.Information);

        byte[] keepAliveData = new byte[12];
        keepAliveData = client.Client.GetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, keepAliveData.Length);

        // set option for keep-alive
        client.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, true);

        int port = ((IPEndPoint)(client.Client.RemoteEndPoint)).Port;

        //NOTE: PROCESSING RECEIVED DATA FROM DEVICE  - PART 1
        byte[] MessageData = new byte[1000];

        NetworkStream ns = client.GetStream();
        // A read that exceeds HMS.m_iIPReceiveTimeout throws an IOException, which the catch below
        // turns into a closed client and a log entry.
        ns.ReadTimeout = HMS.m_iIPReceiveTimeout;

        // --------------------------------------------------
        //SECTION 2.0 - ENQ/ACK
        // --------------------------------------------------
        //1ST READ
        int recBytes = ns.Read(MessageData, 0, MessageData.Length);
        // Stays false unless the client is handed to RegisterGateway; every other path closes the
        // connection at the end.
        bool handedOff = false;

        // The handshake continues only when the first read returns exactly one byte equal to 5
        // (ASCII ENQ); an ENQ arriving together with further bytes fails this test.
        if (recBytes == 1 && MessageData[0] == 5)
        {
          //respond with ACK
          byte[] sendBuffer = new byte[1];
          // 6 is ASCII ACK.
          sendBuffer[0] = 6;

          ns.Write(sendBuffer, 0, sendBuffer.Length);
          ns.Flush();

          //2ND READ
          recBytes = ns.Read(MessageData, 0, MessageData.Length);

          //copy first 
          byte[] TempData = new byte[recBytes];

          // Trims the 1000-byte buffer to the bytes actually read; only one Read is made, so the
          // message must arrive in a single read of at most 1000 bytes.
          Array.Copy(MessageData, TempData, recBytes);

          // A zero-byte read means the peer closed the stream, so no reply is sent.
          if (recBytes != 0)
          {
            M_XDHSP legacyTransitMessage = new M_XDHSP();
            // The error reply is sent only when decoding fails and the class is not HEARTBEAT; a
            // failed decode reporting HEARTBEAT takes the success branch.
            if (!legacyTransitMessage.DeSerialize(TempData, HMS.m_bEnableEncryptionLegacy, eWirelessTechnology.ZIGBEE_WIRELESS_TECHNOLOGY) && 
              legacyTransitMessage.GetMessageClass() != eLegacyMessageClass.HEARTBEAT)
            {
              //send nak
              byte[] sendbuff = new byte[4];
              sendbuff[0] = 254;
              sendbuff[1] = 240;
              sendbuff[2] = 48;
              sendbuff[3] = 1; // dataformat error;

              ns.Write(sendbuff, 0, sendbuff.Length);
              ns.Flush();
            }
            else
            {
              XDHSP xData = legacyTransitMessage.GetMessage();
              handedOff = true;

              //send resp
              byte[] sendbuff = new byte[4];
              sendbuff[0] = 254;
              sendbuff[1] = 240;
              sendbuff[2] = 48;
              sendbuff[3] = 0; // No errors

              ns.Write(sendbuff, 0, sendbuff.Length);
              ns.Flush();

              //convert the  id into nicely formatted string
              string strID = "";
              // Formats six ID bytes as lowercase hyphenated hex, e.g. 0A 1B 2C 3D 4E 5F gives
              // "0a-1b-2c-3d-4e-5f"; IDs of any other length leave the string empty.
              if (xData.GatewayUniqueID.Length == 6)
              {
                for (int i = 0; i < 6; i++)
                {
                  strID += string.Format("{0:x2}-", xData.GatewayUniqueID[i]);
                }
                strID = strID.Remove(strID.Length - 1, 1);  // removes the last character
              }

              // The open TcpClient is passed on and is not closed here; the last-data-in update
              // runs only when registration returns true.
              if (HMS.eComManagerObj.RegisterGateway(xData, null, client))
              {
                //update
                HMS.eComManagerObj.UpdateGatewayLastDataIn(xData, "ONACCEPT");
              }
            }
          }
        }
        if (!handedOff)
        {
          client.Close();
        }
      }
      catch (Exception ex)
      {
        // Any exception, including a read timeout, closes an accepted client and is logged without
        // rethrowing, since this runs on a callback thread.
        if (client != null)
        {
          client.Close();
        }
        Logging.WriteEventLog("OnAcceptConnectionLegacy:" + System.Environment.NewLine + ex.ToString(), EventLogEntryType.Error);
      }
    }

    #region IDisposable Members
    /// <summary>
    /// Disposes the TCP server.
    /// </summary>
    public void Dispose()
    {
      try
      {
        int count = 0;
        if (Interlocked.Increment(ref count) == 1)
        {
          if (this.listenerV4 != null)
          {
            this.listenerV4.Stop();
          }
          // Nulling the listener makes a later Start create a new one.
          this.listenerV4 = null;

          this.started = false;

          GC.SuppressFinalize(this);
        }
      }
      catch (Exception ex)
      {
        Logging.WriteEventLog(string.Format("Legacy Dispose:{0}{1}", System.Environment.NewLine, ex.ToString()), EventLogEntryType.Error);
      }
    }
    #endregion
    #endregion

    private AsyncCallback onAcceptConnection;
    /// <summary>
    /// Written by Start, StopListening and Dispose and read by the accept callback; it decides
    /// whether another accept is posted.
    /// </summary>
    private bool started;
    private int listenPort;
    private TcpListener listenerV4;

    /// <summary>
    /// Explicit layout overlays the 12-byte array with three uint fields at offsets 0, 4 and 8, so
    /// the same bytes read as raw data or as On_Off, KeepaLiveTime and KeepaLiveInterval.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    private unsafe struct TcpKeepAlive
    {
      [FieldOffset(0)]
      [MarshalAs(UnmanagedType.ByValArray, SizeConst = 12)]
      public fixed byte Bytes[12];

      [FieldOffset(0)]
      public uint On_Off;
      [FieldOffset(4)]
      public uint KeepaLiveTime;
      [FieldOffset(8)]
      public uint KeepaLiveInterval;
    };
  }
}
