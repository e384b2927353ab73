/*
 * Exercises CMonitoringManager's client registry: session tickets, login, heartbeats, encoder
 * requests, logout, and the background heartbeat checker. Each test logs clients in and then reads
 * their status through Status, using the server session ticket. The manager's state is
 * process-wide, so the tests use distinct client ids (101–102 and 201–205) and share a collection
 * with the other tests that log in.
 */
using System;
using System.Diagnostics;
using System.Threading;
using EVVETIA.GEN.Server.Tools;
using Xunit;
using static EVVETIA.GEN.Tools.EVVETIATools;

namespace Tests.ServerTools
{
    // One collection with SqlServerTests, which logs in too: the monitoring manager's registry, tickets and timers are
    // static (process-wide).
    [Collection("Monitoring manager")]
    public class MonitoringManagerTests
    {
        [Fact]
        public void WebClient_LoginHeartbeatLogout()
        {
            var mm = new CMonitoringManager();
            // The server ticket is what the tests pass when they act for the server, for example
            // to read a status after a client's own ticket is gone.
            ulong server = mm.GetServerSessionTicket();
            Assert.NotEqual(0UL, server);

            ulong ticket = 0;
            Assert.Equal(eMonRetCodes.Success, mm.Login(101, "ws1", eClientType.WebClient, eWinAppType.none, "alice", "sess-1", ref ticket));
            Assert.NotEqual(0UL, ticket);
            Assert.True(mm.ValidateSessionTicket(ticket));
            // an encoder logging in next must not carry this ticket, which would outlive the logout below
            ulong none = 0;
            // The encoder overload takes its ticket variable by reference, and that variable
            // starts at 0.
            Assert.Equal(eMonRetCodes.Success, mm.Login(102, "enc0", eClientType.EncoderClient, ref none));
            // the operator's request for the encoder is recorded on the encoder
            Assert.Equal(eMonRetCodes.Success, mm.ClientRequestEncoder(101, eClientType.WebClient, 102, 5, "opr-pc", "alice", false, ticket));
            long encoderStatus = 0; string computer = null, requester = null; bool cleaning = false;
            // GetEncoderStatus reports success as 0UL instead of as an eMonRetCodes value.
            Assert.Equal(0UL, mm.GetEncoderStatus(102, ref encoderStatus, ref computer, ref requester, ref cleaning, ticket));
            Assert.Equal("alice", requester);
            Assert.Equal(eMonRetCodes.Success, mm.ClientCloseRequest(101, eClientType.WebClient, eWinAppType.none, ticket));

            // A heartbeat is accepted only with the session id given at login, "sess-1".
            Assert.Equal(eMonRetCodes.Success, mm.ClientSignalHeartbeat(101, eClientType.WebClient, eWinAppType.none, "sess-1", ticket));
            // another browser session of the same operator is not this client
            Assert.Equal(eMonRetCodes.ClientNotRegistered, mm.ClientSignalHeartbeat(101, eClientType.WebClient, eWinAppType.none, "sess-2", ticket));

            Assert.Equal(eMonRetCodes.Success, mm.Logout(101, eClientType.WebClient, eWinAppType.none, ticket));
            Assert.False(mm.ValidateSessionTicket(ticket));
            // After logout, a heartbeat gets ClientStatusNotAvailable. The timer case below
            // expects ClientNotRegistered instead.
            Assert.Equal(eMonRetCodes.ClientStatusNotAvailable, mm.ClientSignalHeartbeat(101, eClientType.WebClient, eWinAppType.none, "sess-1", ticket));
            // The client's own ticket is no longer valid, so its status is read with the server
            // ticket.
            Assert.Equal(eClientStatus.LoggedOut, Status(mm, 101, eClientType.WebClient, server));
            // A second logout of the same client answers NotRegistered.
            Assert.Equal(eMonRetCodes.NotRegistered, mm.Logout(101, eClientType.WebClient, eWinAppType.none, server));
        }

        [Fact]
        public void HeartbeatTimer_LogsOutSilentClients_EvenABusyEncoder_KeepsHeartbeatingOnes()
        {
            var mm = new CMonitoringManager();
            ulong server = mm.GetServerSessionTicket();
            ulong none = 0;
            Assert.Equal(eMonRetCodes.Success, mm.Login(201, "pos1", eClientType.PMSClient, ref none));
            Assert.Equal(eMonRetCodes.Success, mm.Login(202, "pos2", eClientType.PMSClient, ref none));
            Assert.Equal(eMonRetCodes.Success, mm.Login(203, "enc1", eClientType.EncoderClient, ref none));
            // an encoder busy with a request refuses Logout; the timer must still log it out
            Assert.Equal(eMonRetCodes.Success, mm.EncoderIsProcessingRequest(203, 7, server));
            Assert.Equal(eMonRetCodes.ResourceIsProcessingRequest, mm.Logout(203, eClientType.EncoderClient, server));
            // a logged-out encoder of a workstation must not keep its later encoders from their batch heartbeat
            Assert.Equal(eMonRetCodes.Success, mm.Login(204, "encws", eClientType.EncoderClient, ref none));
            Assert.Equal(eMonRetCodes.Success, mm.Logout(204, eClientType.EncoderClient, server));
            Assert.Equal(eMonRetCodes.Success, mm.Login(205, "encws", eClientType.EncoderClient, ref none));

            // The finally block sets the timeout back to 0, because the setting is process-wide
            // and would otherwise reach other tests in the collection.
            mm.SetWebClientHeartbeatTimeout(3);
            try
            {
                mm.StartHeartbeatChecker();
                var sw = Stopwatch.StartNew();
                // Loops for at most 20 s, until both 202 and 203 show LoggedOut. Each 500 ms round
                // keeps 201 alive and makes the batch call for workstation "encws". The assertions
                // after the loop require 205 to still be logged in.
                while (sw.Elapsed < TimeSpan.FromSeconds(20) &&
                       (Status(mm, 202, eClientType.PMSClient, server) != eClientStatus.LoggedOut ||
                        Status(mm, 203, eClientType.EncoderClient, server) != eClientStatus.LoggedOut))
                {
                    Assert.Equal(eMonRetCodes.Success, mm.ClientSignalHeartbeat(201, eClientType.PMSClient, 0));
                    Assert.Equal(eMonRetCodes.EncoderNotRegistered, mm.EncoderBatchSignalHeartbeat("encws", server));
                    Thread.Sleep(500);
                }
                Assert.Equal(eClientStatus.LoggedOut, Status(mm, 202, eClientType.PMSClient, server));
                Assert.Equal(eClientStatus.LoggedOut, Status(mm, 203, eClientType.EncoderClient, server));
                Assert.Equal(eClientStatus.LoggedIn, Status(mm, 201, eClientType.PMSClient, server));
                Assert.Equal(eClientStatus.LoggedIn, Status(mm, 205, eClientType.EncoderClient, server));
                // A client logged out by the timer answers ClientNotRegistered to a heartbeat.
                Assert.Equal(eMonRetCodes.ClientNotRegistered, mm.ClientSignalHeartbeat(202, eClientType.PMSClient, 0));
            }
            finally
            {
                mm.SetWebClientHeartbeatTimeout(0);
            }
        }

        /// <summary>
        /// GetClientStatus reports success as 0UL. The status starts at -1, so a value that is
        /// never set fails any comparison with a real status.
        /// </summary>
        static eClientStatus Status(CMonitoringManager mm, ulong id, eClientType type, ulong server)
        {
            long status = -1;
            Assert.Equal(0UL, mm.GetClientStatus(id, ref status, type, eWinAppType.none, server));
            return (eClientStatus)status;
        }
    }
}
