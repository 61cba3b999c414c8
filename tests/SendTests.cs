/*
 * Calls send_commands_process directly, one step at a time, and checks which CanData each step
 * takes. A queued broadcast goes first; otherwise the step serves the queue of the device at
 * garvetorIndex, whose taken command shows up in curCanData. Devices are served in turn and the
 * index wraps. In normal mode, a device with device information and nothing queued gets a status
 * request.
 */
using GARVETOR;
using Xunit;

namespace GARVETOR.Tests
{
    /// <summary>send_commands_process as the comm thread runs it (serial mode, port closed).</summary>
    public class SendTests : CoreTestBase
    {
        static CanData Write(ushort target, byte reg, params byte[] data)
        {
            CanData cd = new CanData();
            cd.target_id = target;
            cd.source_id = 0;
            cd.cw = 2;
            cd.addr_cmd = reg;
            cd.data = data;
            return cd;
        }

        [Fact]
        public void Queued_broadcasts_go_before_device_commands()
        {
            CanData cd = Write(1, 3, 0, 0, 0, 0);
            // Device 1's write is queued before the broadcast, yet the broadcast must go out
            // first.
            garvetor_information.get_info(1).sendCommand(cd);
            garvetor_information.sendBroadcast(new byte[] { 0xFF, 0x10, 0x00, 0x10, 0xFE });
            garvetor_information.garvetorIndex = 1;

            garvetor_information.send_commands_process();
            Assert.Empty(garvetor_information.broadcastList);
            // The first step only empties the broadcast list; device 1's command waits for the
            // next step.
            Assert.Null(garvetor_information.get_info(1).curCanData);

            garvetor_information.send_commands_process();
            Assert.Same(cd, garvetor_information.get_info(1).curCanData);
        }

        [Fact]
        public void Each_device_queue_is_served_in_turn_and_the_index_wraps()
        {
            CanData first = Write(1, 4, 1, 2, 3, 4);
            CanData second = Write(1, 5, 1, 2, 3, 4);
            CanData other = Write(2, 4, 1, 2, 3, 4);
            garvetor_information.get_info(1).sendCommand(first);
            garvetor_information.get_info(1).sendCommand(second);
            garvetor_information.get_info(2).sendCommand(other);
            garvetor_information.garvetorIndex = 1;

            garvetor_information.send_commands_process();
            // After device 1's first command, the next step goes to device 2, not to device 1's
            // second command.
            Assert.Same(first, garvetor_information.get_info(1).curCanData);
            garvetor_information.send_commands_process();
            Assert.Same(other, garvetor_information.get_info(2).curCanData);

            garvetor_information.garvetorIndex = 32;
            // From 32, the test expects one step to leave the index at 0, and two more steps to
            // reach device 1 again, where second is still waiting.
            garvetor_information.send_commands_process();
            Assert.Equal(0, garvetor_information.garvetorIndex);
            garvetor_information.send_commands_process();
            garvetor_information.send_commands_process();
            Assert.Same(second, garvetor_information.get_info(1).curCanData);
        }

        [Fact]
        public void Device_with_devInfo_is_polled_for_status_only_in_normal_mode()
        {
            garvetor_information info = garvetor_information.get_info(3);
            info.Cid = 3;
            info.devInfo = "GARV-3D-045-V1.1.015";

            garvetor_information.cmdMode = garvetor_information.CMD_MODE_CMDLINE;
            garvetor_information.garvetorIndex = 3;
            garvetor_information.send_commands_process();
            // In command-line mode the same device is not polled.
            Assert.Null(info.curCanData);

            garvetor_information.cmdMode = garvetor_information.CMD_MODE_NORMAL;
            garvetor_information.garvetorIndex = 3;
            garvetor_information.send_commands_process();
            Assert.NotNull(info.curCanData);
            Assert.Equal(3, info.curCanData.target_id);
            Assert.Equal(3, info.curCanData.cw);
            Assert.Equal(30, info.curCanData.addr_cmd);
            Assert.Equal(new byte[] { 0, 3 }, info.curCanData.data);

            // a device without devInfo is not polled
            garvetor_information.garvetorIndex = 4;
            garvetor_information.send_commands_process();
            Assert.Null(garvetor_information.get_info(4).curCanData);
        }

        [Fact]
        public void Command_line_mode_fills_cmdString()
        {
            garvetor_information.cmdMode = garvetor_information.CMD_MODE_CMDLINE;
            garvetor_information.resString = "old";
            garvetor_information.get_info(5).sendCommand(Write(5, 3, 1, 2, 3, 0xab));
            garvetor_information.garvetorIndex = 5;

            garvetor_information.send_commands_process();

            // 0x00280103 is target 5 << 19 = 0x280000, plus cw 2 << 7 = 0x100, plus register 3;
            // the four data bytes follow in lower-case hex.
            Assert.Equal("00280103 01 02 03 ab", garvetor_information.cmdString);
            // The test expects sending to clear the earlier resString.
            Assert.Equal("", garvetor_information.resString);
        }
    }
}
