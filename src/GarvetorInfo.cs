/*
 * Keeps one GarvetorInfo per device address, holding its configuration, its last reported speed,
 * position and status, and a queue of text commands. All devices share one static serial port and
 * one background thread. Received bytes are cut into 0xFF...0xFE frames and queued. The thread
 * loop hands each frame to the device named by its second byte, then sends at most one line of the
 * form "cid command". Only one command waits for an answer at a time, and a response or a timeout
 * releases the next. Devices are registered with addGarvetorInfo, initSerialPort starts the
 * thread, and openSerialPort connects.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace GARVETOR
{
    class GarvetorInfo
    {
        //委托，发送时触发事件
        public delegate void GarvetorEventHandlerOnSending(object sender, GarvetorEventArgs e);
        //委托，收到动作后触发事件
        public delegate void GarvetorEventHandlerOnResponse(object sender, GarvetorEventArgs e);
        //委托，异常时触发事件
        public delegate void GarvetorEventHandlerOnError(object sender, GarvetorEventArgs e);

        //设备信息列表
        static List<GarvetorInfo> infos = new List<GarvetorInfo>();
        //发送索引
        static int garvetorIndex = 0;

        //发送事件
        public GarvetorEventHandlerOnSending onSending;
        //应答事件
        public GarvetorEventHandlerOnResponse onResponse;
        //异常事件
        public GarvetorEventHandlerOnError onError;


        //系统指令
        private const byte DSM_CMD_DEV = 0x01;
        /// <summary>
        /// These codes, together with DSM_CMD_DEV, are compared with the third frame byte in parse
        /// to choose the payload reading: text device info, binary status, or key=value
        /// configuration text.
        /// </summary>
        private const byte DSM_CMD_STS = 0x02;
        private const byte DSM_CMD_GET_CFG = 0x03;

        /// <summary>
        /// 词汇定义
        /// </summary>
        //一档开关
        public const uint DSM_FLG_S1 = 0x00000001;
        //二档开关
        public const uint DSM_FLG_S2 = 0x00000002;
        //位置
        public const uint DSM_FLG_POS = 0x00000010;
        //速度
        public const uint DSM_FLG_SPD = 0x00000020;
        //故障
        public const uint DSM_FLG_FLT = 0x00000040;
        //机构原点
        public const uint DSM_FLG_ORG = 0x00000080;
        //应用原点
        public const uint DSM_FLG_STP = 0x00000100;
        //错误指令
        public const uint DSM_FLG_WRG_CMD = 0x00000200;
        //EEPROM异常
        public const uint DSM_FLG_FLASH_ERR = 0x00000400;
        //演示模式
        public const uint DSM_FLG_DEMO = 0x00000800;
        //热保护
        public const uint DSM_FLG_HS = 0x00001000;
        //电源
        public const uint DSM_FLG_PWR = 0x00002000;
        //零点模式
        public const uint DSM_FLG_ZERO = 0x00004000;

        /// <summary>
        /// 实例初始化
        /// </summary>
        public GarvetorInfo(uint cid)
        {
            // The defaults stay until a configuration response overwrites them. devInfo stays null
            // until a dev response arrives, and while it is null sendCommandsProcess issues no
            // automatic status polls for this device.
            this.cid = cid;
            devInfo = null;
            bdr = 2400;
            mcs = 0;
            spd = 0.00f;
            acc = 0.00f;
            dec = 0.00f;
            cra = 0.00f;
            crn = 0.00f;
            crh = 0.00f;
            s1f = 0;
            s1r = 0;
            s2f = 0;
            s2r = 0;
            zmd = 0;
            osv = 0;
            snr = 0;
            zsd = 0.00f;
            zsp = 0;
            dmd = 0;
            dar = 0;

            curSpd = 0.00f;
            curPos = 0;
            status = 0;
            targetPos = 0;
        }

        /// <summary>
        /// 获取指定设备
        /// </summary>
        /// <param name="cid"></param>
        /// <returns></returns>
        static GarvetorInfo getGarvetorInfo(uint cid)
        {
            // Linear search by address. When addresses repeat, the first registered entry wins. A
            // miss returns null, and responseProcess then drops the frame.
            for (int i = 0; i < infos.Count; i++)
            {
                if (infos[i].cid == cid)
                {
                    return infos[i];
                }

            }

            return null;
        }

        /// <summary>
        /// 增加设备
        /// </summary>
        /// <param name="info"></param>
        public static void addGarvetorInfo(GarvetorInfo info)
        {
            // Registration order sets the round-robin order in sendCommandsProcess. Entries are
            // not checked for duplicates: two entries with one cid are both polled, but responses
            // reach only the first.
            infos.Add(info);
        }


        /*--------------信息成员--------------*/
        /// <summary>
        /// 设备信息
        /// </summary>
        public string devInfo { get; set; }
        /// <summary>
        /// 串行端口速率
        /// </summary>
        public uint bdr { get; set; }
        /// <summary>
        /// 地址
        /// </summary>
        public uint cid { get; set; }
        /// <summary>
        /// 电机工作模式
        /// </summary>
        public uint mcs { get; set; }
        /// <summary>
        /// 速度
        /// </summary>
        public float spd { get; set; }
        /// <summary>
        /// 加速度
        /// </summary>
        public float acc { get; set; }
        /// <summary>
        /// 减速度
        /// </summary>
        public float dec { get; set; }
        /// <summary>
        /// 启动电流
        /// </summary>
        public float cra { get; set; }
        /// <summary>
        /// 额定电流
        /// </summary>
        public float crn { get; set; }
        /// <summary>
        /// 峰值电流
        /// </summary>
        public float crh { get; set; }
        /// <summary>
        /// S1前开关
        /// </summary>
        public uint s1f { get; set; }
        /// <summary>
        /// S1后开关
        /// </summary>
        public uint s1r { get; set; }
        /// <summary>
        /// S2前开关
        /// </summary>
        public uint s2f { get; set; }
        /// <summary>
        /// S2后开关
        /// </summary>
        public uint s2r { get; set; }
        /// <summary>
        /// 零点模式
        /// </summary>
        public uint zmd { get; set; }
        /// <summary>
        /// 零点计数值
        /// </summary>
        public uint osv { get; set; }
        /// <summary>
        /// 传感器编号
        /// </summary>
        public uint snr { get; set; }
        /// <summary>
        /// 零点速度
        /// </summary>
        public float zsd { get; set; }
        /// <summary>
        /// 安全位置
        /// </summary>
        public int zsp { get; set; }
        /// <summary>
        /// 演示模式
        /// </summary>
        public uint dmd { get; set; }
        /// <summary>
        /// 演示模式范围
        /// </summary>
        public uint dar { get; set; }

        /// <summary>
        /// 电机速度
        /// </summary>
        public float curSpd { get; set; }
        /// <summary>
        /// 电机位置
        /// </summary>
        public int curPos { get; set; }
        /// <summary>
        /// 当前状态
        /// </summary>
        public uint status { get; set; }
        /// <summary>
        /// 获取状态标志位
        /// </summary>
        /// <param name="flagMask"></param>
        /// <returns></returns>
        public byte getStatusFlag(uint flagMask)
        {
            // Returns 1 if any bit of the mask is set in the last received status. Example: status
            // 0x0210 with DSM_FLG_WRG_CMD (0x200) gives 1, and with DSM_FLG_FLT (0x40) gives 0.
            if ((status & flagMask) == 0)
                return 0x00;
            else
                return 0x01;
        }
        /// <summary>
        /// 当前目标位置
        /// </summary>
        public int targetPos { get; set; }
        /*--------------信息成员--------------*/







        /*--------------串行通讯--------------*/
        //串行端口
        static System.IO.Ports.SerialPort com_port = new System.IO.Ports.SerialPort();
        /// <summary>
        /// One port instance carries the traffic for every registered device.
        /// </summary>
        static public System.IO.Ports.SerialPort comPort
        {
            get { return com_port; }
        }
        //getter
        //串口数据接收事件
        static System.IO.Ports.SerialDataReceivedEventHandler dataRecievedHandler = new System.IO.Ports.SerialDataReceivedEventHandler(dataRecieved);

        //串口通讯等待应答定时器
        static GarvetorTimer waitResTimer = new GarvetorTimer(1000*1000);
        //是否等待应答
        static bool flagWaitingRes = false;
        //接受数据缓冲
        static byte[] recieveBuffer = new byte[1024];
        /// <summary>
        /// Holds the number of bytes of the frame in progress. Only dataParse changes it.
        /// </summary>
        static int recieveBufferSize = 0;

        //应答数据包列表
        static List<byte[]> reslist = new List<byte[]>();


        //初始化串口通讯
        public static void initSerialPort()
        {
            // A second call would add the handler again, and Thread.Start throws for a thread that
            // has already started, so call this once.
            comPort.DataReceived += new System.IO.Ports.SerialDataReceivedEventHandler(dataRecievedHandler);
            isSerialPortThreadRunning = true;
            serialPortThread.IsBackground = true;
            serialPortThread.Start();
        }

        //打开串口
        public static bool openSerialPort(string comString, int baudrate)
        {
            bool result = true;
            // Only rates from 2400 to 230400 inclusive are accepted. A rate out of range returns
            // false without touching the port. Framing is fixed at 8 data bits, no parity and one
            // stop bit.
            if (baudrate < 2400 || baudrate > 230400)
            {
                result = false;
            }
            if (result)
            {
                comPort.PortName = comString;
                comPort.BaudRate = baudrate;
                comPort.Parity = System.IO.Ports.Parity.None;
                comPort.DataBits = 8;
                comPort.StopBits = System.IO.Ports.StopBits.One;

                // Only Open is guarded, and its exceptions become false. Exceptions from the
                // property setters above, such as renaming a port that is already open, reach the
                // caller.
                try
                {
                    comPort.Open();
                }
                catch
                {
                    result = false;
                }
            }

            return result;
        }

        //关闭串口
        public static bool closeSerialPort()
        {
            bool result = true;
            // Any exception gives false. That includes the discard calls on a port that is already
            // closed, so a second close returns false.
            try
            {
                comPort.DiscardInBuffer();
                comPort.DiscardOutBuffer();
                comPort.Close();
            }
            catch
            {
                if (comPort.IsOpen)
                {
                    result = false;
                }
                else
                {
                    result = false;
                }
            }

            return result;
        }

        //串口数据接收
        private static void dataRecieved(object sender, System.IO.Ports.SerialDataReceivedEventArgs e)
        {
            // Runs on the SerialPort event thread, not the loop thread. Finished frames reach the
            // loop through reslist under its lock. Exceptions are discarded, so bytes from a
            // failed read are gone.
            try
            {
                if (comPort.BytesToRead > 0)
                {

                    byte[] data = new byte[comPort.BytesToRead];
                    comPort.Read(data, 0, data.Length);
                    foreach (byte value in data)
                    {
                        dataParse(value);
                    }
                }
                
            }
            catch
            {
            }
        }

        //串口通讯发送
        static void _sendCmd(string cmd, bool flg)
        {
            // When the port is closed nothing is written and flagWaitingRes is unchanged. A
            // command already taken from cmdList by sendCommandsProcess is then neither sent nor
            // queued again.
            if (comPort.IsOpen)
            {
                try
                {
                    //应答超时，主动复位
                    long timoutInterval = 250 * 1000;

                    // The wait is 250*1000 by default and 1500*1000 when the whole command is
                    // "sav" or its second token is "sav". The second case covers "3 sav" as built
                    // by sendCommand. Other commands, for example "3 cfg bdr=9600", keep the
                    // default.
                    string[] cmdToken = cmd.Split(' ');
                    if ("sav".Equals(cmd))
                    {
                        timoutInterval = 1500 * 1000;
                    }
                    else if (cmdToken.Length > 1 && "sav".Equals(cmdToken[1]))
                    {
                        timoutInterval = 1500 * 1000;
                    }
                    // The newline ends the command line. sendCommandsProcess always passes flg as
                    // true, so each successful write blocks further sends until a frame arrives or
                    // the timer expires. If Write throws, the flag is not set and the next pass
                    // may send again.
                    comPort.Write(cmd + "\n");
                    waitResTimer.start(timoutInterval);
                    flagWaitingRes = flg;

                }
                catch
                {

                }

            }
        }

        //数据解析，将串口报文封装为数据包，加入新列表，用来处理
        public static void dataParse(byte data)
        {
            // 0xFF always starts a new frame and throws away any partial one. The escaping in
            // toSendData keeps this value out of frame contents.
            if (data == 0xFF)
            {
                recieveBufferSize = 0;
                recieveBuffer[recieveBufferSize] = data;
                recieveBufferSize++;
            }
            else if (recieveBufferSize >= recieveBuffer.Length)
            {
                //报文超出缓冲长度，丢弃
                recieveBufferSize = 0;
                return;
            }
            else if (data == 0xFE)
            {
                recieveBuffer[recieveBufferSize] = data;
                recieveBufferSize++;

                byte[] tmp = new byte[recieveBufferSize];
                Buffer.BlockCopy(recieveBuffer, 0, tmp, 0, recieveBufferSize);
                lock (reslist)
                {
                    reslist.Add(tmp);
                }
            }
            else
            {
                recieveBuffer[recieveBufferSize] = data;
                recieveBufferSize++;
            }
            // When a frame in progress reaches three bytes (start, address, command), the timer
            // restarts with 3*1000*1000. This gives the rest of the frame a longer wait than the
            // send timeout. It happens once per frame.
            if (recieveBufferSize == 3)
            {
                waitResTimer.start(3 * 1000 * 1000);
            }

        }

        /// <summary>
        /// 命令字符串信息
        /// </summary>
        public static string cmdString { get; set; }

        //串口通讯报文解析函数
        #region 
        private float convertFloat(byte[] data)
        {
            // Each of the five bytes adds 7 bits, first byte highest. The first byte is shifted by
            // 28, so only its low four bits fit in 32 bits. The bits are reinterpreted through
            // TokenValue, not converted numerically. Example: 03 7C 00 00 00 packs to 0x3F800000,
            // which reads as 1.0f.
            TokenValue token = new TokenValue();
            token.uData = data[0];
            token.uData <<= 7;
            token.uData |= data[1];
            token.uData <<= 7;
            token.uData |= data[2];
            token.uData <<= 7;
            token.uData |= data[3];
            token.uData <<= 7;
            token.uData |= data[4];

            return token.fData;
        }

        private uint convertUint(byte[] data)
        {
            // Same packing as convertFloat, read as unsigned. Example: 0F 7F 7F 7F 7F gives
            // 0xFFFFFFFF, that is 4294967295.
            TokenValue token = new TokenValue();
            token.uData = data[0];
            token.uData <<= 7;
            token.uData |= data[1];
            token.uData <<= 7;
            token.uData |= data[2];
            token.uData <<= 7;
            token.uData |= data[3];
            token.uData <<= 7;
            token.uData |= data[4];

            return token.uData;
        }

        private int convertInt(byte[] data)
        {
            // Same bits read as signed. The bytes 0F 7F 7F 7F 7F give -1 here.
            TokenValue token = new TokenValue();
            token.uData = data[0];
            token.uData <<= 7;
            token.uData |= data[1];
            token.uData <<= 7;
            token.uData |= data[2];
            token.uData <<= 7;
            token.uData |= data[3];
            token.uData <<= 7;
            token.uData |= data[4];

            return token.iData;
        }

        //定义 token 数据结构
        //该结构体为联合体，可以根据需求获取指定 token 数值
        //占用 4 字节
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Explicit, Size = 4)]
        struct TokenValue
        {
            /// <summary>
            /// All three fields start at offset 0 and share the same four bytes. Writing uData and
            /// then reading iData or fData reinterprets those bits.
            /// </summary>
            [System.Runtime.InteropServices.FieldOffset(0)]
            public Int32 iData;
            [System.Runtime.InteropServices.FieldOffset(0)]
            public UInt32 uData;
            [System.Runtime.InteropServices.FieldOffset(0)]
            public float fData;
        }

        private bool bcc_checksum(byte[] res)
        {
            // The checksum arrives split over two bytes. The byte shift keeps only bit 0 of
            // res[len-3], which becomes bit 7, and res[len-2] supplies the lower bits. The XOR
            // then runs over res[1] to res[len-4] (address, command and payload, not the 0xFF
            // start). The frame is valid when the result is zero. Example: 0x01 and 0x23 give
            // 0xA3, so those bytes must XOR to 0xA3.
            byte cs = res[res.Length - 3];
            cs <<= 7;
            cs |= res[res.Length - 2];

            for (int i = 1; i < res.Length - 3; i++)
            {
                cs ^= res[i];
            }
            if (cs != 0)
            {
                return false;
            }
            return true;
        }

        //解析
        public bool parse(byte[] res)
        {
            bool result = true;

            // Six bytes is the smallest frame: start, address, command, two checksum bytes and
            // end, with an empty payload.
            if (res == null || res.Length < 6)
            {
                result = false;
                return result;
            }

            if (!bcc_checksum(res))
            {
                result = false;
                return result;
            }

            byte cmd = res[2];
            // Command codes other than the three handled below return true without changing any
            // field.
            switch (cmd)
            {
                //握手
                case DSM_CMD_DEV:
                    // The payload runs from res[3] to res[len-4]. It is decoded with
                    // Encoding.Default.
                    devInfo = System.Text.Encoding.Default.GetString(res, 3, res.Length - 6);
                    break;
                //状态
                case DSM_CMD_STS:
                    // 21 bytes means the 6 framing bytes plus three 5-byte values: speed at 3..7,
                    // position at 8..12, status at 13..17. A shorter frame returns false and
                    // leaves all three fields unchanged.
                    if (res.Length < 21)
                    {
                        result = false;
                        break;
                    }
                    byte[] tmp = new byte[5];
                    Buffer.BlockCopy(res, 3, tmp, 0, 5);
                    curSpd = convertFloat(tmp);
                    Buffer.BlockCopy(res, 8, tmp, 0, 5);
                    curPos = convertInt(tmp);
                    Buffer.BlockCopy(res, 13, tmp, 0, 5);
                    status = convertUint(tmp);
                    // The values are stored even when the wrong-command flag is set; only the
                    // return value becomes false. responseProcess does not read that return value.
                    if ((status&GarvetorInfo.DSM_FLG_WRG_CMD)==GarvetorInfo.DSM_FLG_WRG_CMD)
                    {
                        result = false;
                    }


                    break;
                //参数
                case DSM_CMD_GET_CFG:
                    //解析串口数据包
                    string[] cfgList = System.Text.Encoding.Default.GetString(res, 3, res.Length - 6).Split(' ');
                    foreach (string cfg in cfgList)
                    {
                        string[] argList = cfg.Split('=');
                        if (("bdr").Equals(argList[0]))
                        {
                            try
                            {
                                bdr = uint.Parse(argList[1]);
                            }
                            catch
                            {
                                // This fallback of 9600 differs from the constructor default of
                                // 2400.
                                bdr = 9600;
                            }
                        }
                        else if (("cid").Equals(argList[0]))
                        {
                            try
                            {
                                // A new cid changes which frames getGarvetorInfo routes to this
                                // object and the prefix of later commands. Commands already in
                                // cmdList keep the prefix they were queued with.
                                cid = uint.Parse(argList[1]);
                            }
                            catch
                            {
                                cid = 1;
                            }
                        }
                        else if (("mcs").Equals(argList[0]))
                        {
                            try
                            {
                                mcs = uint.Parse(argList[1]);

                            }
                            catch
                            {
                                mcs = 0;
                            }
                        }
                        else if (("spd").Equals(argList[0]))
                        {
                            try
                            {
                                // Float keys parse with the invariant culture, so '.' is the
                                // decimal point. Integer keys parse with the current culture.
                                spd = float.Parse(argList[1], CultureInfo.InvariantCulture);
                            }
                            catch
                            {
                                spd = 0.00f;
                            }
                        }
                        else if (("acc").Equals(argList[0]))
                        {
                            try
                            {
                                acc = float.Parse(argList[1], CultureInfo.InvariantCulture);
                            }
                            catch
                            {
                                acc = 0.00f;
                            }
                        }
                        else if (("dec").Equals(argList[0]))
                        {
                            try
                            {
                                dec = float.Parse(argList[1], CultureInfo.InvariantCulture);
                            }
                            catch
                            {
                                dec = 0.00f;
                            }
                        }
                        else if (("cra").Equals(argList[0]))
                        {
                            try
                            {
                                cra = float.Parse(argList[1], CultureInfo.InvariantCulture);
                            }
                            catch
                            {
                                cra = 0.00f;
                            }
                        }
                        else if (("crn").Equals(argList[0]))
                        {
                            try
                            {
                                crn = float.Parse(argList[1], CultureInfo.InvariantCulture);
                            }
                            catch
                            {
                                crn = 0.00f;
                            }
                        }
                        else if (("crh").Equals(argList[0]))
                        {
                            try
                            {
                                crh = float.Parse(argList[1], CultureInfo.InvariantCulture);
                            }
                            catch
                            {
                                crh = 0.00f;
                            }
                        }
                        else if (("s1f").Equals(argList[0]))
                        {
                            try
                            {
                                s1f = uint.Parse(argList[1]);
                            }
                            catch
                            {
                                s1f = 0;
                            }
                        }
                        else if (("s1r").Equals(argList[0]))
                        {
                            try
                            {
                                s1r = uint.Parse(argList[1]);
                            }
                            catch
                            {
                                s1r = 0;
                            }
                        }
                        else if (("s2f").Equals(argList[0]))
                        {
                            try
                            {
                                s2f = uint.Parse(argList[1]);
                            }
                            catch
                            {
                                s2f = 0;
                            }
                        }
                        else if (("s2r").Equals(argList[0]))
                        {
                            try
                            {
                                s2r = uint.Parse(argList[1]);
                            }
                            catch
                            {
                                s2r = 0;
                            }
                        }
                        else if (("zmd").Equals(argList[0]))
                        {
                            try
                            {
                                zmd = uint.Parse(argList[1]);
                            }
                            catch
                            {
                                zmd = 0;
                            }
                        }
                        else if (("osv").Equals(argList[0]))
                        {
                            try
                            {
                                osv = uint.Parse(argList[1]);
                            }
                            catch
                            {
                                osv = 0;
                            }
                        }
                        else if (("snr").Equals(argList[0]))
                        {
                            try
                            {
                                snr = uint.Parse(argList[1]);
                            }
                            catch
                            {
                                snr = 0;
                            }
                        }
                        else if (("zsd").Equals(argList[0]))
                        {
                            try
                            {
                                zsd = float.Parse(argList[1], CultureInfo.InvariantCulture);
                            }
                            catch
                            {
                                zsd = 0.00f;
                            }
                        }
                        else if (("zsp").Equals(argList[0]))
                        {
                            try
                            {
                                // zsp is the only signed configuration value, so "-100" parses
                                // here. The uint keys would reject it and use their fallback.
                                zsp = int.Parse(argList[1]);
                            }
                            catch
                            {
                                zsp = 0;
                            }
                        }
                        else if (("dmd").Equals(argList[0]))
                        {
                            try
                            {
                                dmd = uint.Parse(argList[1]);
                            }
                            catch
                            {
                                dmd = 0;
                            }
                        }
                        else if (("dar").Equals(argList[0]))
                        {
                            try
                            {
                                dar = uint.Parse(argList[1]);
                            }
                            catch
                            {
                                dar = 0;
                            }
                        }
                    }
                    break;

            }

            return result;
        }
        #endregion

        //串口线程是否运行
        static bool isSerialPortThreadRunning
        {
            get;
            set;
        }
        //串口线程
        static System.Threading.Thread serialPortThread = new System.Threading.Thread(serialPortThreadProcess);

        //串口线程处理
        private static void serialPortThreadProcess(object obj)
        {
            // The loop has no wait. Each pass handles at most one queued response and then makes
            // at most one send decision, so an answer clears the waiting flag before the next send
            // is considered.
            while (isSerialPortThreadRunning)
            {
                responseProcess();
                sendCommandsProcess();
            }
        }

        //应答解析
        public static void responseProcess()
        {
            byte[] resData = null;
            // Only the removal from the list happens under the lock. Parsing runs outside it, so
            // dataParse is not held up while a frame is decoded.
            lock (reslist)
            {
                if (reslist.Count > 0)
                {
                    resData = reslist[0];
                    reslist.RemoveAt(0);
                }
            }
            if (resData != null)
            {
                // The address comes from the second byte, so only cid values up to 255 can match.
                // A one-byte frame, produced when 0xFE arrives with an empty buffer, matches
                // nothing.
                GarvetorInfo info = resData.Length > 1 ? getGarvetorInfo(resData[1]) : null;
                if (info != null)
                {
                    info.parse(resData);
                }
                // Any dequeued frame ends the wait, including frames with a bad checksum or an
                // unknown address.
                flagWaitingRes = false;
            }
        }

        //发送命令
        public static void sendCommandsProcess()
        {
            // When not waiting, the current device's queued command goes first. If its queue is
            // empty and devInfo is set, a status poll is sent instead. The index then advances
            // whether or not anything was sent. With three devices it visits 0, 1, 2, 0, one
            // device per pass.
            if (!flagWaitingRes)
            {
                string cmdString = null;
                bool flg = true;
                if (infos.Count > 0)
                {
                    cmdString = infos[garvetorIndex].getCommand();
                    if (cmdString == null && infos[garvetorIndex].devInfo != null)
                    {
                        cmdString = infos[garvetorIndex].getCommandSts();
                    }
                    garvetorIndex++;
                    if (garvetorIndex >= infos.Count)
                    {
                        garvetorIndex = 0;
                    }
                }
                if (cmdString != null)
                {
                    _sendCmd(cmdString, flg);
                }
            }
            else
            {
                // While waiting, a closed port ends the wait at once instead of running until the
                // timer expires.
                if (!comPort.IsOpen)
                {
                    flagWaitingRes = false;
                    return;
                }
                // On timeout the wait is released without an answer. The command that was sent is
                // not repeated.
                if (waitResTimer.isTimeout())
                {
                    waitResTimer.stop();
                    flagWaitingRes = false;
                }
            }
        }

        /*--------------串行通讯--------------*/







        /********************/
        /*COMMAND*/
        //命令列表
        List<string> cmdList = new List<string>();
        /// <summary>
        /// cmdList is per device. Callers add to it and the serial thread removes from it, both
        /// under its lock. Null or empty strings return false and queue nothing; whitespace is
        /// accepted.
        /// </summary>
        public bool sendCommand(string cmd)
        {
            bool rst = false;
            if (cmd != null && !("").Equals(cmd))
            {
                lock (cmdList)
                {
                    // The address is fixed when the command is queued. Example: with cid 3,
                    // moveto(100) queues "3 pos 100", which _sendCmd writes as "3 pos 100\n".
                    cmdList.Add(cid + " " + cmd);
                    rst = true;
                }
            }


            return rst;
        }

        //获取命令
        private string getCommand()
        {
            string cmd = null;
            // The unlocked count check skips the lock when the queue is empty. The count is
            // checked again inside the lock before the oldest entry is removed.
            if (cmdList.Count > 0)
            {
                lock (cmdList)
                {
                    if (cmdList.Count > 0)
                    {
                        cmd = cmdList[0];
                        cmdList.RemoveAt(0);
                    }
                }
            }
            return cmd;
        }

        //获取状态
        private string getCommandSts()
        {
            // Status polls are never queued. Each one is built fresh with the current cid, for
            // example "3 sts".
            string cmd = "sts";
            cmd = cid + " " + cmd;
            return cmd;
        }



        /*--------------接口函数--------------*/
        /// <summary>
        /// 握手
        /// </summary>
        public void handShake()
        {
            // The reply to "dev" fills devInfo through parse, and that turns on the automatic
            // status polling in sendCommandsProcess.
            sendCommand("dev");
        }

        /// <summary>
        /// 加载配置
        /// </summary>
        public void loadConfig()
        {
            // The reply to "cfg" with no arguments is expected to carry command code 0x03, whose
            // key=value text parse copies into the fields.
            sendCommand("cfg");
        }
        /// <summary>
        /// 保存配置
        /// </summary>
        public void saveConfig()
        {
            // In _sendCmd, "sav" gets the longer 1500*1000 response wait.
            sendCommand("sav");
        }

        /// <summary>
        /// 使能
        /// </summary>
        public void enable()
        {
            sendCommand("ena");
        }
        /// <summary>
        /// 失能
        /// </summary>
        public void disable()
        {
            sendCommand("off");
        }

        /// <summary>
        /// 归零
        /// </summary>
        public void org()
        {
            sendCommand("org");
        }

        /// <summary>
        /// 移动
        /// </summary>
        public void move()
        {
            sendCommand("mov");
        }

        /// <summary>
        /// 移动到指定位置
        /// </summary>
        /// <param name="pos"></param>
        public void moveto(int pos)
        {
            // Format "d" writes negatives with a minus sign, so -50 queues "pos -50".
            sendCommand("pos "+pos.ToString("d"));
        }

        /// <summary>
        /// 停止
        /// </summary>
        /// <param name="mode"></param>
        public void stop(int mode)
        {
            sendCommand("stp "+mode.ToString("d"));
        }

        /// <summary>
        /// 零点计数
        /// </summary>
        public void zeroStart()
        {
            sendCommand("zero start");
        }

        /// <summary>
        /// 零点停止
        /// </summary>
        public void zeroStop()
        {
            sendCommand("zero stop");
        }
        /// <summary>
        /// 获取状态
        /// </summary>
        public void getStatus()
        {
            sendCommand("sts");
        }
        /// <summary>
        /// 设置波特率
        /// </summary>
        /// <param name="bdr"></param>
        public void setBaudrate(uint bdr)
        {
            // This changes only the stored value and the device setting. The shared serial port
            // keeps its current rate.
            this.bdr = bdr;
            sendCommand("cfg bdr="+bdr.ToString("d"));
        }
        /// <summary>
        /// 设置地址
        /// </summary>
        /// <param name="cid"></param>
        public void setCid(uint cid)
        {
            // The command is queued before this.cid changes, so it still carries the old address.
            // Example: with cid 3, setCid(5) queues "3 cfg cid=5", and later commands and status
            // polls use 5.
            sendCommand("cfg cid="+cid.ToString("d"));
            this.cid = cid;
        }
        /// <summary>
        /// 设置电机控制模式
        /// </summary>
        /// <param name="mcs"></param>
        public void setMcs(uint mcs)
        {
            this.mcs = mcs;
            sendCommand("cfg mcs="+mcs.ToString("d"));
        }
        /// <summary>
        /// 设置速度
        /// </summary>
        /// <param name="speed"></param>
        public void setSpeed(float speed)
        {
            this.spd = speed;
            // With the invariant culture, "f" gives two decimals, so 1.5 becomes "1.50". That
            // matches the "f2" used by setCra.
            sendCommand("cfg spd="+speed.ToString("f", CultureInfo.InvariantCulture));
        }
        /// <summary>
        /// 设置加速度
        /// </summary>
        /// <param name="acc"></param>
        public void setAcceleration(float acc)
        {
            this.acc = acc;
            sendCommand("cfg acc=" + acc.ToString("f", CultureInfo.InvariantCulture));
        }
        /// <summary>
        /// 设置减速度
        /// </summary>
        /// <param name="dec"></param>
        public void setDeceleration(float dec)
        {
            this.dec = dec;
            sendCommand("cfg dec=" + dec.ToString("f", CultureInfo.InvariantCulture));
        }
        /// <summary>
        /// 设置启动电流
        /// </summary>
        /// <param name="cra"></param>
        public void setCra(float cra)
        {
            this.cra = cra;
            sendCommand("cfg cra=" + cra.ToString("f2", CultureInfo.InvariantCulture));
        }
        /// <summary>
        /// 设置额定电流
        /// </summary>
        /// <param name="crn"></param>
        public void setCrn(float crn)
        {
            this.crn = crn;
            sendCommand("cfg crn=" + crn.ToString("f2", CultureInfo.InvariantCulture));
        }
        /// <summary>
        /// 设置峰值电流
        /// </summary>
        /// <param name="crh"></param>
        public void setCrh(float crh)
        {
            this.crh = crh;
            sendCommand("cfg crh=" + crh.ToString("f2", CultureInfo.InvariantCulture));
        }
        /// <summary>
        /// 设置电流
        /// </summary>
        /// <param name="cra"></param>
        /// <param name="crn"></param>
        /// <param name="crh"></param>
        public void setCurrent(float cra, float crn, float crh)
        {
            this.cra = cra;
            this.crn = crn;
            this.crh = crh;

            // All three pairs go in one cfg command separated by spaces, the same key=value form
            // that parse splits when reading a configuration reply.
            sendCommand("cfg cra=" + cra.ToString("f", CultureInfo.InvariantCulture) + " crn=" + crn.ToString("f", CultureInfo.InvariantCulture) + " crh=" + crh.ToString("f", CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// 设置前开关
        /// </summary>
        /// <param name="s1f"></param>
        public void setS1f(uint s1f)
        {
            this.s1f = s1f;
            sendCommand("cfg s1f=" + s1f.ToString("d"));
        }
        /// <summary>
        /// 设置S1后开关
        /// </summary>
        /// <param name="s1r"></param>
        public void setS1r(uint s1r)
        {
            this.s1r = s1r;
            sendCommand("cfg s1r=" + s1r.ToString("d"));
        }
        /// <summary>
        /// 设置S2前开关
        /// </summary>
        /// <param name="s2f"></param>
        public void setS2f(uint s2f)
        {
            this.s2f = s2f;
            sendCommand("cfg s2f=" + s2f.ToString("d"));
        }
        /// <summary>
        /// 设置S2后开关
        /// </summary>
        /// <param name="s2r"></param>
        public void setS2r(uint s2r)
        {
            this.s2r = s2r;
            sendCommand("cfg s2r=" + s2r.ToString("d"));
        }
        /// <summary>
        /// 设置零点模式
        /// </summary>
        /// <param name="mode"></param>
        public void setZeroMode(uint mode)
        {
            this.zmd = mode;
            sendCommand("cfg zmd="+mode.ToString("d"));
        }
        /// <summary>
        /// 设置零点计数值
        /// </summary>
        /// <param name="osv"></param>
        public void setOsv(uint osv)
        {
            this.osv = osv;
            sendCommand("cfg osv="+osv.ToString("d"));
        }
        /// <summary>
        /// 设置传感器编号
        /// </summary>
        /// <param name="snr"></param>
        public void setSnr(uint snr)
        {
            this.snr = snr;
            sendCommand("cfg snr="+snr.ToString("d"));
        }
        /// <summary>
        /// 设置寻零速度
        /// </summary>
        /// <param name="speed"></param>
        public void setZeroSpeed(float speed)
        {
            this.zsd = speed;
            sendCommand("cfg zsd="+speed.ToString("f", CultureInfo.InvariantCulture));
        }
        /// <summary>
        /// 设置安全
        /// </summary>
        /// <param name="pos"></param>
        public void setSafePosition(int pos)
        {
            this.zsp = pos;
            sendCommand("cfg zsp="+pos.ToString("d"));
        }
        /// <summary>
        /// 设置零点
        /// </summary>
        /// <param name="osv"></param>
        /// <param name="snr"></param>
        /// <param name="zsd"></param>
        /// <param name="zsp"></param>
        public void setZeroParams(uint osv, uint snr, float zsd, int zsp)
        {
            this.osv = osv;
            this.snr = snr;
            this.zsd = zsd;
            this.zsp = zsp;

            // Four values go in one cfg command. zsp is formatted as a signed integer, so a
            // negative safe position is sent with its minus sign.
            sendCommand("cfg osv=" + osv.ToString("d") + " snr=" + snr.ToString("d") + " zsd=" + zsd.ToString("f", CultureInfo.InvariantCulture) + " zsp=" + zsp.ToString("d"));
            
        }
        /*--------------接口函数--------------*/

    }
}
