using System;
using System.Globalization;
using System.Reflection;
using System.Text;
using System.Threading;
using GARVETOR;
using Xunit;

namespace GARVETOR.Tests
{
    /// <summary>GarvetorInformation and GarvetorInfo, the older text-protocol cores: receive thread, replies, commands.</summary>
    public class OlderCoreTests
    {
        /// <summary>A reply as the older protocol frames it: ff, cid, cmd, text, bcc high and low, fe.</summary>
        static byte[] Reply(byte cid, byte cmd, string text)
        {
            byte[] body = Encoding.ASCII.GetBytes(text);
            byte[] res = new byte[body.Length + 6];
            res[0] = 0xff;
            res[1] = cid;
            res[2] = cmd;
            Buffer.BlockCopy(body, 0, res, 3, body.Length);
            byte bcc = 0;
            // The checksum covers cid, cmd and text, and leaves out the ff start mark.
            for (int i = 1; i < res.Length - 3; i++)
            {
                bcc ^= res[i];
            }
            // The BCC is split into its top bit and its low seven bits, so neither byte can be ff
            // or fe. For example, 0x95 goes out as 01 15.
            res[res.Length - 3] = (byte)(bcc >> 7);
            res[res.Length - 2] = (byte)(bcc & 0x7f);
            res[res.Length - 1] = 0xfe;
            return res;
        }

        [Fact]
        public void Received_bytes_are_parsed_by_the_serial_port_thread()
        {
            GarvetorInformation.initSerialPort();
            foreach (byte b in Reply(1, 0x01, "GARV-3D-045-V1.1.015"))
            {
                GarvetorInformation.dataParse(b);
            }

            // This waits for the serial thread to fill devInfo, for at most about two seconds (200
            // × 10 ms).
            for (int i = 0; i < 200 && GarvetorInformation.getGarvetorInfo().devInfo == null; i++)
            {
                Thread.Sleep(10);
            }
            // Mono's test host crashes when it unloads the tests while the thread still runs.
            typeof(GarvetorInformation).GetProperty("isSerialPortThreadRunning", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, false);
            Assert.Equal("GARV-3D-045-V1.1.015", GarvetorInformation.getGarvetorInfo().devInfo);
        }

        [Fact]
        public void Configuration_replies_read_the_same_on_a_comma_locale()
        {
            CultureInfo saved = Thread.CurrentThread.CurrentCulture;
            // de-DE writes decimals with a comma, so the test fails if the reply is parsed with
            // the thread's culture.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                GarvetorInformation info = new GarvetorInformation(1);
                Assert.True(info.parse(Reply(1, 0x03, "spd=1500.50 crn=1.25")));
                Assert.Equal(1500.5f, info.spd);
                Assert.Equal(1.25f, info.crn);

                GarvetorInfo older = new GarvetorInfo(1);
                Assert.True(older.parse(Reply(1, 0x03, "spd=1500.50")));
                Assert.Equal(1500.5f, older.spd);
            }
            finally
            {
                // The saved culture is restored so that later tests on this thread don't parse
                // with de-DE.
                Thread.CurrentThread.CurrentCulture = saved;
            }
        }

        [Fact]
        public void The_tail_of_a_reply_read_without_its_start_is_refused()
        {
            // The port opened in the middle of a reply: only its last checksum byte and the end mark arrive.
            Assert.False(new GarvetorInformation(1).parse(new byte[] { 0x05, 0xfe }));
        }

        [Fact]
        public void A_new_address_is_sent_to_the_address_the_device_has()
        {
            GarvetorInfo info = new GarvetorInfo(1);
            // setCid is queued before getStatus, and the queue must give the lines back in that
            // order.
            info.setCid(5);
            info.getStatus();

            // getCommand gives the lines as the serial thread writes them, one at a time.
            MethodInfo getCommand = typeof(GarvetorInfo).GetMethod("getCommand", BindingFlags.Instance | BindingFlags.NonPublic);
            Assert.Equal("1 cfg cid=5", getCommand.Invoke(info, null));
            Assert.Equal("5 sts", getCommand.Invoke(info, null));
        }
    }
}
