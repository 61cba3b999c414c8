/*
 * Builds and decodes framed messages. getCmd packs target_id, source_id, cw and addr_cmd into a
 * 32-bit big-endian header after a 0x02 byte, then adds a length byte, the data and an XOR
 * checksum. toSendData escapes every byte of 0x80 or above and wraps the result in 0xFF and 0xFE.
 * parse reads the same header layout back from res[1..4] and the length from res[5], without
 * undoing any escapes.
 */
using System;

namespace GARVETOR
{
    public class CanData
    {
        //发送数据起始字节
        public static byte _VBYTE = 128;//0x80
        /// <summary>
        /// 目标地址  [1~254]
        /// </summary>
        public ushort target_id;//[1~254]

        /// <summary>
        /// 源地址    [1~254]
        /// </summary>
        public ushort source_id;//[1~254]

        /// <summary>
        /// 0 : 请求
        /// 1 : 响应
        /// 2 : 状态
        /// 3 : 控制
        /// </summary>
        public byte cw;

        /// <summary>
        /// 命令码
        /// </summary>
        public byte addr_cmd;

        /// <summary>
        /// 数据
        /// </summary>
        public byte[] data;


        /// <summary>
        /// 获取发送时的报文请求
        /// </summary>
        /// <returns></returns>
        public byte[] getCmd()
        {
            // Fifteen bytes hold the start byte, four header bytes, the length, at most eight data
            // bytes and the checksum. Longer data makes BlockCopy throw.
            byte[] t = new byte[15];
            uint tmp = 0;
            int t_index = 0;

            // Worked example: target 1, source 2, cw 0 and addr_cmd 1 give ((1<<10)+2)<<2 = 4104,
            // then 4104<<7 plus 1 = 0x00080401, so t[1..4] are 00 08 04 01. addr_cmd takes bits
            // 0-6, cw bits 7-8, source bits 9-18, and target starts at bit 19.
            tmp = target_id;
            tmp = tmp << 1;
            tmp = tmp << 9;
            tmp = tmp + source_id;
            tmp = tmp << 2;
            tmp = tmp + cw;
            tmp = tmp << 7;
            tmp = tmp + addr_cmd;
            t[0] = 0x02;
            t[1] = Convert.ToByte((tmp >> 24) & 0xff);
            t[2] = Convert.ToByte((tmp >> 16) & 0xff);
            t[3] = Convert.ToByte((tmp >> 8) & 0xff);
            t[4] = Convert.ToByte((tmp >> 0) & 0xff);
            t[5] = 0x00;

            if (data != null && data.Length > 0)
            {
                t[5] = Convert.ToByte(data.Length);
                Buffer.BlockCopy(data, 0, t, 6, data.Length);
            }

            // The checksum goes right after the last data byte and covers t[0] up to that byte.
            // t_index then becomes the count of bytes to escape.
            t_index = 6 + t[5];
            t[t_index] = bcc_checksum(t, 0, t_index);
            t_index++;

            return toSendData(t, t_index);
        }

        /// <summary>
        /// 解析响应报文
        /// </summary>
        public void parse(byte[] res, int size)
        {
            int i = 0;
            uint tmp = 0;
            int valueLen = 0;

            tmp = res[1];
            tmp <<= 8;
            tmp += res[2];
            tmp <<= 8;
            tmp += res[3];
            tmp <<= 8;
            tmp += res[4];

            // Offsets come only from the length byte and size is not consulted. When the length is
            // zero, data keeps whatever array it held before.
            valueLen = res[5];
            if (valueLen > 0)
            {
                data = new byte[valueLen];
                for (i = 0; i < valueLen; i++)
                {
                    data[i] = res[6 + i];
                }
            }
            addr_cmd = Convert.ToByte(tmp & 0x07F);
            tmp >>= 7;
            cw = Convert.ToByte(tmp & 0x03);
            tmp >>= 2;
            // Source is read with a 9-bit mask, but getCmd reserves 10 bits for it, so the next
            // shift is 10 to reach the target field.
            source_id = Convert.ToUInt16(tmp & 0x1FF);
            tmp >>= 10;
            target_id = Convert.ToUInt16(tmp & 0x1FF);
        }

        /// <summary>
        /// BCC校验算法
        /// </summary>
        /// <param name="data"></param>
        /// <param name="start"></param>
        /// <param name="size"></param>
        /// <param name="seek"></param>
        /// <returns></returns>
        public static byte bcc_checksum(byte[] data, int start, int size, byte seek = 0x00)
        {
            // Returns seek XORed with size bytes starting at start. A size of zero returns seek
            // unchanged.
            byte checksum = seek;

            for (int i = 0; i < size; i++)
            {
                checksum ^= data[start + i];
            }

            return checksum;
        }

        /// <summary>
        /// 转发送报文（与CAN报文加密有关）
        /// </summary>
        /// <param name="sdata"></param>
        /// <param name="size"></param>
        /// <returns></returns>
        public static byte[] toSendData(byte[] sdata, int size)
        {
            byte[] resData = null;
            int tmp = 0;

            // The first pass sizes the output: one byte for each value below 0x80, two for each
            // other value, plus the 0xFF and 0xFE markers.
            for (int i = 0; i < size; i++)
            {
                if (sdata[i] >= _VBYTE)
                {
                    tmp += 2;
                }
                else
                {
                    tmp += 1;
                }
            }

            resData = new byte[tmp + 2];
            resData[0] = 0xFF;

            tmp = 1;
            for (int i = 0; i < size; i++)
            {
                // Example: 0xC5 goes out as 0x80 0x45, and 0x80 itself as 0x80 0x00. Inside the
                // frame only the marker reaches 0x80, so 0xFF and 0xFE never appear there.
                if (sdata[i] >= _VBYTE)
                {
                    resData[tmp] = _VBYTE;
                    tmp++;
                    resData[tmp] = sdata[i];
                    resData[tmp] -= _VBYTE;
                    tmp++;
                }
                else
                {
                    resData[tmp] = sdata[i];
                    tmp++;
                }
            }

            resData[tmp] = 0xFE;


            return resData;
        }
    }
}
