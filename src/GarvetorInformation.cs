/*
 * Talks to a device over a serial port, sending text commands and receiving binary framed replies,
 * and mirrors the device's identity, configuration and live status in the properties of one shared
 * instance. Outbound, each public command or setter builds a text line, and sendCommand writes it
 * with a trailing newline. Inbound, the port's DataReceived handler feeds bytes one at a time to
 * dataParse, which cuts frames between 0xFF and 0xFE and queues copies in reslist under a lock. A
 * background thread started by initSerialPort drains that queue and hands each frame to parse on
 * the shared instance, which checks the XOR checksum and updates properties by frame type. Call
 * initSerialPort once, then openSerialPort, before any command can reach the device.
 */
using System;
using System.IO.Ports;
using System.Threading;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;

namespace GARVETOR
{
    class GarvetorInformation
    {
        /// <summary>
        /// The single instance that responseProcess updates and getGarvetorInfo returns; it starts
        /// with cid 0 and the constructor defaults until replies overwrite them.
        /// </summary>
        private static GarvetorInformation info = new GarvetorInformation(0);

        private static SerialPort com_port = new SerialPort();
        /// <summary>
        /// Kept in a field so that initSerialPort attaches this same delegate to the port.
        /// </summary>
        private static SerialDataReceivedEventHandler dataRecievedHandler = new SerialDataReceivedEventHandler(dataRecieved);
        /// <summary>
        /// Collects the bytes of the frame in progress; only dataParse reads or writes it, and it
        /// holds at most 1024 bytes.
        /// </summary>
        private static byte[] recieveBuffer = new byte[1024];
        /// <summary>
        /// Next write index in recieveBuffer, which is also the current frame length; a 0xFF byte
        /// resets it to zero.
        /// </summary>
        private static int recieveBufferSize = 0;
        /// <summary>
        /// Completed frames waiting for the worker thread; dataParse and responseProcess both lock
        /// on this list because they run on different threads.
        /// </summary>
        private static List<byte[]> reslist = new List<byte[]>();
        /// <summary>
        /// Created when the type initializes but idle until initSerialPort starts it; a Thread can
        /// be started only once.
        /// </summary>
        private static Thread serialPortThread = new Thread(new ParameterizedThreadStart(serialPortThreadProcess));
        /// <summary>
        /// Overlays int, uint and float on the same four bytes, so a bit pattern built in uData can
        /// be read back as a signed int or an IEEE float without numeric conversion. For example,
        /// uData 0x40000000 reads as fData 2.0.
        /// </summary>
        [StructLayout(LayoutKind.Explicit, Size = 4)]
        private struct TokenValue
        {
            [FieldOffset(0)]
            public int iData;

            [FieldOffset(0)]
            public UInt32 uData;

            [FieldOffset(0)]
            public float fData;
        }

        /// <summary>
        /// Loop condition of serialPortThreadProcess; initSerialPort sets it to true, and the
        /// worker thread exits once it is false.
        /// </summary>
        private static bool isSerialPortThreadRunning { get; set; }

        /// <summary>
        /// Sets the given cid and fills the rest with defaults: 2400 for bdr, null for devInfo and
        /// zero elsewhere.
        /// </summary>
        public GarvetorInformation(uint cid)
        {

            this.cid = cid;
            this.devInfo = null;
            this.bdr = 2400;
            this.mcs = 0;
            this.spd = 0;
            this.acc = 0;
            this.dec = 0;
            this.cra = 0;
            this.crn = 0;
            this.crh = 0;
            this.s1f = 0;
            this.s1r = 0;
            this.s2f = 0;
            this.s2r = 0;
            this.zmd = 0;
            this.osv = 0;
            this.snr = 0;
            this.zsd = 0;
            this.zsp = 0;
            this.dmd = 0;
            this.dar = 0;
            this.curSpd = 0;
            this.curPos = 0;
            this.status = 0;
        }


        /// <summary>
        /// Device values mirrored from replies: devInfo comes from type 0x01 frames, curSpd, curPos
        /// and status from type 0x02 frames, and the rest from the key=value text of type 0x03
        /// frames. The setters below also write them locally before sending.
        /// </summary>
        public string            devInfo{ get; set; }
        public uint   bdr { get; set; }
        public uint   cid { get; set; }
        public uint   mcs { get; set; }
        public float spd { get; set; }
        public float acc { get; set; }
        public float dec { get; set; }
        public float cra { get; set; }
        public float crn { get; set; }
        public float crh { get; set; }
        public uint   s1f { get; set; }
        public uint   s1r { get; set; }
        public uint   s2f { get; set; }
        public uint   s2r { get; set; }
        public uint   zmd { get; set; }
        public uint   osv { get; set; }
        public uint   snr { get; set; }
        public float zsd { get; set; }
        public int      zsp { get; set; }
        public uint   dmd { get; set; }
        public uint   dar { get; set; }
        public float   curSpd { get; set; }
        public int    curPos { get; set; }
        public uint   status { get; set; }

        /// <summary>
        /// Frame type codes; their values equal the literal case labels that parse switches on in
        /// res[2].
        /// </summary>
        private const byte DSM_CMD_DEV       = 0x01;
        private const byte DSM_CMD_STS       = 0x02;
        private const byte DSM_CMD_GET_CFG   = 0x03;

        /// <summary>
        /// Single-bit masks for the status word carried by type 0x02 frames; test them with
        /// getStatusFlag. parse itself checks only DSM_FLG_WRG_CMD.
        /// </summary>
        public const uint DSM_FLG_S1         = 0x0001;
        public const uint DSM_FLG_S2         = 0x0002;
        public const uint DSM_FLG_POS        = 0x0010;
        public const uint DSM_FLG_SPD        = 0x0020;
        public const uint DSM_FLG_FLT        = 0x0040;
        public const uint DSM_FLG_ORG        = 0x0080;
        public const uint DSM_FLG_STP        = 0x0100;
        public const uint DSM_FLG_WRG_CMD    = 0x0200;
        public const uint DSM_FLG_FLASH_ERR  = 0x0400;
        public const uint DSM_FLG_DEMO       = 0x0800;
        public const uint DSM_FLG_HS         = 0x1000;
        public const uint DSM_FLG_PWR        = 0x2000;
        public const uint DSM_FLG_ZERO       = 0x4000;

        public static GarvetorInformation getGarvetorInfo()
        {
            return info;
        }

        /// <summary>
        /// Every static and instance method uses this one port object, so the process holds a
        /// single connection.
        /// </summary>
        public static SerialPort comPort { get { return com_port; } }

        /// <summary>
        /// Attaches the receive handler and starts the worker thread. Call it once: a second call
        /// adds the handler again, and Start throws for a thread that is already started.
        /// </summary>
        public static void initSerialPort()
        {
            comPort.DataReceived += dataRecievedHandler;
            isSerialPortThreadRunning = true;
            serialPortThread.IsBackground = true;
            serialPortThread.Start();
        }

        /// <summary>
        /// Opens the named port with 8 data bits, no parity and one stop bit. Returns false without
        /// touching the port when baudrate lies outside 2400 to 230400 inclusive (for example 1200
        /// or 460800). Also returns false when Open throws, such as for a missing or busy port.
        /// </summary>
        public static bool openSerialPort(string comString, int baudrate)
        {
            bool isOk = true;
            if (baudrate < 2400 || baudrate > 230400)
            {
                isOk = false;
            }

            if (isOk)
            {
                comPort.PortName = comString;
                comPort.BaudRate = baudrate;
                comPort.Parity = Parity.None;
                comPort.DataBits = 8;
                comPort.StopBits = StopBits.One;
                try
                {
                    comPort.Open();
                }
                catch 
                {
                    isOk = false;
                }
            }

            return isOk;
        }

        /// <summary>
        /// Discards pending input and output, then closes. If any step throws, both branches give
        /// false; for instance, on a port that is not open DiscardInBuffer throws
        /// InvalidOperationException, so the result is false.
        /// </summary>
        public static bool closeSerialPort()
        {
            bool isOk = true;
            try
            {
                comPort.DiscardInBuffer();
                comPort.DiscardOutBuffer();
                comPort.Close();
            }
            catch
            {
                if (!comPort.IsOpen)
                {
                    isOk = false;
                }
                else
                {
                    isOk = false;
                }

            }

            return isOk;
        }

        /// <summary>
        /// Runs on the thread SerialPort uses for its events. It reads every byte available at that
        /// moment and parses them in order. Any exception is swallowed, so the rest of that batch
        /// is dropped and the frame state stays as it was at the throw.
        /// </summary>
        private static void dataRecieved(object sender, SerialDataReceivedEventArgs e)
        {
            try
            {
                if (comPort.BytesToRead > 0)
                {
                    byte[] data = new byte[comPort.BytesToRead];
                    comPort.Read(data, 0, data.Length);
                    foreach (byte token in data)
                    {
                        dataParse(token);
                    }
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Byte-by-byte frame assembler: 0xFF starts a frame by resetting the index and storing
        /// itself, 0xFE ends it by storing itself and queuing a copy, and any other byte is
        /// appended. For the input FF 01 02 ... FE, one array beginning with FF and ending with FE
        /// is queued. The index is not reset after 0xFE, so bytes arriving before the next 0xFF
        /// extend the old buffer contents.
        /// </summary>
        public static void dataParse(byte data)
        {
            if (data == 0xff)
            {
                recieveBufferSize = 0;
                recieveBuffer[recieveBufferSize] = data;
                recieveBufferSize++;
                return;
            }
            else if(data == 0xfe)
            {
                // The copy is needed because recieveBuffer is reused for the next frame while the
                // queued array may still be waiting for the worker thread.
                recieveBuffer[recieveBufferSize] = data;
                recieveBufferSize++;
                byte[] res = new byte[recieveBufferSize];
                Buffer.BlockCopy(recieveBuffer, 0, res, 0, recieveBufferSize);
                lock (reslist)
                {
                    reslist.Add(res);
                }

            }
            else
            {
                recieveBuffer[recieveBufferSize] = data;
                recieveBufferSize ++;
            }
        }

        /// <summary>
        /// Polls the queue in a loop with no wait between calls, for as long as
        /// isSerialPortThreadRunning is true.
        /// </summary>
        private static void serialPortThreadProcess(Object obj)
        {
            while (isSerialPortThreadRunning)
            {
                responseProcess();
            }
        }
        /// <summary>
        /// Takes the oldest frame under the lock, releases the lock and only then parses, so
        /// dataParse can keep queuing while parse runs. An empty queue returns at once. Removing
        /// from index 0 keeps frames in arrival order.
        /// </summary>
        public static void responseProcess()
        {
            byte[] res = null;
            lock(reslist)
            {
                if (reslist.Count > 0)
                {
                    res = reslist[0];
                    reslist.RemoveAt(0);
                }
            }

            if (null != res)
            {
                info.parse(res);
            }
        }

        /// <summary>
        /// Rebuilds a 32-bit pattern from five 7-bit groups, most significant first, then reads it
        /// as a float. After four shifts of 7, data[0] sits at bit 28, so only its low four bits
        /// survive. Each later byte is ORed into the low seven bits, so a byte above 0x7F would
        /// overlap the group before it. Example: 04 00 00 00 00 gives 0x40000000, which is 2.0f.
        /// </summary>
        private float convertFloat(byte[] data)
        {
            TokenValue tv = new TokenValue();
            tv.uData = data[0];
            tv.uData <<= 7;
            tv.uData |= data[1];
            tv.uData <<= 7;
            tv.uData |= data[2];
            tv.uData <<= 7;
            tv.uData |= data[3];
            tv.uData <<= 7;
            tv.uData |= data[4];

            return tv.fData;
        }

        /// <summary>
        /// Same packing as convertFloat, returned as unsigned: 00 00 00 02 10 gives 2&lt;&lt;7 |
        /// 0x10 = 0x110, which is DSM_FLG_STP plus DSM_FLG_POS.
        /// </summary>
        private UInt32 convertUint(byte[] data)
        {
            TokenValue tv = new TokenValue();
            tv.uData = data[0];
            tv.uData <<= 7;
            tv.uData |= data[1];
            tv.uData <<= 7;
            tv.uData |= data[2];
            tv.uData <<= 7;
            tv.uData |= data[3];
            tv.uData <<= 7;
            tv.uData |= data[4];

            return tv.uData;
        }

        /// <summary>
        /// Same packing, read as signed, so a value with bit 31 set comes out negative: 08 00 00 00
        /// 00 gives 0x80000000, which is int.MinValue.
        /// </summary>
        private int convertInt(byte[] data)
        {
            TokenValue tv = new TokenValue();
            tv.uData = data[0];
            tv.uData <<= 7;
            tv.uData |= data[1];
            tv.uData <<= 7;
            tv.uData |= data[2];
            tv.uData <<= 7;
            tv.uData |= data[3];
            tv.uData <<= 7;
            tv.uData |= data[4];

            return tv.iData;
        }

        /// <summary>
        /// The received check value sits in the two bytes before the trailing 0xFE. Because resBcc
        /// is a byte, shifting it left by 7 keeps only the low bit of the first check byte, now in
        /// bit 7, and the second check byte is ORed in below it. XORing bytes 1 through Length-4
        /// into it gives zero exactly when it equals their XOR. Example: FF 01 02 00 03 FE gives
        /// check 0&lt;&lt;7|3 = 3, and 3^1^2 = 0, so the result is true.
        /// </summary>
        private bool bcc_checksum(byte[] res)
        {
            byte resBcc = res[res.Length - 3];
            resBcc <<= 7;
            resBcc |= res[res.Length - 2];
            for (int i = 1; i < (res.Length - 3); i++)
            {
                resBcc ^= res[i];
            }

            if (0 != resBcc)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Handles one complete frame from 0xFF to 0xFE. Frames under six bytes (the smallest
        /// holding 0xFF, one byte, the type, two check bytes and 0xFE) are rejected before the
        /// checksum reads from the end. Returns false on a short frame, a bad checksum or a status
        /// word with DSM_FLG_WRG_CMD set. Unknown types change nothing and return true.
        /// responseProcess discards the return value.
        /// </summary>
        public bool parse(byte[] res)
        {
            bool retValue = true;

            if (res.Length < 6 || !bcc_checksum(res))
            {
                retValue = false;
                return retValue;
            }

            // res[2] selects the frame type; the payload runs from index 3 to Length-4, so its
            // length is Length-6.
            byte resFrameFlag = res[2];
            switch (resFrameFlag)
            {
                case 0x01:
                    // The payload is text, so a 10-byte frame yields a 4-character devInfo.
                    devInfo = Encoding.Default.GetString(res, 3, res.Length - 6);
                    break;

                case 0x02:
                    {
                        // Fixed layout of three five-byte fields: speed at 3, position at 8 and
                        // status at 13. The payload therefore ends at index 17 and such a frame is
                        // 21 bytes long. The same data array is reused for each copy.
                        byte[] data = new byte[5];
                        Buffer.BlockCopy(res, 3, data, 0, 5);
                        curSpd = convertFloat(data);
                        Buffer.BlockCopy(res, 8, data, 0, 5);
                        curPos = convertInt(data);
                        Buffer.BlockCopy(res, 13, data, 0, 5);
                        status = convertUint(data);

                        // Status is still stored when this flag is set; only the return value
                        // reports it.
                        if(0 != (status & DSM_FLG_WRG_CMD))
                        {
                            retValue = false;
                        }
                    }
                    break;

                case 0x03:
                    {                    
                        // A payload such as "bdr=9600 cid=1 spd=1.50" is split on single spaces,
                        // then each token on '='. Keys not listed below are ignored, and a later
                        // duplicate key overwrites an earlier one.
                        string cfgStrings = Encoding.Default.GetString(res, 3, res.Length - 6);
                        string[] strs = cfgStrings.Split(' ');
                        foreach (string cfgToken in strs)
                        {
                            string[] parms = cfgToken.Split('=');
                            if ("bdr".Equals(parms[0]))
                            {
                                try
                                {
                                    // A missing value, such as a token "bdr" with no '=', makes
                                    // parms[1] throw IndexOutOfRangeException, which lands in the
                                    // catch just as a parse error does. bdr falls back to 9600,
                                    // cid to 1 and every other key to 0.
                                    bdr = UInt32.Parse(parms[1]);
                                }
                                catch
                                {
                                    bdr = 9600;
                                }
                            }
                            else if ("cid".Equals(parms[0]))
                            {
                                try
                                {
                                    cid = UInt32.Parse(parms[1]);
                                }
                                catch
                                {
                                    cid = 1;
                                }
                            }
                            else if ("mcs".Equals(parms[0]))
                            {
                                try
                                {
                                    mcs = UInt32.Parse(parms[1]);
                                }
                                catch
                                {
                                    mcs = 0;
                                }
                            }
                            else if ("spd".Equals(parms[0]))
                            {
                                try
                                {
                                    // Floats are parsed with the invariant culture, so "1.50"
                                    // reads the same under every locale; the integer parses use
                                    // the current culture.
                                    spd = float.Parse(parms[1], CultureInfo.InvariantCulture);
                                }
                                catch
                                {
                                    spd = 0;
                                }
                            }
                            else if ("acc".Equals(parms[0]))
                            {
                                try
                                {
                                    acc = float.Parse(parms[1], CultureInfo.InvariantCulture);
                                }
                                catch
                                {
                                    acc = 0;
                                }
                            }
                            else if ("dec".Equals(parms[0]))
                            {
                                try
                                {
                                    dec = float.Parse(parms[1], CultureInfo.InvariantCulture);
                                }
                                catch
                                {
                                    dec = 0;
                                }
                            }
                            else if ("cra".Equals(parms[0]))
                            {
                                try
                                {
                                    cra = float.Parse(parms[1], CultureInfo.InvariantCulture);
                                }
                                catch
                                {
                                    cra = 0;
                                }
                            }
                            else if ("crn".Equals(parms[0]))
                            {
                                try
                                {
                                    crn = float.Parse(parms[1], CultureInfo.InvariantCulture);
                                }
                                catch
                                {
                                    crn = 0;
                                }
                            }
                            else if ("crh".Equals(parms[0]))
                            {
                                try
                                {
                                    crh = float.Parse(parms[1], CultureInfo.InvariantCulture);
                                }
                                catch
                                {
                                    crh = 0;
                                }
                            }
                            else if ("s1f".Equals(parms[0]))
                            {
                                try
                                {
                                    s1f = UInt32.Parse(parms[1]);
                                }
                                catch
                                {
                                    s1f = 0;
                                }
                            }
                            else if ("s1r".Equals(parms[0]))
                            {
                                try
                                {
                                    s1r = UInt32.Parse(parms[1]);
                                }
                                catch
                                {
                                    s1r = 0;
                                }
                            }
                            else if ("s2f".Equals(parms[0]))
                            {
                                try
                                {
                                    s2f = UInt32.Parse(parms[1]);
                                }
                                catch
                                {
                                    s2f = 0;
                                }
                            }
                            else if ("s2r".Equals(parms[0]))
                            {
                                try
                                {
                                    s2r = UInt32.Parse(parms[1]);
                                }
                                catch
                                {
                                    s2r = 0;
                                }
                            }
                            else if ("zmd".Equals(parms[0]))
                            {
                                try
                                {
                                    zmd = UInt32.Parse(parms[1]);
                                }
                                catch
                                {
                                    zmd = 0;
                                }
                            }
                            else if ("osv".Equals(parms[0]))
                            {
                                try
                                {
                                    osv = UInt32.Parse(parms[1]);
                                }
                                catch
                                {
                                    osv = 0;
                                }
                            }
                            else if ("snr".Equals(parms[0]))
                            {
                                try
                                {
                                    snr = UInt32.Parse(parms[1]);
                                }
                                catch
                                {
                                    snr = 0;
                                }
                            }
                            else if ("zsd".Equals(parms[0]))
                            {
                                try
                                {
                                    zsd = float.Parse(parms[1], CultureInfo.InvariantCulture);
                                }
                                catch
                                {
                                    zsd = 0;
                                }
                            }
                            else if ("zsp".Equals(parms[0]))
                            {
                                try
                                {
                                    // zsp is the only signed integer key, so "zsp=-100" parses
                                    // here, where an unsigned key would throw and fall back to 0.
                                    zsp = Int32.Parse(parms[1]);
                                }
                                catch
                                {
                                    zsp = 0;
                                }
                            }
                            else if ("dmd".Equals(parms[0]))
                            {
                                try
                                {
                                    dmd = UInt32.Parse(parms[1]);
                                }
                                catch
                                {
                                    dmd = 0;
                                }
                            }
                            else if ("dar".Equals(parms[0]))
                            {
                                try
                                {
                                    dar = UInt32.Parse(parms[1]);
                                }
                                catch
                                {
                                    dar = 0;
                                }
                            }

                        }
                    }
                    break;

                default:
                    break;
            }

            return retValue;
        }

        /// <summary>
        /// Writes the text plus a newline and returns true as soon as Write returns; it neither
        /// waits for nor checks any reply. Returns false without writing when the port is closed or
        /// cmd is null or empty. Replies, if any, arrive later through dataParse and update the
        /// shared properties on the worker thread.
        /// </summary>
        public bool sendCommand(string cmd)
        {
            bool ret = false;
            if(comPort.IsOpen && (cmd != null) && !"".Equals(cmd))
            {
                comPort.Write(cmd + "\n");
                ret = true;
            }

            return ret;
            
        }

        /// <summary>
        /// This and the command methods below are one-line wrappers that ignore sendCommand's
        /// result, so a call on a closed port sends nothing and reports nothing.
        /// </summary>
        public void handShake()
        {
            sendCommand("dev");
        }

        public void loadConfig()
        {
            sendCommand("cfg");
        }

        public void saveConfig()
        {
            sendCommand("sav");
        }

        public void enable()
        {
            sendCommand("ena");
        }

        public void disable()
        {
            sendCommand("off");
        }

        public void org()
        {
            sendCommand("org");
        }

        public void move()
        {
            sendCommand("mov");
        }

        /// <summary>
        /// Sends "pos " and the decimal value; for example, moveto(-200) sends "pos -200".
        /// </summary>
        public void moveto(int pos)
        {
            string moveToCommand = "pos ";

            moveToCommand += pos.ToString("d");

            sendCommand(moveToCommand);
        }

        /// <summary>
        /// Same pattern as moveto: stop(1) sends "stp 1".
        /// </summary>
        public void stop(int mode)
        {
            string cmdStop = "stp ";
            cmdStop += mode.ToString("d");

            sendCommand(cmdStop);

        }

        /// <summary>
        /// The space is part of the command, so the text written is "zero start".
        /// </summary>
        public void zeroStart()
        {
            sendCommand("zero start");
        }

        public void zeroStop()
        {
            sendCommand("zero stop");
        }

        /// <summary>
        /// Only requests status. curSpd, curPos and status change later, when a type 0x02 reply is
        /// parsed, so reading them right after this call gives the previous values.
        /// </summary>
        public void getStatus()
        {
            sendCommand("sts");
        }

        /// <summary>
        /// Returns 1 when any bit of flagMask is set in the last parsed status, otherwise 0. With
        /// status 0x0110, DSM_FLG_STP gives 1 and DSM_FLG_S1 gives 0; a mask with several bits
        /// gives 1 if even one of them is set.
        /// </summary>
        public byte getStatusFlag(uint flagMask)
        {
            byte flag = 1;
            if (0 == (status & flagMask))
            {
                flag = 0;
            }

            return flag;
        }

        /// <summary>
        /// Each setter stores the value locally first, then sends "cfg key=value". The local copy
        /// changes even if nothing is sent, and a later type 0x03 reply overwrites it. Integers use
        /// "d", so 9600 gives "cfg bdr=9600".
        /// </summary>
        public void setBaudrate(uint bdr)
        {
            this.bdr = bdr;
            sendCommand("cfg bdr=" + bdr.ToString("d"));
        }

        public void setCid(uint cid)
        {
            this.cid = cid;
            sendCommand("cfg cid=" + cid.ToString("d"));

        }

        public void setMcs(uint mcs)
        {
            this.mcs = mcs;
            sendCommand("cfg mcs=" + mcs.ToString("d"));

        }

        /// <summary>
        /// "f" with the invariant culture gives two decimals, so 1.5 becomes "cfg spd=1.50" and
        /// 0.1234 becomes "0.12".
        /// </summary>
        public void setSpeed(float speed)
        {
            this.spd = speed;
            sendCommand("cfg spd=" + speed.ToString("f", CultureInfo.InvariantCulture));

        }

        public void setAcceleration( float acc)
        {
            this.acc = acc;
            sendCommand("cfg acc=" + acc.ToString("f", CultureInfo.InvariantCulture));

        }

        public void setDeceleration( float dec)
        {
            this.dec = dec;
            sendCommand("cfg dec=" + dec.ToString("f", CultureInfo.InvariantCulture));

        }

        /// <summary>
        /// "f2" produces the same two-decimal text that "f" does in the other float setters under
        /// the invariant culture.
        /// </summary>
        public void setCra( float cra)
        {
            this.cra = cra;
            sendCommand("cfg cra=" + cra.ToString("f2", CultureInfo.InvariantCulture));
        }

        public void setCrn(float crn)
        {
            this.crn = crn;
            sendCommand("cfg crn=" + crn.ToString("f2", CultureInfo.InvariantCulture));

        }

        public void setCrh(float crh)
        {
            this.crh = crh;
            sendCommand("cfg crh=" + crh.ToString("f2", CultureInfo.InvariantCulture));

        }

        /// <summary>
        /// Updates all three values and sends them on one line, e.g. "cfg cra=0.50 crn=1.00
        /// crh=2.00".
        /// </summary>
        public void setCurrent( float cra,  float crn,  float crh)
        {
            this.cra = cra;
            this.crn = crn;
            this.crh = crh;
            sendCommand("cfg cra=" + cra.ToString("f", CultureInfo.InvariantCulture) + " crn=" + crn.ToString("f", CultureInfo.InvariantCulture) + " crh=" + crh.ToString("f", CultureInfo.InvariantCulture));
            
        }

        public void setS1f(uint s1f)
        {
            this.s1f = s1f;
            sendCommand("cfg s1f=" + s1f.ToString("d"));
        }

        public void setS1r(uint s1r)
        {
            this.s1r = s1r;
            sendCommand("cfg s1r=" + s1r.ToString("d"));
        }

        public void setS2f(uint s2f)
        {
            this.s2f = s2f;
            sendCommand("cfg s2f=" + s2f.ToString("d"));
        }

        public void setS2r(uint s2r)
        {
            this.s2r = s2r;
            sendCommand("cfg s2r=" + s2r.ToString("d"));
        }

        /// <summary>
        /// Stores mode in zmd and sends it under the key zmd.
        /// </summary>
        public void setZeroMode(uint mode)
        {
            this.zmd = mode;
            sendCommand("cfg zmd=" + mode.ToString("d"));
        }

        public void setOsv(uint osv)
        {
            this.osv = osv;
            sendCommand("cfg osv=" + osv.ToString("d"));
        }

        public void setSnr(uint snr)
        {
            this.snr = snr;
            sendCommand("cfg snr=" + snr.ToString("d"));
        }

        public void setZeroSpeed(float speed)
        {
            this.zsd = speed;
            sendCommand("cfg zsd=" + speed.ToString("f", CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Stores pos in zsp, which is signed, so a negative position is sent with a minus sign.
        /// </summary>
        public void setSafePosition(int pos)
        {
            this.zsp = pos;
            sendCommand("cfg zsp=" + pos.ToString("d"));
        }

        /// <summary>
        /// Sends four keys on one line, e.g. "cfg osv=1 snr=0 zsd=5.00 zsp=-100".
        /// </summary>
        public void setZeroParams( uint osv,  uint snr,  float zsd, int zsp)
        {
            this.osv = osv;
            this.snr = snr;
            this.zsd = zsd;
            this.zsp = zsp;

            sendCommand("cfg osv=" + osv.ToString("d") + " snr=" + snr.ToString("d") + " zsd=" + zsd.ToString("f", CultureInfo.InvariantCulture) + " zsp=" + zsp.ToString("d"));
        }
    }
}
