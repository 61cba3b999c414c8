/*
 * Keeps one record per device address and runs a polled, framed exchange with the devices over
 * either a serial port or a TCP socket. Callers queue commands per device or as raw broadcast
 * frames. Each call to send_commands_process sends at most one queued item, walking the 33 slots
 * round robin and falling back to timed status polls. response_process passes every received byte
 * to com_data_parse, which rebuilds frames in a shared static buffer. on_message then checks each
 * frame and hands its register data to the record for its source id. create_infos must run before
 * any polling, because every slot starts null.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;

using System.Net;                //IPAddress 类
using System.Net.Sockets;        //Socket 类
using System.Net.NetworkInformation;
using System.Threading;
using System.Windows.Threading;
using System.Runtime.InteropServices;
namespace GARVETOR
{
    public class garvetor_information
    {
        const byte DSM_CMD_DEV = 0x01;
        const byte DSM_CMD_STS = 0x02;
        const byte DSM_CMD_GET_CFG = 0x03;
        const byte DSM_CMD_GET_DEMO = 0x04;

        public byte _UV_;

        /// <summary>
        /// Compared against differences of GarvetorTimer.getUs, so the value is in that clock's
        /// units; heartbeats are only sent in TCP mode.
        /// </summary>
        const int _HB_PERIOD_ = 50000;    // 心跳包的发送间隔时间：50ms
        /// <summary>
        /// Static, so one poll interval applies to every device record, while each record times its
        /// own polls with its own lastUs.
        /// </summary>
        public static int _STS_PERIOD_ = 50000;
        /// <summary>
        /// Shared by all records because the heartbeat belongs to the link, not to any one device.
        /// </summary>
        static long hbLastUs = 0;
        long lastUs;


        /// <summary>
        /// Framing state for com_data_parse: flg0xff is set once a start byte has been seen, and
        /// flg0x80 marks that the next data byte is escaped.
        /// </summary>
        static bool flg0x80 = false;
        static bool flg0xff = false;

        /// <summary>
        /// Slots 0 to 32, indexed by device id; on_message routes frames with source id 1 to 32
        /// here, and the polling loop visits all 33 slots.
        /// </summary>
        static garvetor_information[] infos = new garvetor_information[33];

        /// <summary>
        /// The last item getCommand returned, or null when it had nothing to send.
        /// </summary>
        public CanData curCanData;

        public string devInfo;
        public bool isCfg{get; set;}
        public ushort Cid { get; set; }

        /// <summary>
        /// Filled from the identification string decoded in parse; they keep their _UNDEFINE_
        /// defaults until that string has been received.
        /// </summary>
        public byte v_type = (byte)ProgramType._UNDEFINE_;
        public byte v_mcs = (byte)CurrentType._UNDEFINE_;
        public byte v_nmos = (byte)MosType._UNDEFINE_;
        public byte v_ctrl;
        public int v_ver;
        public float CUR_MAX;
        /// <summary>
        /// Holds an index into the value table in parse, not a raw rate.
        /// </summary>
        public uint bdr = 10;
        public uint mcs;
        public int vol;
        public int sps;
        public float spd;
        public float acc;
        public float dec;
        public float cra;
        public float crn;
        public float crh;
        public ushort cid = 0xffff;
        public UInt32 s1f = 0xff;
        public UInt32 s1r;
        public UInt32 s2f;
        public UInt32 s2r;
        public UInt32 s3f;
        public UInt32 s3r;
        public UInt32 s4f;
        public UInt32 s4r;
        public UInt32 s5f;
        public UInt32 s5r;
        public UInt32 s6f;
        public UInt32 s6r;
        public UInt32 s1;
        public UInt32 s2;
        public UInt32 s3;
        public UInt32 s4;
        public UInt32 s5;
        public UInt32 s6;
        public UInt32 pae;
        public UInt32 zmd;
        public UInt32 zar;
        public UInt32 osv;
        public UInt32 snr;
        public UInt32 elns = 1000;
        public uint estp = 200;
        public uint ez = 4;
        public uint res = 1000;
        public float zsd;
        public int zsp;
        public float zcr;
        public int sds;
        public UInt32 msr;
        public UInt32 msv;
        public UInt32 psr;
        public UInt32 psv;
        public UInt32 emod;
        public UInt32 erty;
        public UInt32 ewr;
        public UInt32 edir;
        public float eratio;
        public float esds;
        public UInt32 dmd;
        public UInt32 dar;
        public UInt32 caf;
        public UInt32 pas;
        public float curSpd;
        public  int curPos;
        public  UInt32 status;
        public int targetPos;
        public int indraftVol;
        public int drainVol;

        /// <summary>
        /// This device's FIFO of pending commands, guarded by its own lock in sendCommand and
        /// getCommand.
        /// </summary>
        List<CanData> cmdList = new List<CanData>();
        
        /// <summary>
        /// Collects the identification text across registers 0x0a to 0x10 of successive reply
        /// words.
        /// </summary>
        string _ver = "";

        //////////////////////////////////////////////////////////////

        public const int S_ERRCODE_NONE         = 0;
        public const int S_ERRCODE_DISCONNECTED = 1;

        public const int COMM_MODE_VU1     = 0;
        public const int COMM_MODE_VU2     = 1;
        public const int COMM_MODE_VTCP     = 2;

        public const int CMD_MODE_NORMAL    = 0;
        public const int CMD_MODE_CMDLINE   = 1;

        public delegate void SocketCallback(object obj, int code);


        public static bool isCanOpened                      = false;

        public static int garvetorIndex                         = 0;


        public static int baudrate                          = 9600;


        static SerialPort com_port                          = new SerialPort();


        /// <summary>
        /// 套接字
        /// </summary>
        public static Socket client                         = null;
        /// <summary>
        /// 服务端的IP及Port
        /// </summary>
        public static EndPoint point                        = null;
        public static ManualResetEvent timeoutObject        = null;

        internal static SocketCallback _func = null;

        internal static object _obj = null;

        public static bool flgSocketDisconnected = false;
        private static GarvetorTimer heartbeatTimer             = new GarvetorTimer(1000000L);                   // 发送心跳包的定时器：1000ms
        /// <summary>
        /// 通信模式
        /// </summary>
        public static int commMode{ get; set; }
        public static int cmdMode { get; set; }
        public static string cmdString { get; set; }
        public static string statusString { get; set; }
        public static int statusMode { get; set; }
        public static string resString { get; set; }

        /// <summary>
        /// Holds the unescaped body of the frame being received; it is shared by every call to
        /// com_data_parse, so a frame may arrive split across many reads.
        /// </summary>
        static byte[] rxBuffer                              = new byte[1024];
        static int rxBufferSize                             = 0;

        /// <summary>
        /// Raw prebuilt frames that send_commands_process sends ahead of any per-device command.
        /// </summary>
        public static List<byte[]> broadcastList            = new List<byte[]>();

        /// <summary>
        /// There is no bounds check: index must be 0 to 32, and create_infos must have run, or the
        /// caller gets an exception or null.
        /// </summary>
        public static garvetor_information get_info(int index)
        {
            return infos[index];
        }

        /// <summary>
        /// Puts a fresh record in every slot, which discards any state held by earlier records.
        /// </summary>
        public static void create_infos()
        {
            for (int i = 0; i < 33; i++)
            {
                infos[i] = new  garvetor_information();
            }
        }

        static garvetor_information cmdGarvetorObject = null;
        static int retryCnt = 0;
        public static int noResCnt = 0;

        /// <summary>
        /// Returns the main settings and live values to fixed defaults; fields not assigned here,
        /// such as s4 to s6 and the encoder values, keep what they had.
        /// </summary>
        public void reset()
        {
            devInfo = null;
            bdr = 2400;
            cid = 1;
            mcs = 0;

            spd = 0;
            acc = 0;
            dec = 0;

            cra = 0;
            crn = 0;
            crh = 0;

            s1f = 0;
            s1r = 0;
            s2f = 0;
            s2r = 0;
            s3f = 0;
            s3r = 0;

            zmd = 0;
            osv = 0;
            snr = 0;
            zsd = 0;
            zsp = 0;

            dmd = 0;
            dar = 0;
            caf = 0;
            pas = 0;
            res = 1000;

            curSpd = 0;
            curPos =0;
            status = 0;
            targetPos = 0;


        }

        public static SerialPort comPort
        {
            get
            {
                return com_port ;
            }
        }

        /// <summary>
        /// Stores the callback and its context in static fields, so one registration serves the
        /// whole class.
        /// </summary>
        public static void setCallback(SocketCallback callback, Object obj)
        {
            _func = callback;
            _obj = obj;
        }

        /// <summary>
        /// In TCP mode the bytes go to the socket; otherwise they go to the serial port, but only
        /// if it is open, and are dropped when it is not. A socket failure is logged and sets
        /// flgSocketDisconnected, while a serial failure is only logged, so the next call simply
        /// tries again.
        /// </summary>
        static void _sendCmd(byte[] cmd, bool flg)
        {
            if( commMode == COMM_MODE_VTCP){
                try{
                    client.SendTo(cmd, point);
                }catch(System.Exception exp){
                    Console.WriteLine(exp);     // 有时候socket.SendTo 会报异常
                    flgSocketDisconnected = true;   // 标记socket连接已经断开了
                }
            }else if(comPort.IsOpen){
                try{
                    comPort.Write(cmd, 0, cmd.Length);
                }catch(System.Exception exp){
                    Console.WriteLine(exp);     // 有时候SerialPort Write 会报异常，此时不应该退出整个程序，而应该重试。
                }
            }
        }

        /// <summary>
        /// Decodes one byte at a time. 0xfe ends a frame and passes the buffered bytes to
        /// on_message, and 0xff starts a new frame. Any other byte at or above CanData._VBYTE is an
        /// escape marker, and the remaining bytes are stored only after a start byte. Because the
        /// 0xfe and 0xff checks come first, those two values are never treated as escapes.
        /// </summary>
        public static void com_data_parse(byte data)
        {
            if (data == 0xfe)
            {
                on_message(rxBuffer, rxBufferSize);
                flg0x80 = false;
                flg0xff = false;
                rxBufferSize = 0;
            }
            else if( data == 0xff)
            {
                rxBufferSize = 0;
                flg0x80 = false;
                flg0xff = true;
            }
            else if( data >= CanData._VBYTE)
            {
                // The marker itself is not stored; its effect is applied to the next data byte.
                flg0x80 = true;
            }
            else if (flg0xff)
            {
                // Bytes past the 1024-byte buffer are discarded, and the frame still ends at the
                // next 0xfe.
                if (rxBufferSize < rxBuffer.Length)
                {
                    if (flg0x80)
                    {
                        // Restores the escaped value: a marker followed by 0x05 stores
                        // CanData._VBYTE + 0x05.
                        rxBuffer[rxBufferSize] = (byte)(CanData._VBYTE + data);
                        rxBufferSize++;
                        flg0x80 = false;
                    }
                    else
                    {
                        rxBuffer[rxBufferSize] = data;
                        rxBufferSize++;
                    }
                }
            }
        }

        public static void sendBroadcast(byte[] bc)
        {
            // Takes the same lock that send_commands_process uses when it removes entries.
            lock (broadcastList)
            {
                broadcastList.Add(bc);
            }
        }

        /// <summary>
        /// XORs size bytes from start onward into seek. on_message passes the frame's last byte as
        /// seek, so the frame 02 05 07 gives 07^02^05 = 0 and is accepted.
        /// </summary>
        public static byte bcc_checksum(byte[] data, int start, int size, byte seek)
        {
            byte bcc = seek;
            for (int i = 0; i < size; i++)
            {
                bcc = (byte)(bcc ^ data[start + i]);
            }
            return bcc;
        }       

        /// <summary>
        /// Overlays int, uint and float at offset 0, so one 32-bit pattern from the wire can be
        /// read as any of the three without conversion.
        /// </summary>
        [StructLayout(LayoutKind.Explicit, Size = 4)]
        public struct TokenValue
        {
            [FieldOffset(0)]
            public int      iData;
            [FieldOffset(0)]
            public UInt32   uData;
            [FieldOffset(0)]
            public float    fData;
        }

        /// <summary>
        /// Applies one decoded reply to this record. Data is read as 4-byte big-endian words, with
        /// word j standing for register addr_cmd + j. cw 0 carries live status and the
        /// identification string, cw 1 carries configuration registers, and other cw values are
        /// ignored. A trailing group shorter than 4 bytes is skipped by the integer division.
        /// </summary>
        public void parse(CanData canData)
        {
            TokenValue value = new TokenValue();

            if (canData.cw == 0)
            {
                for (int j = 0; canData.data != null && j < canData.data.Length / 4; j++)
                {
                    int reg = canData.addr_cmd + j;

                    // Builds the word most significant byte first: 00 00 01 2C gives uData 300,
                    // which also reads as iData 300, while fData reinterprets the same bits as a
                    // float.
                    value.uData = canData.data[j * 4];
                    value.uData <<= 8;
                    value.uData += canData.data[j * 4 + 1];
                    value.uData <<= 8;
                    value.uData += canData.data[j * 4 + 2];
                    value.uData <<= 8;
                    value.uData += canData.data[j * 4 + 3];

                    if (reg == 0x00)
                    {
                        curSpd = value.fData;
                    }
                    else if (reg == 0x01)
                    {
                        curPos = value.iData;
                    }
                    else if (reg == 0x02)
                    {
                        status = value.uData;
                    }
                    else if (reg >= 0x0a && reg <= 0x10)
                    {
                        // Register 0x0a begins the string, so the text is rebuilt from scratch
                        // each time the range is read; zero bytes are left out.
                        if (reg == 0x0a)
                        {
                            _ver = "";
                        }
                        for (int i = 0; i < 4; i++)
                        {
                            char c = (char)(canData.data[j * 4 + i]);
                            if (c > 0)
                                _ver += c;
                        }
                        // Seven registers of four bytes give at most 28 characters, and the text
                        // is decoded only after register 0x10 has been appended.
                        if (reg == 0x10)
                        {
                            if (_ver.Substring(0, 5).Equals("VCTRL") || _ver.Substring(0,4).Equals("GARV"))
                            {
                                int iVer = 0;
                                devInfo = _ver ?? "";
                                CUR_MAX = 0;
                                // Only a VCTRL prefix sets v_ctrl and shifts every later position
                                // one character to the right.
                                if (devInfo.Substring(0, 5).Equals("VCTRL"))
                                {
                                    v_ctrl = 1;
                                    iVer = 1;
                                }
                                // For a VCTRL string the type digit is read at index 6; a digit
                                // other than 1 to 4 leaves v_type unchanged.
                                iVer += 5;
                                if (devInfo.Substring(iVer, 1).Equals("1"))
                                {
                                    v_type = (byte)ProgramType.DC;
                                }
                                else if (devInfo.Substring(iVer, 1).Equals("2"))
                                {
                                    v_type = (byte)ProgramType.BLDC;
                                }
                                else if (devInfo.Substring(iVer, 1).Equals("3"))
                                {
                                    v_type = (byte)ProgramType.STEP;
                                }
                                else if (devInfo.Substring(iVer, 1).Equals("4"))
                                {
                                    v_type = (byte)ProgramType._5PHASE_;
                                }

                                // A '-' after the type field sets v_nmos to 0 and advances one
                                // character; anything else sets 1 and skips two, so for a VCTRL
                                // string the three-character current code starts at index 9 or 10.
                                iVer += 2;
                                if (devInfo.Substring(iVer, 1).Equals("-"))
                                {
                                    v_nmos = 0;
                                    iVer += 1;
                                }
                                else
                                {
                                    v_nmos = 1;
                                    iVer += 2;
                                }

                                // An unmatched code leaves CUR_MAX at 0 and v_mcs unchanged; only
                                // "025" depends on v_type, giving _2A5_ for types ordered below
                                // STEP.
                                if (devInfo.Substring(iVer, 3).Equals("025"))
                                {
                                    CUR_MAX = 2.5f;
                                    if (v_type < (byte)ProgramType.STEP)
                                        v_mcs = (byte)CurrentType._2A5_;
                                    else
                                        v_mcs = (byte)CurrentType._25A_;
                                }
                                else if (devInfo.Substring(iVer, 3).Equals("045"))
                                {
                                    CUR_MAX = 4.5f;
                                    v_mcs = (byte)CurrentType._25A_;
                                }
                                else if (devInfo.Substring(iVer, 3).Equals("080"))
                                {
                                    CUR_MAX = 8;
                                    v_mcs = (byte)CurrentType._25A_;
                                }
                                else if (devInfo.Substring(iVer, 3).Equals("010"))
                                {
                                    CUR_MAX = 1;
                                    v_mcs = (byte)CurrentType._25A_;
                                }
                                // Reads three numeric fields at iVer, iVer+2 and iVer+4 and
                                // combines them, so fields 1, 2 and 034 give v_ver 1*10000 +
                                // 2*1000 + 34 = 12034.
                                iVer += 5;
                                int h1 = Int32.Parse(devInfo.Substring(iVer, 1));
                                int h2 = Int32.Parse(devInfo.Substring(iVer + 2, 1));
                                int h3 = Int32.Parse(devInfo.Substring(iVer + 4, 3));
                                v_ver = h1 * 10000 + h2 * 1000 + h3;
                            }
                        }
                    }
                }
            }
            else if (canData.cw == 1)
            {
                for (int j = 0; canData.data != null && j < canData.data.Length / 4; j++)
                {
                    int reg = canData.addr_cmd + j;
                    value.uData = canData.data[j * 4];
                    value.uData <<= 8;
                    value.uData += canData.data[j * 4 + 1];
                    value.uData <<= 8;
                    value.uData += canData.data[j * 4 + 2];
                    value.uData <<= 8;
                    value.uData += canData.data[j * 4 + 3];

                    if (reg == (UInt32)CAN_REGISTER.CID)
                    {
                        // Only the low 16 bits of the value are kept.
                        cid = (UInt16)value.iData;
                    }
                    else if (reg == 1)
                    {
                        // The received value is matched against this table, and bdr becomes the
                        // index of the last match; a value not in the table leaves bdr unchanged.
                        UInt32[] bdrs = {1843506, 1474866, 1229106, 921906, 
                                            737586, 368995, 491826, 307539,
                                            307523, 368946, 295218, 246066,
                                            184626, 147762, 123186, 61779,
                                            74034, 37219, 33107, 24931, 37170};
                        for (UInt32 i = 0; i < bdrs.Length; i++)
                        {
                            if (bdrs[i] == value.uData)
                                bdr = i;
                        }
                    }
                    else if (reg == (UInt32)CAN_REGISTER.EMOD)
                    {
                        emod = value.uData;
                    }
                    else if (reg == (UInt32)CAN_REGISTER.ELNS)
                    {
                        elns = value.uData;
                    }
                    else if (reg == (UInt32)CAN_REGISTER.ESTP)
                    {
                        estp = value.uData;
                    }
                    else if (reg == (UInt32)CAN_REGISTER.ERTY)
                    {
                        erty = value.uData;
                    }
                    else if (reg == (UInt32)CAN_REGISTER.EDIR)
                    {
                        edir = value.uData;
                    }
                    else if (reg == (UInt32)CAN_REGISTER.EZ)
                    {
                        ez = value.uData;
                    }
                    else if (reg == (UInt32)CAN_REGISTER.EWR)
                    {
                        ewr = value.uData;
                    }
                    else if (reg == (UInt32)CAN_REGISTER.ERATIO)
                    {
                        eratio = value.fData;
                    }
                    else if (reg == (UInt32)CAN_REGISTER.ESDS)
                    {
                        esds = value.fData;
                    }
                    else if (reg == (UInt32)CAN_REGISTER.MCS)
                    {
                        mcs = value.uData;
                    }
                    else if (reg == (UInt32)CAN_REGISTER.SPD)
                    {
                        spd = value.fData;
                    }
                    else if (reg == (UInt32)CAN_REGISTER.ACC)
                    {
                        acc = value.fData;
                    }
                    else if (reg == (UInt32)CAN_REGISTER.DEC)
                    {
                        dec = value.fData;
                    }
                    else if (reg == (UInt32)CAN_REGISTER.CRA)
                    {
                        cra = value.fData;
                    }
                    else if (reg == (UInt32)CAN_REGISTER.CRN)
                    {
                        crn = value.fData;
                    }
                    else if (reg == (UInt32)CAN_REGISTER.CRH)
                    {
                        crh = value.fData;
                    }
                    else if (reg == (UInt32)CAN_REGISTER.S1S2)
                    {
                        // Unpacks the four bytes of the word, most significant first: 0x01020304
                        // gives s1f 1, s1r 2, s2f 3 and s2r 4.
                        s1f = (value.uData >> 24) & 0xff;
                        s1r = (value.uData >> 16) & 0xff;
                        s2f = (value.uData >> 8) & 0xff;
                        s2r = (value.uData >> 0) & 0xff;
                    }
                    else if (reg == (UInt32)CAN_REGISTER.S3S4)
                    {
                        s3f = (value.uData >> 24) & 0xff;
                        s3r = (value.uData >> 16) & 0xff;
                        s4f = (value.uData >> 8) & 0xff;
                        s4r = (value.uData >> 0) & 0xff;
                    }
                    else if (reg == (UInt32)CAN_REGISTER.S5S6)
                    {
                        s5f = (value.uData >> 24) & 0xff;
                        s5r = (value.uData >> 16) & 0xff;
                        s6f = (value.uData >> 8) & 0xff;
                        s6r = (value.uData >> 0) & 0xff;
                    }
                    else if (reg == (UInt32)CAN_REGISTER.SPS)
                    {
                        // Bits 0 to 5 become s1 to s6, each 0 or 1; higher bits are ignored.
                        s1 = (value.uData >> 0) & 0x01;
                        s2 = (value.uData >> 1) & 0x01;
                        s3 = (value.uData >> 2) & 0x01;
                        s4 = (value.uData >> 3) & 0x01;
                        s5 = (value.uData >> 4) & 0x01;
                        s6 = (value.uData >> 5) & 0x01;
                    }

                    else if (reg == (UInt32)CAN_REGISTER.ZMD)
                    {
                        zmd = value.uData;
                    }
                    else if (reg == (UInt32)CAN_REGISTER.OSV)
                    {
                        osv = value.uData;
                    }
                    else if (reg == (UInt32)CAN_REGISTER.SNR)
                    {
                        snr = value.uData;
                    }
                    else if (reg == (UInt32)CAN_REGISTER.ZSD)
                    {
                        zsd = value.fData;
                    }
                    else if (reg == (UInt32)CAN_REGISTER.ZSP)
                    {
                        zsp = value.iData;
                    }
                    else if (reg == (UInt32)CAN_REGISTER.PAE)
                    {
                        pae = value.uData;
                    }
                    else if (reg == (UInt32)CAN_REGISTER.ZAR)
                    {
                        zar = value.uData;
                    }
                    else if (reg == (UInt32)CAN_REGISTER.ZCR)
                    {
                        zcr = value.fData;
                    }
                    else if (reg == (UInt32)CAN_REGISTER.SDS)
                    {
                        sds = value.iData;
                    }
                    else if (reg == (UInt32)CAN_REGISTER.DMD)
                    {
                        dmd = value.uData;
                    }
                    else if (reg == (UInt32)CAN_REGISTER.DAR)
                    {
                        dar = value.uData;
                    }
                    else if (reg == (UInt32)CAN_REGISTER.MSRV)
                    {
                        // Uses the same byte unpacking as S1S2, into msr, msv, psr and psv.
                        msr = (value.uData >> 24) & 0xff;
                        msv = (value.uData >> 16) & 0xff;
                        psr = (value.uData >> 8) & 0xff;
                        psv = (value.uData >> 0) & 0xff;
                    }
                    else if (reg == 0x3b)
                    {
                        // Any value at this register sets isCfg; the data itself is not stored.
                        isCfg = true;
                    }
                }
            }
        }

        /// <summary>
        /// Adds cmd to the end of this record's queue; returns false only when cmd is null.
        /// </summary>
        public bool sendCommand(CanData cmd)
        {
            bool ret = false;
            if(cmd!=null){

                lock(cmdList){
                    cmdList.Add(cmd);
                }
                ret = true;
            }
            return ret;
        }

        /// <summary>
        /// Returns the oldest queued command first. With nothing queued, it returns a status poll
        /// at most once per _STS_PERIOD_, but only after parse has set devInfo and while the mode
        /// is normal; otherwise it returns null. The count is checked again inside the lock because
        /// the list may have been emptied after the first check.
        /// </summary>
        public CanData getCommand(int index)
        {
            CanData canData = null;
        
            if (cmdList.Count > 0)
            {
                lock(cmdList){
                    if(cmdList.Count>0){
                        canData = cmdList[0];
                        cmdList.RemoveAt(0);
                    }
                }
            }else if (devInfo != null && cmdMode == CMD_MODE_NORMAL )
            {
                if (GarvetorTimer.getUs() > lastUs +_STS_PERIOD_)
                {
                    lastUs = GarvetorTimer.getUs();
                    canData = getCommandSts();
                }
            }

            curCanData = canData;

            return canData;
        }

        /// <summary>
        /// Builds a cw 3 request to register 30 with data 00 03, addressed through the Cid
        /// property. It returns null in command-line mode, so no background polls are made there.
        /// </summary>
        public CanData getCommandSts()
        {
            CanData canData = null;
            if (cmdMode != CMD_MODE_CMDLINE)
            {
                canData = new CanData();
                canData.target_id = Cid;    // target
                canData.source_id = 0;
                canData.cw = 3;
                canData.addr_cmd = 30;
                canData.data = new byte[2];
                canData.data[0] = 0;
                canData.data[1] = 0x03;
            }
            return canData;
        }        

        /// <summary>
        /// Performs one send step per call. A queued broadcast takes priority and does not advance
        /// the device index. Otherwise the device at garvetorIndex is asked for its next command
        /// and the index moves on, wrapping after 32, so each of the 33 slots gets one turn per 33
        /// device steps. In TCP mode a heartbeat frame is also sent whenever its interval has
        /// passed.
        /// </summary>
        public static void send_commands_process()
        {
            byte[] cmdBuf = null;
            CanData canData = null;
            bool flgAck = false;

            if (broadcastList.Count > 0)
            {
                lock (broadcastList)
                {
                    cmdBuf = broadcastList[0];
                    broadcastList.RemoveAt(0);
                }
            }
            else
            {
                canData = infos[garvetorIndex].getCommand(garvetorIndex);
                if (canData != null)
                {
                    cmdGarvetorObject = infos[garvetorIndex];
                    cmdBuf = canData.getCmd();
                    if (cmdMode == CMD_MODE_CMDLINE)
                    {
                        // Packs the header into one value from the top down: target_id lands at
                        // bit 19, source_id at bit 9, cw at bit 7 and addr_cmd in the low bits;
                        // target 1, source 0, cw 1 and addr 2 give 00080082.
                        UInt32 canId32 = canData.target_id;
                        canId32 <<= 1;
                        canId32 <<= 9; canId32 += canData.source_id;
                        canId32 <<= 2; canId32 += canData.cw; 
                        canId32 <<= 7; canId32 += canData.addr_cmd; 
                        cmdString = canId32.ToString("x8" );
                        if (canData.data != null && canData.data.Length>0)
                        {
                            foreach (byte b in canData.data)
                            {
                                cmdString += (" " + b.ToString("x2"));
                            }
                        }
                        // Clears the previous reply text so that on_message starts this command's
                        // response fresh.
                        resString = "";
                    }
                }

                garvetorIndex++;
                if (garvetorIndex > 32)
                {
                    garvetorIndex = 0;
                }

            }


            if (cmdBuf != null)
            {
                _sendCmd(cmdBuf, flgAck);
                // Both are cleared after every send, broadcasts included.
                retryCnt = 0;
                resString = "";
            }

            // Timed separately from command traffic; the frame is sent directly rather than
            // through the broadcast list.
            if (commMode == COMM_MODE_VTCP && GarvetorTimer.getUs() > hbLastUs + _HB_PERIOD_)
            {
                hbLastUs = GarvetorTimer.getUs();
                _sendCmd(new byte[] { 0xff, 0x7e, 0x7e, 0xfe }, false);
            }
        }

        /// <summary>
        /// Reads whatever has arrived and passes each byte to com_data_parse; because the parser
        /// keeps its state between calls, a frame may be split over several calls. Read errors are
        /// logged in TCP mode and ignored on the serial port.
        /// </summary>
        public static void response_process()
        {
            if ( commMode == COMM_MODE_VTCP )
            {
                byte[] recvBuf = new byte[1024];
                try
                {
                    // Loops until the socket reports no buffered bytes, reading up to 1024 bytes
                    // at a time.
                    while(client != null && client.Available > 0)
                    {
                        int recvLen = client.Receive(recvBuf, 1024, SocketFlags.None);
                        for(int i = 0; i < recvLen; i++) 
                        {
                            com_data_parse( recvBuf[i]);
                        }
                    }
                }
                catch(Exception exp)
                {
                    Console.WriteLine(exp.Message);
                }
            }
            else 
            {
                try
                {
                    if (comPort.BytesToRead > 0)
                    {
                        // 有可能响应一条不够，需要循环读出来挨个解析
                        byte[] buf = new byte[comPort.BytesToRead];
                        comPort.Read(buf, 0, buf.Length);
                        foreach (byte b in buf)
                        {
                            com_data_parse(b);
                        }
                    }
                }
                catch
                { }
            }
        }

        /// <summary>
        /// Handles one complete unescaped frame, which is dropped when empty or when its last byte
        /// does not bring the XOR of the whole frame to zero. Type 0x02 is decoded into a CanData
        /// and applied to infos[source_id] when that id is 1 to 32, so source 0 is never routed.
        /// Type 0x10 with 0x01 in its second byte sets isCanOpened.
        /// </summary>
        public static void on_message(byte[] res, int size)
        {
            if( size < 1 || bcc_checksum(res, 0, size-1, res[size-1]) != 0)
            {
                return ;
            }

            if (res[0] == 0x02)
            {
                CanData canData = new CanData();
                canData.parse(res, size);

                if (canData.source_id > 0 && canData.source_id < infos.Length)
                {
                    infos[canData.source_id].parse(canData);
                }
                if (cmdMode == CMD_MODE_CMDLINE)
                {
                    // In command-line mode the reply is appended as text: bytes 1 to 4 in hex,
                    // then up to res[5] data bytes from index 6, limited by the frame size, then a
                    // newline.
                    resString += res[1].ToString("x2") + res[2].ToString("x2") + res[3].ToString("x2") + res[4].ToString("x2");
                    for (int i = 0; i < res[5] && 6 + i < size; i++)
                    {
                        resString += (" " + res[6 + i].ToString("x2"));
                    }
                    resString += "\n";
                }
            }
            else if( res[0] == 0x10 )
            {
                if ( res[1] == 0x01)
                {
                    isCanOpened = true;
                }
            }
        }
    }
}
