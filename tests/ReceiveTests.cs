/*
 * Drives the receive path as a link would: each frame built by Answer or toSendData is fed one
 * byte at a time to com_data_parse. The tests then read the per-device records from get_info, or
 * the static flags. They cover device information, status and configuration answers, the gateway's
 * bit-rate acknowledge, a broken BCC, and command-line mode.
 */
using System.Text;
using GARVETOR;
using Xunit;

namespace GARVETOR.Tests
{
    /// <summary>com_data_parse -> on_message -> parse, byte by byte as response_process feeds them.</summary>
    public class ReceiveTests : CoreTestBase
    {
        static void FeedDeviceInfo(ushort source, string text)
        {
            // The text fills a zero-padded 28-byte buffer, which is cut into seven big-endian
            // registers, so "GARV" becomes 0x47415256 in register 0x0a.
            byte[] b = new byte[28];
            Encoding.ASCII.GetBytes(text).CopyTo(b, 0);
            uint[] regs = new uint[7];
            for (int i = 0; i < 7; i++)
            {
                regs[i] = (uint)(b[i * 4] << 24 | b[i * 4 + 1] << 16 | b[i * 4 + 2] << 8 | b[i * 4 + 3]);
            }
            for (int reg = 0; reg < 7; reg += 2)
            {
                // Registers go two per answer from 0x0a, 0x0c and 0x0e; the seventh, 0x10, goes
                // alone because seven is odd.
                uint[] pair = reg == 6 ? new[] { regs[6] } : new[] { regs[reg], regs[reg + 1] };
                Feed(Answer(source, 0, (byte)(0x0a + reg), pair));
            }
        }

        [Theory]
        [InlineData("GARV-3D-045-V1.1.015", 0, ProgramType.STEP, 0, 4.5f, CurrentType._25A_)]
        [InlineData("VCTRL-2DN-025-V1.1.015", 1, ProgramType.BLDC, 1, 2.5f, CurrentType._2A5_)]
        public void Device_info_sets_control_type_nmos_current_and_version(string text, int ctrl, ProgramType type, int nmos, float curMax, CurrentType mcs)
        {
            FeedDeviceInfo(2, text);
            garvetor_information info = garvetor_information.get_info(2);

            Assert.Equal(text, info.devInfo);
            Assert.Equal(ctrl, info.v_ctrl);
            Assert.Equal((byte)type, info.v_type);
            Assert.Equal(nmos, info.v_nmos);
            Assert.Equal(curMax, info.CUR_MAX);
            Assert.Equal((byte)mcs, info.v_mcs);
            Assert.Equal(11015, info.v_ver);
            // Only source 2 was fed, so device 1's record must stay without device information.
            Assert.Null(garvetor_information.get_info(1).devInfo);
        }

        [Fact]
        public void Status_answer_sets_speed_position_and_status()
        {
            // Two values from register 0 fill registers 0 and 1. -123456 goes as its
            // two's-complement uint and must come back as a signed position.
            Feed(Answer(3, 0, 0, Bits(-1500.5f), unchecked((uint)-123456)));
            Feed(Answer(3, 0, 2, 0x00008201));
            garvetor_information info = garvetor_information.get_info(3);

            Assert.Equal(-1500.5f, info.curSpd);
            Assert.Equal(-123456, info.curPos);
            Assert.Equal(0x00008201u, info.status);
        }

        [Fact]
        public void Configuration_answer_sets_registers_bit_rate_index_and_isCfg()
        {
            // The SPD answer carries two values, so it sets register 3 and the next one, 4 (ACC);
            // that is why acc is checked too.
            Feed(Answer(4, 1, (byte)CAN_REGISTER.SPD, Bits(3000f), Bits(12000f)));
            Feed(Answer(4, 1, (byte)CAN_REGISTER.ZSP, unchecked((uint)-200)));
            Feed(Answer(4, 1, (byte)CAN_REGISTER.ELNS, 2500));
            Feed(Answer(4, 1, (byte)CAN_REGISTER.S1S2, 0x01020304));
            // The test expects the register 1 value 307539 to be turned into the list index 7 in
            // bdr.
            Feed(Answer(4, 1, 1, 307539));
            garvetor_information info = garvetor_information.get_info(4);
            Assert.False(info.isCfg);

            // The test expects isCfg to turn true only once register 0x3b is answered.
            Feed(Answer(4, 1, 0x3b, 0));

            Assert.Equal(3000f, info.spd);
            Assert.Equal(12000f, info.acc);
            Assert.Equal(-200, info.zsp);
            Assert.Equal(2500u, info.elns);
            Assert.Equal(new uint[] { 1, 2, 3, 4 }, new[] { info.s1f, info.s1r, info.s2f, info.s2r });
            Assert.Equal(7u, info.bdr);
            Assert.True(info.isCfg);
        }

        [Fact]
        public void Gateway_bit_rate_acknowledge_opens_the_can()
        {
            Feed(CanData.toSendData(new byte[] { 0x10, 0x01, 0x11 }, 3));

            Assert.True(garvetor_information.isCanOpened);
        }

        [Fact]
        public void Frame_with_a_wrong_bcc_changes_nothing()
        {
            byte[] frame = Answer(3, 0, 0, Bits(100f), 55);
            // Flips a bit of the byte before 0xFE, which carries the BCC, so the XOR check fails.
            frame[frame.Length - 2] ^= 0x01;
            Feed(frame);
            // 0x10 ^ 0x01 is 0x11, so this acknowledge also carries a wrong BCC and must not open
            // the CAN.
            Feed(CanData.toSendData(new byte[] { 0x10, 0x01, 0x10 }, 3));

            Assert.Equal(0f, garvetor_information.get_info(3).curSpd);
            Assert.Equal(0, garvetor_information.get_info(3).curPos);
            Assert.False(garvetor_information.isCanOpened);
        }

        [Fact]
        public void Command_line_mode_adds_the_answer_to_resString()
        {
            garvetor_information.cmdMode = garvetor_information.CMD_MODE_CMDLINE;
            garvetor_information.resString = "";

            Feed(Answer(5, 1, (byte)CAN_REGISTER.MCS, 0x00000007));

            // id 00 00 0a 82 (source 5, cw 1, register 2), then the four data bytes
            Assert.Equal("00000a82 00 00 00 07\n", garvetor_information.resString);
            Assert.Equal(7u, garvetor_information.get_info(5).mcs);
        }
    }
}
