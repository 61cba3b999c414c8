/*
 * Runs the send and receive paths over a real loopback TCP connection. The constructor puts the
 * core in VTCP mode with _VBYTE 240, connects its client socket to a local listener, and keeps the
 * accepted socket as the peer. The peer reads what the core sends and writes answers back. Dispose
 * closes both ends.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using GARVETOR;
using Xunit;

namespace GARVETOR.Tests
{
    /// <summary>commMode 2, with a loopback peer standing in for the TCP gateway.</summary>
    public class TcpTests : CoreTestBase
    {
        /// <summary>
        /// Port 0 lets the system pick a free port, which is read back through LocalEndpoint.
        /// </summary>
        readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        readonly Socket peer;

        public TcpTests()
        {
            listener.Start();
            garvetor_information.commMode = garvetor_information.COMM_MODE_VTCP;
            CanData._VBYTE = 240;
            garvetor_information.point = listener.LocalEndpoint;
            garvetor_information.client = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            garvetor_information.client.Connect(garvetor_information.point);
            peer = listener.AcceptSocket();
            // A two-second timeout makes a missing frame fail the test instead of blocking it.
            peer.ReceiveTimeout = 2000;
        }

        public override void Dispose()
        {
            if (garvetor_information.client != null)
            {
                garvetor_information.client.Close();
            }
            peer.Close();
            listener.Stop();
            base.Dispose();
        }

        byte[] ReceiveAtPeer(int count)
        {
            List<byte> got = new List<byte>();
            byte[] buf = new byte[256];
            // TCP may deliver the bytes in several pieces, so reads repeat until count bytes are
            // in; a zero-byte read means the connection closed.
            while (got.Count < count)
            {
                int n = peer.Receive(buf);
                Assert.True(n > 0);
                for (int i = 0; i < n; i++) got.Add(buf[i]);
            }
            return got.ToArray();
        }

        [Fact]
        public void Frames_and_heartbeat_go_to_the_gateway_and_its_answers_are_parsed()
        {
            CanData cd = new CanData();
            cd.target_id = 1;
            cd.cw = 3;
            cd.addr_cmd = 30;
            cd.data = new byte[] { 0, 3 };
            byte[] expected = cd.getCmd();
            garvetor_information.get_info(1).sendCommand(cd);
            garvetor_information.garvetorIndex = 1;
            Thread.Sleep(60);    // past the 50 ms heartbeat period

            garvetor_information.send_commands_process();

            List<byte> want = new List<byte>(expected);
            // The heartbeat 0xff 0x7e 0x7e 0xfe is expected right after the frame, in the same
            // step.
            want.AddRange(new byte[] { 0xff, 0x7e, 0x7e, 0xfe });
            Assert.Equal(want.ToArray(), ReceiveAtPeer(want.Count));

            peer.Send(Answer(1, 0, 0, Bits(250f), 4096));
            Stopwatch sw = Stopwatch.StartNew();
            // The answer arrives asynchronously, so response_process is called until the position
            // changes or two seconds pass.
            while (garvetor_information.get_info(1).curPos == 0 && sw.ElapsedMilliseconds < 2000)
            {
                garvetor_information.response_process();
                Thread.Sleep(5);
            }
            Assert.Equal(250f, garvetor_information.get_info(1).curSpd);
            Assert.Equal(4096, garvetor_information.get_info(1).curPos);
        }

        [Fact]
        public void Send_on_a_closed_connection_sets_flgSocketDisconnected()
        {
            // Closing the client makes the next Send on it throw. The test expects the step to
            // catch that and raise the flag.
            garvetor_information.client.Close();
            garvetor_information.sendBroadcast(new byte[] { 0xff, 0x10, 0x00, 0x10, 0xfe });

            garvetor_information.send_commands_process();

            Assert.True(garvetor_information.flgSocketDisconnected);
        }
    }
}
