// STAND-IN: the Ethernet/serial CAN gateway of the GARVETOR configurator and the controllers behind it.
// It is not the real gateway or controller firmware. It speaks the framing of CanData.toSendData and
// garvetor_information.com_data_parse (0xFF ... 0xFE, escaping at _VBYTE, BCC) and simulates two
// controllers, CAN ids 1 and 2, each keeping its own registers, so that the program can be run and
// every command it sends can be seen arriving.
//
//   dotnet run --project stubs/GarvetorDevice                              TCP 127.0.0.1:8899 (VTCP) and
//                                                                          discovery answers on UDP 127.0.0.1:48899
//   dotnet run --project stubs/GarvetorDevice -- --serial PORT [VU1|VU2]   a serial port instead
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

static class Program
{
    static readonly Dictionary<int, Controller> controllers = new Dictionary<int, Controller>
    {
        { 1, new Controller(1, "GARV-3D-045-V1.1.015") },
        { 2, new Controller(2, "VCTRL-2DN-025-V1.1.015") },
    };

    static void Main(string[] args)
    {
        if (args.Length >= 2 && args[0] == "--serial")
        {
            bool vu2 = args.Length > 2 && args[2] == "VU2";
            SerialPort port = new SerialPort(args[1], vu2 ? 460800 : 115200, Parity.None, 8, StopBits.One);
            port.Open();
            Console.WriteLine("serial " + args[1] + (vu2 ? " VU2" : " VU1"));
            Serve((byte)(vu2 ? 240 : 128), b => port.Write(b, 0, b.Length), buf => port.Read(buf, 0, buf.Length));
            return;
        }

        new Thread(Discovery) { IsBackground = true }.Start();
        TcpListener listener = new TcpListener(IPAddress.Loopback, 8899);
        listener.Start();
        Console.WriteLine("tcp 127.0.0.1:8899, discovery udp 127.0.0.1:48899");
        while (true)
        {
            Socket s = listener.AcceptSocket();
            Console.WriteLine("connected " + s.RemoteEndPoint);
            new Thread(() =>
            {
                try { Serve(240, b => s.Send(b), buf => s.Receive(buf)); }
                catch (Exception e) { Console.WriteLine(e.Message); }
                Console.WriteLine("closed");
                s.Close();
            }) { IsBackground = true }.Start();
        }
    }

    // Any datagram on 48899 is answered, so the program lists this machine's address.
    static void Discovery()
    {
        UdpClient udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 48899));
        while (true)
        {
            IPEndPoint remote = new IPEndPoint(IPAddress.Any, 0);
            udp.Receive(ref remote);
            Console.WriteLine("discovery from " + remote);
            byte[] reply = Encoding.ASCII.GetBytes("GarvetorDevice");
            udp.Send(reply, reply.Length, remote);
        }
    }

    // Reads bytes until the link closes, decoding frames as com_data_parse does.
    static void Serve(byte vbyte, Action<byte[]> send, Func<byte[], int> read)
    {
        List<byte> frame = new List<byte>();
        bool inFrame = false, escaped = false;
        byte[] buf = new byte[1024];
        int n;
        while ((n = read(buf)) > 0)
        {
            for (int i = 0; i < n; i++)
            {
                byte b = buf[i];
                if (b == 0xfe)
                {
                    if (inFrame)
                        OnFrame(frame.ToArray(), vbyte, send);
                    inFrame = escaped = false;
                }
                else if (b == 0xff)
                {
                    frame.Clear();
                    inFrame = true;
                    escaped = false;
                }
                else if (b >= vbyte)
                {
                    escaped = true;
                }
                else if (inFrame)
                {
                    frame.Add(escaped ? (byte)(vbyte + b) : b);
                    escaped = false;
                }
            }
        }
    }

    static void OnFrame(byte[] f, byte vbyte, Action<byte[]> send)
    {
        byte bcc = 0;
        foreach (byte b in f)
            bcc ^= b;
        if (f.Length < 2 || bcc != 0)
            return;     // wrong BCC

        if (f[0] == 0x10)
        {
            Console.WriteLine("gateway bit rate " + Hex(f, 1, f.Length - 2));
            send(Encode(new byte[] { 0x10, 0x01 }, vbyte));
        }
        else if (f[0] == 0x02 && f.Length >= 7 && f.Length >= 7 + f[5])
        {
            uint id = (uint)(f[1] << 24 | f[2] << 16 | f[3] << 8 | f[4]);
            int cmd = (int)(id & 0x7f);
            int cw = (int)((id >> 7) & 0x03);
            int target = (int)((id >> 19) & 0x1ff);
            byte[] data = new byte[f[5]];
            Array.Copy(f, 6, data, 0, data.Length);
            Console.WriteLine("target " + target + " cw " + cw + " cmd " + cmd + " data " + Hex(data, 0, data.Length));

            Controller c;
            if (controllers.TryGetValue(target, out c))
            {
                lock (c)
                {
                    foreach (byte[] answer in c.Handle(cw, cmd, data))
                        send(Encode(answer, vbyte));
                }
            }
        }
        // anything else, such as the heartbeat 0x7e 0x7e, is dropped
    }

    // Appends the BCC and escapes bytes at or above vbyte, as CanData.getCmd and toSendData do.
    static byte[] Encode(byte[] raw, byte vbyte)
    {
        List<byte> o = new List<byte> { 0xff };
        byte bcc = 0;
        List<byte> body = new List<byte>(raw);
        foreach (byte b in raw)
            bcc ^= b;
        body.Add(bcc);
        foreach (byte b in body)
        {
            if (b >= vbyte)
            {
                o.Add(vbyte);
                o.Add((byte)(b - vbyte));
            }
            else
            {
                o.Add(b);
            }
        }
        o.Add(0xfe);
        return o.ToArray();
    }

    static string Hex(byte[] b, int start, int count)
    {
        return BitConverter.ToString(b, start, count).Replace('-', ' ');
    }
}

class Controller
{
    const int SPD = 3;
    const uint ORG = 0x00000080;

    readonly int id;
    readonly byte[] devInfo = new byte[28];
    float speed;
    int position;
    uint status;
    readonly Dictionary<int, uint> config = new Dictionary<int, uint>();

    public Controller(int id, string info)
    {
        this.id = id;
        Encoding.ASCII.GetBytes(info).CopyTo(devInfo, 0);
        config[0] = (uint)id;            // CID
        config[1] = 295218;              // bit rate, index 10 of the list
        config[2] = 5;                   // MCS
        config[SPD] = Bits(3000f);
        config[4] = Bits(12000f);        // ACC
        config[5] = Bits(12000f);        // DEC
        config[6] = Bits(1.0f);          // CRA
        config[7] = Bits(2.0f);          // CRN
        config[8] = Bits(0.5f);          // CRH
        config[33] = 1000;               // ELNS
        config[34] = 200;                // ESTP
        config[37] = 4;                  // EZ
        config[39] = Bits(1.0f);         // ERATIO
    }

    public List<byte[]> Handle(int cw, int cmd, byte[] data)
    {
        List<byte[]> answers = new List<byte[]>();
        if (cw == 2 && data.Length == 4)
        {
            config[cmd] = Value(data);
        }
        else if (cw == 3 && (cmd == 30 || cmd == 31) && data.Length == 2)
        {
            int answerCw = cmd == 30 ? 0 : 1;
            int end = data[0] + data[1];
            for (int reg = data[0]; reg < end; reg += 2)
            {
                List<uint> values = new List<uint> { Register(answerCw, reg) };
                if (reg + 1 < end)
                    values.Add(Register(answerCw, reg + 1));
                answers.Add(Answer(answerCw, reg, values));
            }
        }
        else if (cw == 3)
        {
            switch (cmd)
            {
                case 3: position = 0; status |= ORG; break;                     // org
                case 4: speed = 0; break;                                       // stp
                case 5: speed = Float(config[SPD]); break;                      // mov
                case 6: if (data.Length == 4) position = (int)Value(data); break;     // pos
                case 11: if (data.Length == 4) position += (int)Value(data); break;   // rmv
            }
        }
        return answers;
    }

    uint Register(int cw, int reg)
    {
        if (cw == 1)
        {
            uint v;
            return config.TryGetValue(reg, out v) ? v : 0;
        }
        if (reg == 0) return Bits(speed);
        if (reg == 1) return (uint)position;
        if (reg == 2) return status;
        if (reg >= 0x0a && reg <= 0x10) return Value(devInfo, (reg - 0x0a) * 4);
        return 0;
    }

    byte[] Answer(int cw, int reg, List<uint> values)
    {
        uint canId = (((uint)id << 2) + (uint)cw) << 7 | (uint)reg;     // target 0 (the program), source id
        byte[] raw = new byte[6 + values.Count * 4];
        raw[0] = 0x02;
        Put(raw, 1, canId);
        raw[5] = (byte)(values.Count * 4);
        for (int i = 0; i < values.Count; i++)
            Put(raw, 6 + i * 4, values[i]);
        return raw;
    }

    static void Put(byte[] b, int at, uint v)
    {
        b[at] = (byte)(v >> 24);
        b[at + 1] = (byte)(v >> 16);
        b[at + 2] = (byte)(v >> 8);
        b[at + 3] = (byte)v;
    }

    static uint Value(byte[] b, int at = 0)
    {
        return (uint)(b[at] << 24 | b[at + 1] << 16 | b[at + 2] << 8 | b[at + 3]);
    }

    static uint Bits(float f) { return BitConverter.SingleToUInt32Bits(f); }
    static float Float(uint u) { return BitConverter.UInt32BitsToSingle(u); }
}
