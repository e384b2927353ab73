/*
 * Sends ICMP echo requests over a raw IPv4 socket and turns each attempt into a reply or failure
 * message appended to one string. Both ping methods resolve the target, build an echo header plus
 * a filler payload, serialize it once with a zero checksum, compute the checksum over those bytes
 * and serialize again into the packet that is sent. Each attempt opens, uses and closes its own
 * socket. Attempts repeat a given number of times, or without end when the count is zero. The
 * endpoint helpers pick the first address of a requested family, either from a given host entry or
 * from the local host's entry.
 */
using System;
using System.Net;
using System.Net.Sockets;

namespace EVVETIA.GEN.Tools
{
    public class Ping2
    {
        /// <summary>
        /// Stored in iPingResult for every failure. It is also the starting value, so a call that
        /// ends before any reply, such as one whose host name does not resolve, still reports
        /// failure.
        /// </summary>
        private const int SOCKET_ERROR = -1;
        /// <summary>
        /// Type byte that Serialize writes first; it is the echo-request value of the ICMP header.
        /// </summary>
        private const int ICMP_ECHO = 8;
        /// <summary>
        /// Fixed pieces that build every message as text, a space, then the host name in brackets.
        /// </summary>
        private string msgSpace = " ";
        private string msgOpenBracket = "(";
        private string msgCloseBracket = ")";
        /// <summary>
        /// Public so the caller can supply the wording. Each attempt appends one of these with no
        /// separator, so three attempts give three messages run together.
        /// </summary>
        public string msgHostReplied = string.Empty;
        public string msgUnknownHost = string.Empty;
        public string msgUnableToFindHost = string.Empty;

        /// <summary>
        /// Static, so every instance shares it; the endpoint helpers replace it with a new instance
        /// on each lookup failure.
        /// </summary>
        private static LogMessages EventLogger;

        public Ping2()
        {
            
        }

        /// <summary>
        /// Same flow as PingHost, but it also reports the outcome through iPingResult: 0 when the
        /// last attempt got a timely reply, SOCKET_ERROR otherwise. The timeout is in milliseconds
        /// and serves both as the socket timeout and as the limit for judging late replies.
        /// Exceptions from resolving the local host name are not caught and reach the caller.
        /// </summary>
        public string PingHostEx(string strPingHost, int iPingBytes, uint lngPingCount, uint lngPingTimeout, ref int iPingResult)
        {
            iPingResult = SOCKET_ERROR;
            IPHostEntry hpSource, hpServer;
            int iServerResponse = 0;
            int Start = 0, Finish, TotalTime = 0;
            uint nPingCount = 0;
            bool bPingForever = false;
            string strResponse = "";
            try
            {
                // A failed lookup returns only the unknown-host message, before any packet or
                // socket is made.
                hpSource = Dns.GetHostEntry(strPingHost);
            }
            catch (Exception)
            {
                strResponse = msgUnknownHost + msgSpace + msgOpenBracket + strPingHost + msgCloseBracket;
                return strResponse;
            }
            // Port 0 because ICMP carries no port numbers; the address is the first IPv4 one the
            // lookup returned.
            IPEndPoint ipServerEndPoint = null;
            if (!GetIPEndPoint(hpSource, ref ipServerEndPoint, AddressFamily.InterNetwork))
                return "No target network protocol found";
            EndPoint epServer = (EndPoint)ipServerEndPoint;
            hpServer = Dns.GetHostEntry(Dns.GetHostName());
            IPEndPoint ipSourceEndPoint = null;
            if (!GetIPEndPoint(hpServer, ref ipSourceEndPoint, AddressFamily.InterNetwork))
                return "No source network protocol found";
            // Only the starting value of the by-reference endpoint that ReceiveFrom overwrites
            // with each reply's sender.
            EndPoint epSource = (EndPoint)ipSourceEndPoint;
            int PacketSize = 0;
            IcmpPacket packet = new IcmpPacket();
            packet.Type = ICMP_ECHO; //8
            packet.SubCode = 0;
            packet.CheckSum = System.UInt16.Parse("0");
            packet.Identifier = System.UInt16.Parse("45");
            packet.SequenceNumber = System.UInt16.Parse("0");
            // A negative iPingBytes makes this allocation throw OverflowException.
            packet.Data = new byte[iPingBytes];
            for (int i = 0; i < iPingBytes; i++)
            {
                packet.Data[i] = (byte)'#';
            }
            // 8 header bytes (1 type, 1 code, 2 checksum, 2 identifier, 2 sequence) plus the
            // payload, so 32 payload bytes give 40.
            PacketSize = iPingBytes + 8;
            // One spare zero byte pads an odd length to whole words for the checksum.
            byte[] icmp_pkt_buffer = new byte[PacketSize + 1];
            Int32 Index = 0;
            Index = Serialize(packet, icmp_pkt_buffer, PacketSize, iPingBytes);
            if (Index == -1)
            {
                strResponse = "Error in Making Packet";
                return strResponse;
            }
            // Now that we have the packet, let's checksum the thing....
            ushort[] TempPacket = new ushort[System.Convert.ToInt32(Math.Ceiling(System.Convert.ToDouble(Index) / 2))];
            Int32 TempCounter = 0;
            // Reads the serialized bytes as 16-bit words in the same BitConverter byte order that
            // Serialize used. The one's complement sum does not depend on byte order, so writing
            // the result back the same way gives correct wire bytes. With 40 bytes this reads 20
            // words.
            for (int i = 0; i < TempPacket.Length; i++)
            {
                TempPacket[i] = System.BitConverter.ToUInt16(icmp_pkt_buffer, TempCounter);
                TempCounter += 2;
            }
            // The checksum field was still 0 when these words were read, as the checksum has to
            // cover the packet with that field zeroed.
            packet.CheckSum = CheckSum(TempPacket);
            // Now that we have the checksum, let's stuff it into the packet!
            byte[] PingPkt = new byte[PacketSize];
            // Since we have a new checksum, we have to remake the whole packet....
            Index = Serialize(packet, PingPkt, PacketSize, iPingBytes);
            // PingPkt now holds the bytes that are sent; the first buffer only fed the checksum.
            if (Index == -1)
            {
                strResponse = "Error in Making Packet";
                return strResponse;
            }
            // With a count of 0 the loop condition is always true, so the method never returns.
            if (lngPingCount == 0)
                bPingForever = true;
            long nTotalPacketsSent = 0;
            long nTotalPacketsReceived = 0;
            long nTotalTimeTaken = 0;
            int avgTime = int.MaxValue;
            int maxTime = int.MinValue;
            do
            {
                bool bReceived = false;
                // Raw ICMP sockets generally need administrative rights on Windows; without them
                // this constructor throws SocketException to the caller. A new socket per attempt
                // starts with an empty receive queue.
                Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Raw, ProtocolType.Icmp);
                try
                {
                // Both timeouts are in milliseconds. A value of 0 means no timeout, so a silent
                // host would block ReceiveFrom indefinitely.
                socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveTimeout, (int)lngPingTimeout);
                socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.SendTimeout, (int)lngPingTimeout);
                Byte[] ReceiveBuffer = new Byte[65535];
                // TickCount counts milliseconds, so the round trip is measured only to the system
                // tick resolution.
                Start = Environment.TickCount;
                nTotalPacketsSent++;
                Index = socket.SendTo(PingPkt, PacketSize, 0, epServer);
                if (Index == -1)
                {
                    // Server Not Available!
                }
                iServerResponse = 0;
                // Every branch that sees data or an error leaves this loop; only a zero-length
                // receive or a packet that is not a reply to this request goes round again.
                while (!bReceived)
                {
                    try
                    {
                        // A receive timeout raises SocketException, which the catch below treats
                        // as a failed attempt.
                        iServerResponse = socket.ReceiveFrom(ReceiveBuffer, 65535, 0, ref epSource);
                    }
                    catch
                    {
                        strResponse = strResponse + msgUnableToFindHost + msgSpace + msgOpenBracket + strPingHost + msgCloseBracket;
                        bReceived = false;
                        iPingResult = SOCKET_ERROR;
                        break;
                    }
                    if (iServerResponse == -1)
                    {
                        strResponse = strResponse + msgUnableToFindHost + msgSpace + msgOpenBracket + strPingHost + msgCloseBracket;
                        bReceived = false;
                        iPingResult = SOCKET_ERROR;
                        break;
                    }
                    else if (iServerResponse > 0)
                    {
                        if (!IsOwnReply(ReceiveBuffer, iServerResponse, epSource, epServer, packet.Identifier))
                            continue;
                        // Set before the reply is classified. The unreachable branch keeps it true,
                        // while the late-reply branch clears it.
                        bReceived = true;
                        Finish = Environment.TickCount;
                        TotalTime = (Finish - Start);
                        // A destination-unreachable reply is reported as failure whatever its
                        // timing.
                        if (ReceiveBuffer[(ReceiveBuffer[0] & 0x0F) * 4] == 3)
                        {
                            // Host Unreachable
                            strResponse = strResponse + msgUnableToFindHost + msgSpace + msgOpenBracket + strPingHost + msgCloseBracket;
                            iPingResult = SOCKET_ERROR;
                            break;
                        }
                        else if (TotalTime > (long)lngPingTimeout)
                        {
                            // Host Not Responding
                            strResponse = strResponse + msgUnableToFindHost + msgSpace + msgOpenBracket + strPingHost + msgCloseBracket;
                            // Cleared so the late reply is not counted and the shared sleep below
                            // is skipped; this branch sleeps one second itself instead.
                            bReceived = false;
                            System.Threading.Thread.Sleep(TimeSpan.FromMilliseconds(1000));
                            iPingResult = SOCKET_ERROR;
                            break;
                        }
                        else if (TotalTime < 10)
                        {
                            // Host Responds
                            strResponse = strResponse + msgHostReplied + msgSpace + msgOpenBracket + strPingHost + msgCloseBracket;
                            // Both timing branches append the same text and set the same result,
                            // so a reply counts as success whenever it arrived within the timeout.
                            iPingResult = 0;
                        }
                        else
                        {
                            // Host Responds
                            strResponse = strResponse + msgHostReplied + msgSpace + msgOpenBracket + strPingHost + msgCloseBracket;
                            iPingResult = 0;
                        }
                        break;
                    }
                }
                if (bReceived)
                {
                    nTotalPacketsReceived++;
                    nTotalTimeTaken += TotalTime;
                    if (TotalTime > maxTime)
                        maxTime = (int)TotalTime;
                    if (TotalTime < avgTime)
                        avgTime = (int)TotalTime;
                }
                nPingCount++;
                // Waits one second between attempts only after a reply and only when more attempts
                // remain, so the last attempt returns without delay.
                if ((bReceived) && ((bPingForever) || (nPingCount < lngPingCount)))
                {
                    System.Threading.Thread.Sleep(TimeSpan.FromMilliseconds(1000));
                }
                // Shuts down and closes the socket before the loop test, so at most one socket is
                // open at a time.
                socket.Shutdown(SocketShutdown.Both);
                }
                finally
                {
                    socket.Close();
                }
            } while (bPingForever || (nPingCount < lngPingCount));
            return strResponse;
        }

        /// <summary>
        /// Same steps as PingHostEx, also taking the first IPv4 address of both the target and the
        /// local host through GetIPEndPoint, and returning fixed text when either has none. It gives
        /// no separate result code, so callers can judge success only from the returned text.
        /// </summary>
        public string PingHost(string strPingHost, int iPingBytes, uint lngPingCount, uint lngPingTimeout)
        {
            IPHostEntry hpSource, hpServer;
            int iServerResponse = 0;
            int Start = 0, Finish, TotalTime = 0;
            uint nPingCount = 0;
            bool bPingForever = false;
            string strResponse = "";
            Socket socket = null;
            IPEndPoint ipTargetEnd = null;
            IPEndPoint ipSourceEnd = null;
            EndPoint epTarget = null;
            EndPoint epSource = null;

            try
            {
                hpSource = Dns.GetHostEntry(strPingHost);
            }
            catch (Exception)
            {
                strResponse = msgUnknownHost + msgSpace + msgOpenBracket + strPingHost + msgCloseBracket;
                return strResponse;
            }
            // Must be IPv4 to match the InterNetwork raw socket created in the loop.
            if (GetIPEndPoint(hpSource, ref ipTargetEnd, System.Net.Sockets.AddressFamily.InterNetwork))
            {
                epTarget = (EndPoint)ipTargetEnd;
            }
            else
            {
                return "No target network protocol found";
            }

            // Exceptions from resolving the local host name are not caught here and reach the
            // caller.
            hpServer = Dns.GetHostEntry(Dns.GetHostName());
            if (GetIPEndPoint(hpServer, ref ipSourceEnd, System.Net.Sockets.AddressFamily.InterNetwork))
            {
                epSource = (EndPoint)ipSourceEnd;
            }
            else
            {
                return "No source network protocol found";
            }

            int PacketSize = 0;
            IcmpPacket packet = new IcmpPacket();
            packet.Type = ICMP_ECHO; //8
            packet.SubCode = 0;
            packet.CheckSum = System.UInt16.Parse("0");
            packet.Identifier = System.UInt16.Parse("45");
            packet.SequenceNumber = System.UInt16.Parse("0");
            packet.Data = new byte[iPingBytes];
            for (int i = 0; i < iPingBytes; i++)
            {
                packet.Data[i] = (byte)'#';
            }
            PacketSize = iPingBytes + 8;
            // One spare zero byte pads an odd length to whole words for the checksum.
            byte[] icmp_pkt_buffer = new byte[PacketSize + 1];
            Int32 Index = 0;
            Index = Serialize(packet, icmp_pkt_buffer, PacketSize, iPingBytes);
            if (Index == -1)
            {
                strResponse = "Error in Making Packet";
                return strResponse;
            }
            // Now that we have the packet, let's checksum the thing....
            ushort[] TempPacket = new ushort[System.Convert.ToInt32(Math.Ceiling(System.Convert.ToDouble(Index) / 2))];
            Int32 TempCounter = 0;
            for (int i = 0; i < TempPacket.Length; i++)
            {
                TempPacket[i] = System.BitConverter.ToUInt16(icmp_pkt_buffer, TempCounter);
                TempCounter += 2;
            }
            packet.CheckSum = CheckSum(TempPacket);
            // Now that we have the checksum, let's stuff it into the packet!
            byte[] PingPkt = new byte[PacketSize];
            // Since we have a new checksum, we have to remake the whole packet....
            Index = Serialize(packet, PingPkt, PacketSize, iPingBytes);
            if (Index == -1)
            {
                strResponse = "Error in Making Packet";
                return strResponse;
            }
            if (lngPingCount == 0)
                bPingForever = true;
            long nTotalPacketsSent = 0;
            long nTotalPacketsReceived = 0;
            long nTotalTimeTaken = 0;
            int avgTime = int.MaxValue;
            int maxTime = int.MinValue;
            do
            {
                bool bReceived = false;
                // Assigned to the outer variable; the previous attempt's socket has already been
                // closed at the end of its pass.
                socket = new Socket(AddressFamily.InterNetwork, SocketType.Raw, ProtocolType.Icmp);
                try
                {
                socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveTimeout, (int)lngPingTimeout);
                socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.SendTimeout, (int)lngPingTimeout);
                Byte[] ReceiveBuffer = new Byte[65535];
                Start = Environment.TickCount;
                nTotalPacketsSent++;
                Index = socket.SendTo(PingPkt, PacketSize, 0, epTarget);
                if (Index == -1)
                {
                    // Server Not Available!
                }
                iServerResponse = 0;
                while (!bReceived)
                {
                    try
                    {
                        // epSource is only the starting value here, since ReceiveFrom replaces it
                        // with the sender of whatever arrives.
                        iServerResponse = socket.ReceiveFrom(ReceiveBuffer, 65535, 0, ref epSource);
                    }
                    catch
                    {
                        strResponse = strResponse + msgUnableToFindHost + msgSpace + msgOpenBracket + strPingHost + msgCloseBracket;
                        bReceived = false;
                        break;
                    }
                    if (iServerResponse == -1)
                    {
                        strResponse = strResponse + msgUnableToFindHost + msgSpace + msgOpenBracket + strPingHost + msgCloseBracket;
                        bReceived = false;
                        break;
                    }
                    else if (iServerResponse > 0)
                    {
                        if (!IsOwnReply(ReceiveBuffer, iServerResponse, epSource, epTarget, packet.Identifier))
                            continue;
                        bReceived = true;
                        Finish = Environment.TickCount;
                        TotalTime = (Finish - Start);
                        if (ReceiveBuffer[(ReceiveBuffer[0] & 0x0F) * 4] == 3)
                        {
                            // Host Unreachable
                            strResponse = strResponse + msgUnableToFindHost + msgSpace + msgOpenBracket + strPingHost + msgCloseBracket;
                            // No result code is kept on failure; the appended text is the only
                            // signal.
                            break;
                        }
                        else if (TotalTime > (long)lngPingTimeout)
                        {
                            // Host Not Responding
                            strResponse = strResponse + msgUnableToFindHost + msgSpace + msgOpenBracket + strPingHost + msgCloseBracket;
                            // Clearing it leaves the late reply uncounted and skips the shared
                            // sleep; the one-second pause happens here instead.
                            bReceived = false;
                            System.Threading.Thread.Sleep(TimeSpan.FromMilliseconds(1000));
                            break;
                        }
                        else if (TotalTime < 10)
                        {
                            // Host Responds
                            strResponse = strResponse + msgHostReplied + msgSpace + msgOpenBracket + strPingHost + msgCloseBracket;
                        }
                        else
                        {
                            // Host Responds
                            strResponse = strResponse + msgHostReplied + msgSpace + msgOpenBracket + strPingHost + msgCloseBracket;
                        }
                        break;
                    }
                }
                if (bReceived)
                {
                    nTotalPacketsReceived++;
                    nTotalTimeTaken += TotalTime;
                    if (TotalTime > maxTime)
                        maxTime = (int)TotalTime;
                    if (TotalTime < avgTime)
                        avgTime = (int)TotalTime;
                }
                nPingCount++;
                // Pauses one second only after a counted reply when more attempts remain.
                if ((bReceived) && ((bPingForever) || (nPingCount < lngPingCount)))
                {
                    System.Threading.Thread.Sleep(TimeSpan.FromMilliseconds(1000));
                }
                socket.Shutdown(SocketShutdown.Both);
                }
                finally
                {
                    socket.Close();
                }
            } while (bPingForever || (nPingCount < lngPingCount));
            return (strResponse);
        }

        /**** SERIALIZE - take an ICMP packet structure and stuff it into a little-endian packet ready to be sent ******/

        public static int Serialize(IcmpPacket ThisPacket, byte[] Buffer, int PacketSize, int PingData)
        {
            // Writes the type, code, checksum, identifier and sequence number in that order, each
            // multi-byte field in the machine's byte order via BitConverter, then PingData payload
            // bytes, and returns the bytes written. Counter always ends at 8 + PingData, so -1
            // comes back only when PacketSize differs from that: PacketSize 40 with 32 payload
            // bytes returns 40. A Buffer or Data shorter than needed makes Array.Copy throw before
            // the check.
            int Index = 0;
            int Counter = 0;
            byte[] TempBytes = new byte[1];
            TempBytes[0] = ThisPacket.Type;
            byte[] TempBytes1 = new byte[1];
            TempBytes1[0] = ThisPacket.SubCode;
            byte[] TempBytes2 = BitConverter.GetBytes(ThisPacket.CheckSum);
            byte[] TempBytes3 = BitConverter.GetBytes(ThisPacket.Identifier);
            byte[] TempBytes4 = BitConverter.GetBytes(ThisPacket.SequenceNumber);
            Array.Copy(TempBytes, 0, Buffer, Counter, TempBytes.Length);
            Counter += TempBytes.Length;
            Array.Copy(TempBytes1, 0, Buffer, Counter, TempBytes1.Length);
            Counter += TempBytes1.Length;
            Array.Copy(TempBytes2, 0, Buffer, Counter, TempBytes2.Length);
            Counter += TempBytes2.Length;
            Array.Copy(TempBytes3, 0, Buffer, Counter, TempBytes3.Length);
            Counter += TempBytes3.Length;
            Array.Copy(TempBytes4, 0, Buffer, Counter, TempBytes4.Length);
            Counter += TempBytes4.Length;
            Array.Copy(ThisPacket.Data, 0, Buffer, Counter, PingData);
            Counter += PingData;
            if (Counter != PacketSize)
            {
                Index = -1;
                return (Index);
            }
            Index = Counter;
            return (Index);
        }
        /**** CHECKSUM - this calculates the checksum.....just calculates one's complement of all 
         * the bits and then switches them before returning ****/

        public static UInt16 CheckSum(UInt16[] BufferToChecksum)
        {
            // Sums the words in an Int32, folds the carries above bit 15 back into the low 16 bits
            // and complements the result. Example: a sum of 0x12345 folds to 0x1 + 0x2345 = 0x2346
            // and returns 0xDCB9.
            Int32 Checksum = 0;
            for (UInt32 Pointer = 0; Pointer < BufferToChecksum.Length; Pointer++)
            {
                Checksum += Convert.ToInt32(BufferToChecksum[Pointer]);
            }
            Checksum = (Checksum >> 16) + (Checksum & 0xffff);
            // The first fold can still carry, so 0x1FFFE becomes 0x1FFFF here. After the
            // complement, the UInt16 cast drops the leftover high bits and returns 0, as a full
            // fold to 0xFFFF would.
            Checksum += (Checksum >> 16);
            return (UInt16)(~Checksum);
        }

        /// <summary>
        /// True when a received IPv4 datagram is an echo reply from the target carrying the given
        /// identifier, or a destination-unreachable message quoting an echo request with it.
        /// </summary>
        private static bool IsOwnReply(byte[] Buffer, int Length, EndPoint Sender, EndPoint Target, UInt16 Identifier)
        {
            int Header = (Buffer[0] & 0x0F) * 4;
            if (Length < Header + 8)
                return false;
            if (Buffer[Header] == 3)
            {
                int Quoted = Header + 8 + (Buffer[Header + 8] & 0x0F) * 4;
                return Length >= Quoted + 8 && Buffer[Quoted] == ICMP_ECHO && BitConverter.ToUInt16(Buffer, Quoted + 4) == Identifier;
            }
            return Buffer[Header] == 0 && Sender.Equals(Target) && BitConverter.ToUInt16(Buffer, Header + 4) == Identifier;
        }

        /// <summary>
        /// Overloads without a host entry search the local host's addresses; those without a family
        /// default to IPv4.
        /// </summary>
        public static bool GetIPEndPoint(ref IPEndPoint ipep)
        {
            return GetIPEndPointForFamily(ref ipep, AddressFamily.InterNetwork);
        }

        public static bool GetIPEndPoint(ref IPEndPoint ipep, AddressFamily addrFamily)
        {
            return GetIPEndPointForFamily(ref ipep, addrFamily);
        }

        public static bool GetIPEndPoint(IPHostEntry hostEntry, ref IPEndPoint ipep)
        {
            return GetIPEndPointForFamily(hostEntry, ref ipep, AddressFamily.InterNetwork);
        }

        public static bool GetIPEndPoint(IPHostEntry hostEntry, ref IPEndPoint ipep, AddressFamily addrFamily)
        {
            return GetIPEndPointForFamily(hostEntry, ref ipep, addrFamily);
        }

        /// <summary>
        /// Resolves the local host name and takes its first address of the requested family, with
        /// port 0. When nothing matches or resolution throws, it returns false and leaves ipep as
        /// passed in. Exceptions are logged, not rethrown.
        /// </summary>
        private static bool GetIPEndPointForFamily(ref IPEndPoint ipep, AddressFamily addrFamily)
        {
            bool retCode = true;
            IPHostEntry hostEntry = null;
            IPAddress[] addrList;
            string strHostName = string.Empty;
            bool found = false;
            try
            {
                strHostName = Dns.GetHostName();
                hostEntry = Dns.GetHostEntry(strHostName);
                addrList = hostEntry.AddressList;
                for (int i = 0; i < addrList.Length && !found; i++)
                {
                    if (addrList[i].AddressFamily == addrFamily)
                    {
                        ipep = new IPEndPoint(addrList[i], 0);
                        found = true;
                    }
                }
                if (!found)
                {
                    retCode = false;
                }
            }
            catch (Exception except)
            {
                retCode = false;
                // Replaces the shared static logger on every failure before logging the exception.
                EventLogger = new LogMessages("Generic");
                EventLogger.LogError("Failed to get IPEndPoint 1: ", except);
            }
            return (retCode);
        }

        /// <summary>
        /// Same search over a given host entry. A null entry throws inside the try and comes back
        /// as false after logging.
        /// </summary>
        private static bool GetIPEndPointForFamily(IPHostEntry hostEntry, ref IPEndPoint ipep, AddressFamily addrFamily)
        {
            bool retCode = true;
            bool found = false;
            try
            {
                // The !found test stops at the first match, so the earliest address of that family
                // in the list wins.
                for (int i = 0; i < hostEntry.AddressList.Length && !found; i++)
                {
                    if (hostEntry.AddressList[i].AddressFamily == addrFamily)
                    {
                        ipep = new IPEndPoint(hostEntry.AddressList[i], 0);
                        found = true;
                    }
                }
                if (!found)
                {
                    retCode = false;
                }
            }
            catch (Exception except)
            {
                retCode = false;
                EventLogger = new LogMessages("Generic");
                EventLogger.LogError("Failed to get IPEndPoint 2: ", except);
            }
            return (retCode);
        }

        /// <summary>
        /// In-memory form of the echo message. Serialize fixes the wire order, and Data must hold
        /// at least the payload length passed to it.
        /// </summary>
        public class IcmpPacket
        {
            public byte Type; 
            public byte SubCode; 
            /// <summary>
            /// Kept at 0 while the checksum is computed, then set to the result before the second
            /// serialization.
            /// </summary>
            public UInt16 CheckSum; 
            public UInt16 Identifier; 
            public UInt16 SequenceNumber; 
            public byte[] Data; 
        } 
	}
}
