/*
 * Checks CanData's framing in both directions. getCmd must pack the id, length and data, append
 * the XOR BCC, escape each byte at or above _VBYTE, and wrap the result in 0xFF and 0xFE. parse
 * must split a raw frame back into its fields.
 */
using GARVETOR;
using Xunit;

namespace GARVETOR.Tests
{
    public class CanDataTests : CoreTestBase
    {
        static CanData StatusRequest()
        {
            CanData cd = new CanData();
            cd.target_id = 1;
            cd.source_id = 0;
            cd.cw = 3;
            cd.addr_cmd = 30;
            cd.data = new byte[] { 0x00, 0xF5 };
            return cd;
        }

        [Fact]
        public void GetCmd_frames_with_bcc_and_escapes_bytes_at_or_above_VBYTE()
        {
            // raw: 02 | 00 08 01 9E (target 1, source 0, cw 3, cmd 30) | 02 | 00 F5 | bcc 62
            CanData._VBYTE = 128;
            // At 128, 0x9E becomes 0x80 0x1E and 0xF5 becomes 0x80 0x75: the marker, then the byte
            // minus 128. At 240, only 0xF5 is escaped, as 0xF0 0x05.
            Assert.Equal(new byte[] { 0xFF, 0x02, 0x00, 0x08, 0x01, 0x80, 0x1E, 0x02, 0x00, 0x80, 0x75, 0x62, 0xFE },
                StatusRequest().getCmd());

            CanData._VBYTE = 240;
            Assert.Equal(new byte[] { 0xFF, 0x02, 0x00, 0x08, 0x01, 0x9E, 0x02, 0x00, 0xF0, 0x05, 0x62, 0xFE },
                StatusRequest().getCmd());
        }

        [Fact]
        public void Parse_gives_back_target_source_cw_command_and_data()
        {
            // source 2, target 0, cw 1, register 0x3b, four data bytes
            byte[] raw = { 0x02, 0x00, 0x00, 0x04, 0xBB, 0x04, 0x01, 0x02, 0x03, 0x04, 0x00 };
            CanData cd = new CanData();
            // The id 0x000004BB splits as command 0x4BB & 0x7F = 0x3B, cw (0x4BB >> 7) & 3 = 1,
            // source 0x4BB >> 9 = 2 and target 0.
            cd.parse(raw, raw.Length);

            Assert.Equal(0, cd.target_id);
            Assert.Equal(2, cd.source_id);
            Assert.Equal(1, cd.cw);
            Assert.Equal(0x3b, cd.addr_cmd);
            Assert.Equal(new byte[] { 1, 2, 3, 4 }, cd.data);
        }
    }
}
