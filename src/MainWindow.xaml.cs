/*
 * Runs the configurator window, which opens a serial port or a TCP socket to a CAN link and finds
 * TCP devices by UDP broadcast. It then runs a step-by-step CAN initialisation and shows status
 * for 33 device slots. Three threads cooperate through the shared static garvetor_information. The
 * comm thread pumps its receive and send handlers while a link is open. The UDP thread collects
 * the addresses of devices that answer discovery. The 0.2 s dispatcher tick copies shared status
 * into the controls and advances the CAN state machine. Opening a link sets state_step to 0, and
 * closing it clears the device info and returns state_step to the idle value 1000.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Controls;
using System.Windows.Threading;
using System.IO.Ports;
using System.Threading;
using System.Net;
using System.Net.Sockets;

namespace GARVETOR
{
    /// <summary>
    /// MainWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MainWindow : Window, IMainWindow
    {
        /// <summary>
        /// One configurator per CAN id from 0 to 32. The same index is used for
        /// garvetor_information.get_info and for the CID.
        /// </summary>
        garvetor_configurator[] garvetor_configs = new garvetor_configurator[33];

        /// <summary>
        /// Current step of can_process. At 1000 no case matches, so the state machine stays idle
        /// until an open sets it to 0.
        /// </summary>
        int state_step = 1000;
        DispatcherTimer timer = new DispatcherTimer();
        /// <summary>
        /// Restarted each time new status text is shown. When it times out, timer_Tick blanks the
        /// status bar.
        /// </summary>
        GarvetorTimer statusBarTimer = new GarvetorTimer(5000000L);

        System.Windows.Media.SolidColorBrush sbar_color_normal = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FF000000"));
        System.Windows.Media.SolidColorBrush sbar_color_success = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FF007F00"));
        System.Windows.Media.SolidColorBrush sbar_color_fault = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FF7F0000"));
        /// <summary>
        /// Limits how long step 1 of can_process waits for isCanOpened before it reports failure.
        /// </summary>
        GarvetorTimer canOpenTimer = new GarvetorTimer(1000000L);

        /// <summary>
        /// This thread is static and is started once in Window_Loaded with this window as its
        /// argument.
        /// </summary>
        private static Thread comm_thread = new Thread(comm_thread_process);
        /// <summary>
        /// Loop condition for comm_thread_process. It is set just before the thread starts and
        /// cleared in Window_Closing.
        /// </summary>
        private static bool isCommThreadRunning { get; set; }

        /// <summary>
        /// Last communication mode applied to the layout. timer_Tick compares it with
        /// garvetor_information.commMode and switches the TCP and serial groups only when they
        /// differ.
        /// </summary>
        int commMode = -1;

        /// <summary>
        /// Discovery payload that udp_send_handshake sends as ASCII. Senders of replies are listed
        /// in lan_ip.
        /// </summary>
        String udp_bc_string = "{\"Agent\":0,\"Type\":\"EP_Tool\",\"PasswordEn\":0,\"ServPort\":48898,\"Version\":\"2.0.07e\",\"ConnectMode\":\"Forbidden\",\"Zone\":\"EPort\",\"ServEn\":1,\"ServAddr\":\"0.0.0.0\",\"ClientEn\":0}";
        byte[] udp_rx_buffer = new byte[2048];
        /// <summary>
        /// Bound to any local address with port 0, so the system picks the port. The same client
        /// sends the discovery broadcast and receives replies on the UDP thread.
        /// </summary>
        UdpClient udp_client = new UdpClient(new IPEndPoint(IPAddress.Any, 0));

        /// <summary>
        /// Polls about once a millisecond. The receive and send handlers run only while the
        /// window's isOpened flag is set, so they are skipped while no link is open.
        /// </summary>
        private static void comm_thread_process(Object obj)
        {
            MainWindow mw = (MainWindow)obj;

            while (isCommThreadRunning)
            {
                // isOpened is written on the UI thread in the open and close methods and read here
                // on the comm thread.
                if (mw.isOpened)
                {
                    /* receive handle */
                    garvetor_information.response_process();

                    /* send handle */
                    garvetor_information.send_commands_process();
                }

                Thread.Sleep(1);
            }
        }

        /// <summary>
        /// Runs on the UI thread every 0.2 s. The worker threads write only into
        /// garvetor_information, and this tick copies those values into the controls.
        /// </summary>
        private void timer_Tick(object sender, EventArgs e)
        {
            foreach (garvetor_configurator configurator in garvetor_configs)
            {
                configurator.update();
            }

            if (garvetor_information.commMode == garvetor_information.COMM_MODE_VTCP)
            {
                // After a socket disconnect is reported, the socket is closed and the flag is
                // cleared so this runs once. The discovery broadcast is then resent to rebuild the
                // address list.
                if (garvetor_information.flgSocketDisconnected)
                {
                    socketClose();
                    garvetor_information.flgSocketDisconnected = false;
                    udp_send_handshake();
                }
            }

            // Updates only when the text changes, so the clear timer restarts once per new
            // message. For example, "" is written at timeout; on the next tick "" equals the empty
            // bar, so the else branch runs again and nothing restarts.
            if ((garvetor_information.statusString != null) && (!garvetor_information.statusString.Equals(status_bar.Text)))
            {
                // statusMode 1 shows success colouring and 2 shows fault colouring. Any other
                // value uses the normal brush.
                switch (garvetor_information.statusMode)
                {
                    case 1: status_bar.Foreground = sbar_color_success; break;
                    case 2: status_bar.Foreground = sbar_color_fault; break;
                    default: status_bar.Foreground = sbar_color_normal; break;
                }

                status_bar.Text = garvetor_information.statusString;
                statusBarTimer.restart();
            }
            else if (statusBarTimer.isTimeout())
            {
                statusBarTimer.stop();
                status_bar.Text = "";
                // Clearing the shared string as well stops the same message from being shown again
                // on the next tick.
                garvetor_information.statusString = "";
            }

            if ((garvetor_information.cmdString != null) && (!cmd_cmd.Text.Equals(garvetor_information.cmdString)))
                cmd_cmd.Text = garvetor_information.cmdString;

            if (!cmd_res.Text.Equals(garvetor_information.resString))
                cmd_res.Text = garvetor_information.resString;

            // The label holds the decimal text that is written below, so parsing it back allows a
            // plain numeric comparison.
            if (int.Parse(no_res_cnt.Text) != garvetor_information.noResCnt)
                no_res_cnt.Text = garvetor_information.noResCnt.ToString("d");

            if (commMode != garvetor_information.commMode)
            {
                commMode = garvetor_information.commMode;
                // TCP mode shows the IP and port groups and starts a discovery round. Every other
                // mode shows the serial group instead.
                if (garvetor_information.commMode == garvetor_information.COMM_MODE_VTCP)
                {
                    group_vtcp_ip.Visibility = System.Windows.Visibility.Visible;
                    group_vtcp_port.Visibility = System.Windows.Visibility.Visible;
                    group_vu.Visibility = System.Windows.Visibility.Hidden;
                    udp_send_handshake();
                }
                else
                {
                    group_vtcp_ip.Visibility = System.Windows.Visibility.Hidden;
                    group_vtcp_port.Visibility = System.Windows.Visibility.Hidden;
                    group_vu.Visibility = System.Windows.Visibility.Visible;
                }
            }

            // Advances the CAN initialisation by at most one step per tick, so each transition
            // takes at least 0.2 s.
            can_process();
        }

        /// <summary>
        /// State machine started at 0 by socketOpen or serialPortOpen. Step 0 sends the baud-rate
        /// setup, and step 1 waits for a reply or a timeout. Step 100 enables the handshake button.
        /// Steps 200 and 201 report failure and close the link. Every path ends at 1000.
        /// </summary>
        private void can_process()
        {
            switch (state_step)
            {
                case 0:
                    {
                        // Cleared before the request is sent so that an earlier success is not
                        // mistaken for the reply to this one.
                        garvetor_information.isCanOpened = false;
                        can_cfg_bdr();

                        // Arms the reply timeout checked in step 1.
                        canOpenTimer.start(1000000L);

                        state_step++;
                        break;
                    }
                case 1:
                    {
                        if (garvetor_information.isCanOpened == true)
                        {
                            // isCanOpened is set outside this window, so success is only seen by
                            // polling it here.
                            state_step = 100;
                        }
                        else if (canOpenTimer.isTimeout())
                        {
                            state_step = 200;
                        }
                        break;
                    }
                case 100:
                    {
                        com_hs.IsEnabled = true;
                        state_step = 1000;
                        break;
                    }
                case 200:
                    {
                        // Step 200 is only a message. The link is closed on the next tick in step
                        // 201, so the message is posted first.
                        garvetor_information.statusString = "Failed to initialize can device .";
                        garvetor_information.statusMode = 2;
                        state_step++;
                        break;
                    }
                case 201:
                    {
                        // Closes whichever transport the current mode uses. Both close paths also
                        // hide the configurators and force the idle step.
                        if (garvetor_information.commMode == garvetor_information.COMM_MODE_VTCP) {
                            socketClose();
                        }
                        else
                        {
                            serialPortClose();
                        }
                        state_step = 1000;
                        break;
                    }
            }
        }

        public MainWindow()
        {
            InitializeComponent();
        }

        private void Window_Initialized(object sender, EventArgs e)
        {
            
        }

        /// <summary>
        /// Windows message sent on device changes. The two DBT values below are the wParam codes
        /// for arrival and completed removal.
        /// </summary>
        public const int WM_DEVICE_CHANGE = 0x219;

        public const int DBT_DEVICEARRIVAL = 0x8000;
        public const int DBT_DEVICE_REMOVE_COMPLETE = 0x8004;
        /// <summary>
        /// Hooked into the window in Window_Loaded. Arrival or removal of any device refreshes the
        /// COM list. The method returns zero and leaves handled unchanged, so WPF still processes
        /// the message.
        /// </summary>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam,
          IntPtr lParam, ref bool handled)
        {
            if (msg == WM_DEVICE_CHANGE)
            {
                switch (wParam.ToInt32())
                {
                    case DBT_DEVICEARRIVAL:
                        com_update();
                        break;
                    case DBT_DEVICE_REMOVE_COMPLETE:
                        com_update();
                        break;
                    default:
                        break;
                }
            }
            return IntPtr.Zero;
        }

        /// <summary>
        /// Writes directly to the bar. timer_Tick later replaces this text whenever
        /// garvetor_information.statusString is non-null and different.
        /// </summary>
        private void showStatusBarText(String status,bool isOk)
        {
            if(isOk)
            {
                status_bar.Foreground = sbar_color_success;
            }
            else
            {
                status_bar.Foreground = sbar_color_fault;
            }
            status_bar.Text = status;
            statusBarTimer.restart();
        }

        /* Serial Port Process */
        bool isOpened = false;
        /// <summary>
        /// One button toggles between opening and closing, depending on isOpened and the chosen
        /// transport. In TCP mode with no discovered address selected, clicking does nothing.
        /// </summary>
        private void com_open_Click(object sender, RoutedEventArgs e)
        {
            if (garvetor_information.commMode == garvetor_information.COMM_MODE_VTCP)
            {
                if (isOpened == false)
                {
                    if (lan_ip.SelectedIndex >= 0)
                    {
                        string address = lan_ip.Items[lan_ip.SelectedIndex].ToString();
                        int port;

                        // Accepts only whole numbers within IPEndPoint's port range of 0 to 65535.
                        // Any other text is reported as a wrong port.
                        if (int.TryParse(lan_port.Text, out port) && (port >= IPEndPoint.MinPort) && (port <= IPEndPoint.MaxPort))
                        {
                            socketOpen(address, port);
                        }
                        else
                        {
                            garvetor_information.statusString = "wrong port : " + lan_port.Text;
                            garvetor_information.statusMode = 2;
                        }
                    }
                }
                else
                {
                    socketClose();
                }
            }
            else
            {
                if (isOpened == false)
                {
                    serialPortOpen();
                }
                else
                {
                    serialPortClose();
                }
            }
        }

        /// <summary>
        /// Static adapter passed to garvetor_information.setCallback. It routes socket events back
        /// to the window instance given as obj.
        /// </summary>
        private static void socket_callback(Object obj, int code)
        {
            MainWindow mw = (MainWindow)obj;
            mw.on_socket_process(code);
        }

        private void on_socket_process(int code)
        {
            // Only the disconnect code is acted on, and all other codes are ignored.
            if (code == garvetor_information.S_ERRCODE_DISCONNECTED)
            {
                socketClose();
            }
        }

        // Open TCP Socket
        private void socketOpen(String ip, int port)
        {
            garvetor_information.point = new IPEndPoint(IPAddress.Parse(ip), port);
            try
            {
                garvetor_information.client = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                // Signalled by SocketConnectCallback, which lets this method wait for the
                // asynchronous connect.
                garvetor_information.timeoutObject = new System.Threading.ManualResetEvent(false);

                garvetor_information.client.BeginConnect(garvetor_information.point, SocketConnectCallback, this);

                // Waits at most 1000 ms. Failure is either no signal in time or a callback that
                // finished without a connection, for example when EndConnect threw.
                if(!garvetor_information.timeoutObject.WaitOne(1000, false) || !garvetor_information.client.Connected)
                {
                    garvetor_information.statusString = "Failed to connect : " + garvetor_information.point.ToString();
                    garvetor_information.statusMode = 2;
                    garvetor_information.client.Close();
                    garvetor_information.client = null;
                }
                else
                {
                    com_open.Content = "Close";
                    isOpened = true;
                    com_ports.IsEnabled = false;
                    com_baudrate.IsEnabled = false;
                    com_mode.IsEnabled = false;
                    can_open.IsEnabled = false;
                    lan_ip.IsEnabled = false;
                    lan_port.IsEnabled = false;

                    // Registered only after a successful connect, so disconnect events arrive only
                    // for a live socket.
                    garvetor_information.setCallback(socket_callback, this);

                    // Starts the CAN initialisation in can_process on the next tick.
                    state_step = 0;
                }
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.Message);
                garvetor_information.statusString = "Failed to connect : " + garvetor_information.point.ToString();
                garvetor_information.statusMode = 2;
            }
        }

        // Close TCP Socket
        private void socketClose()
        {
            try
            {
                if (garvetor_information.client != null)
                {
                    garvetor_information.client.Close();
                    garvetor_information.client = null;
                }
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.Message);
            }

            com_open.Content = "Open";
            isOpened = false;
            com_ports.IsEnabled = true;
            com_baudrate.IsEnabled = true;
            com_mode.IsEnabled = true;
            can_open.IsEnabled = true;
            lan_ip.IsEnabled = true;
            lan_port.IsEnabled = true;

            com_hs.IsEnabled = false;

            // Clears device info in all 33 slots and hides every configurator, so no panel for a
            // vanished device stays on screen.
            for (int i = 0; i < 33; i++)
                garvetor_information.get_info(i).devInfo = null;

            foreach (garvetor_configurator configurator in garvetor_configs)
            {
                configurator.Visibility = Visibility.Hidden;
            }
            // Also cancels any CAN initialisation that is still waiting in step 1.
            state_step = 1000;
        }

        // Socket Connection Callback
        internal static void SocketConnectCallback(IAsyncResult ar)
        {
            try
            {
                if (garvetor_information.client != null)
                {
                    garvetor_information.client.EndConnect(ar);
                }
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.Message);
            }
            finally
            {
                // Set in finally so that socketOpen stops waiting even when EndConnect throws.
                // socketOpen then sees Connected as false and reports failure.
                garvetor_information.timeoutObject.Set();
            }
        }

        /* Communication Process */

        private Thread udp_thread;
        /// <summary>
        /// Cleared in Window_Closing. Closing udp_client then makes the blocked Receive throw, and
        /// the swallowed exception lets the loop see the flag and exit.
        /// </summary>
        private bool flg_udp_thread_running = false;

        private static void _udp_thread_process(Object obj)
        {
            MainWindow mw = (MainWindow)obj;
            mw.flg_udp_thread_running = true;

            while (mw.flg_udp_thread_running)
            {
                mw.udp_thread_process();

                Thread.Sleep(1);
            }
        }

        /// <summary>
        /// Blocks until a datagram arrives. The payload is discarded and only the sender's address
        /// is used. The IPv4 endpoint text "a.b.c.d:port" is split at the colon, and the part
        /// before it is posted to the UI thread, because lan_ip may only be changed there.
        /// </summary>
        public void udp_thread_process()
        {
            IPEndPoint remoteEP = new IPEndPoint(IPAddress.Any, 0);
            try
            {
                udp_client.Receive(ref remoteEP);
                System.Console.WriteLine(remoteEP.ToString());
                String[] buffer = remoteEP.ToString().Split(':');

                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                    new udp_delegate(udp_list_update),
                    buffer[0]);
            }
            catch { }
        }

        public delegate void udp_delegate(String ip);
        /// <summary>
        /// Adds the address without checking for duplicates and selects the first entry. The list
        /// is emptied only before each new broadcast.
        /// </summary>
        private void udp_list_update(String ip)
        {
            lan_ip.Items.Add(ip);
            lan_ip.SelectedIndex = 0;
        }

        public void udp_open(String localIp, int localPort)
        {
            // Starts the discovery receive loop on the already bound udp_client.
            udp_thread = new Thread(_udp_thread_process);
            udp_thread.Priority = ThreadPriority.Highest;
            udp_thread.Start(this);
        }

        private void udp_send_handshake()
        {
            if (udp_client != null)
            {
                // Broadcast target comes from the DiscoveryAddress setting, with the destination
                // fixed at UDP port 48899.
                IPEndPoint ep = new IPEndPoint(IPAddress.Parse(Properties.Settings.Default.DiscoveryAddress), 48899);
                byte[] buffer = System.Text.Encoding.ASCII.GetBytes(udp_bc_string);
                //Clear list.
                lan_ip.Items.Clear();

                udp_client.Send(buffer, buffer.Length, ep);
            }
        }

        // Open Serial Port
        private void serialPortOpen()
        {
            //VBYTEの設定
            garvetor_information.comPort.PortName = "" + com_ports.SelectedValue;
            // VU1 uses 115200 baud with _VBYTE 128. Other serial modes use 460800 baud with 240,
            // overriding the 128 that com_mode_SelectionChanged set for them.
            if (garvetor_information.commMode == garvetor_information.COMM_MODE_VU1)
            {
                garvetor_information.comPort.BaudRate = 115200;
                CanData._VBYTE = 128;
            }
            else
            {
                garvetor_information.comPort.BaudRate = 460800;
                CanData._VBYTE = 240;
            }
            // Eight data bits, no parity and one stop bit.
            garvetor_information.comPort.Parity = Parity.None;
            garvetor_information.comPort.DataBits = 8;
            garvetor_information.comPort.StopBits = StopBits.One;

            try
            {
                garvetor_information.comPort.Open();
            }
            catch
            {
                // On failure the method returns before any control is changed and state_step is
                // not touched, so the window stays in the closed state.
                garvetor_information.statusString = "Failed to open serial port : " + com_ports.SelectedValue + ".";
                garvetor_information.statusMode = 2;
                return;
            }

            com_open.Content = "Close";
            isOpened = true;
            com_ports.IsEnabled = false;
            com_baudrate.IsEnabled = false;
            com_mode.IsEnabled = false;
            can_open.IsEnabled = false;

            state_step = 0;
        }

        // Close Serial Port
        private void serialPortClose()
        {
            // Both buffers are discarded before the port closes, so queued bytes are dropped
            // rather than sent.
            try
            {
                garvetor_information.comPort.DiscardInBuffer();
                garvetor_information.comPort.DiscardOutBuffer();
                garvetor_information.comPort.Close();
            }
            catch
            {
                // The catch branch checks whether the port ended up closed and reports that.
                if(!garvetor_information.comPort.IsOpen)
                {
                    garvetor_information.statusString = "Success to close serial port : " + com_ports.SelectedIndex + ".";
                    garvetor_information.statusMode = 1;
                }
                else
                {
                    garvetor_information.statusString = "Failed to close serial port : " + com_ports.SelectedValue + ".";
                }
            }

            // The controls are reset whatever the outcome of the close.
            com_open.Content = "Open";
            isOpened = false;
            com_ports.IsEnabled = true;
            com_baudrate.IsEnabled = true;
            com_mode.IsEnabled = true;
            can_open.IsEnabled = true;

            com_hs.IsEnabled = false;

            // The same reset as in socketClose: device info is cleared, configurators are hidden
            // and the CAN state machine goes idle.
            for (int i = 0; i < 33; i++)
                garvetor_information.get_info(i).devInfo = null;

            foreach (garvetor_configurator configurator in garvetor_configs)
            {
                configurator.Visibility = Visibility.Hidden;
            }
            state_step = 1000;
        }

        private void cmd_mode_Checked(object sender, RoutedEventArgs e)
        {
            cmd_box.Visibility = System.Windows.Visibility.Visible;
            // Switches the shared command mode and shows the command box. The response box is kept
            // up to date by timer_Tick.
            garvetor_information.cmdMode = garvetor_information.CMD_MODE_CMDLINE;
        }

        private void cmd_mode_Unchecked(object sender, RoutedEventArgs e)
        {
            cmd_box.Visibility = System.Windows.Visibility.Hidden;
            garvetor_information.cmdMode = garvetor_information.CMD_MODE_NORMAL;
        }

        /// <summary>
        /// Input is a hex command of up to 32 bits followed by hex bytes, separated by single
        /// spaces. The frame is 0x02, the command in big-endian order, a data count, the data and a
        /// checksum. For example, "1A2B 01 02" becomes 02 00 00 1A 2B 02 01 02 plus a checksum,
        /// with data_cnt ending at 9.
        /// </summary>
        private void TextBox_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if ((e.Key == System.Windows.Input.Key.Return) && (!cmd_line.Text.Equals("")))
            {
                bool flg_error = false;
                // Fifteen bytes hold the 6-byte header, up to 8 data bytes and the checksum. A
                // ninth data byte overruns the array, and the catch reports it as a wrong command.
                byte[] data = new byte[15];
                int data_cnt = 0;

                String[] arg = cmd_line.Text.Split(' ');
                if (arg != null)
                {
                    try
                    {
                        // A doubled space yields an empty token that fails parsing, as does a
                        // command wider than 32 bits. Both are reported as wrong commands.
                        UInt32 cmd = UInt32.Parse(arg[0], System.Globalization.NumberStyles.HexNumber);

                        data[0] = 0x02;
                        data[1] = (byte)((cmd >> 24) & 0xFF);
                        data[2] = (byte)((cmd >> 16) & 0xFF);
                        data[3] = (byte)((cmd >> 8) & 0xFF);
                        data[4] = (byte)(cmd & 0xFF);
                        data_cnt = 6;
                        for (int i = 1; i < arg.Length; i++)
                        {
                            byte buf = byte.Parse(arg[i], System.Globalization.NumberStyles.HexNumber);
                            data[data_cnt++] = buf;
                        }
                        // The data count is known only after the loop, so it is filled in
                        // afterwards.
                        data[5] = (byte)(data_cnt - 6);

                        // The checksum covers every byte before it and is appended after the last
                        // data byte.
                        data[data_cnt] = CanData.bcc_checksum(data, 0, data_cnt, 0);
                        data_cnt++;

                        garvetor_information.sendBroadcast(CanData.toSendData(data, data_cnt));
                    }
                    catch
                    {
                        flg_error = true;
                    }

                    if (flg_error)
                    {
                        garvetor_information.statusString = "wrong command : " + cmd_line.Text;
                        garvetor_information.statusMode = 2;
                    }
                }
                // The line is cleared after both success and error.
                cmd_line.Text = "";
            }
        }

        /// <summary>
        /// Port numbers in the order shown in com_ports. It is used to find the previously selected
        /// port again after a refresh.
        /// </summary>
        private int[] com_port_list;

        /// <summary>
        /// Rebuilds the COM list in numeric order and keeps the previous selection when that port
        /// still exists. If an open serial port has vanished, it closes it.
        /// </summary>
        private void com_update()
        {
            int tmpIndex;
            string[] portNames = SerialPort.GetPortNames();
            if (portNames.Length > 0)
            {
                int[] ports = new int[portNames.Length];

                for (int i = 0; i < portNames.Length; i++)
                {
                    // Takes the digits after the first three characters, so that the sort is
                    // numeric and COM10 comes after COM9 rather than after COM1.
                    ports[i] = int.Parse(portNames[i].Substring(3));
                }

                Array.Sort(ports);

                tmpIndex = com_ports.SelectedIndex;
                com_ports.Items.Clear();
                foreach (int tmp in ports)
                {
                    com_ports.Items.Add("COM" + tmp);
                }

                if (com_port_list != null)
                {
                    if (tmpIndex == -1)
                    {
                        tmpIndex = 0;
                    }
                    else
                    {
                        // Maps the old index back to a port number. For example, old list [1,3,5]
                        // with index 1 gives COM3. In the new list [1,2,3,5] it is found at index
                        // 2. If COM3 is gone, the selection falls back to 0.
                        int nm = com_port_list[tmpIndex];

                        tmpIndex = 0;
                        for (int i = 0; i < ports.Length; i++)
                        {
                            if (ports[i] == nm)
                            {
                                tmpIndex = i;
                            }
                        }
                    }
                }
                else
                {
                    tmpIndex = 0;
                }
                com_port_list = ports;

                com_ports.SelectedIndex = tmpIndex;

                // Catches a device unplugged while the serial link was open.
                if ((garvetor_information.commMode != garvetor_information.COMM_MODE_VTCP) && isOpened && !garvetor_information.comPort.IsOpen)
                {
                    serialPortClose();
                }
            }
            else
            {
                // With no ports, the list is emptied and the remembered numbers are dropped.
                com_ports.Items.Clear();
                com_port_list = null;
            }
        }

        /// <summary>
        /// Runs on the UI thread, so the timer started here cannot tick until this method returns.
        /// By then all 33 configurators exist for timer_Tick to update.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            /* Load version */
            try
            {
                // CurrentDeployment throws when the application was not deployed with ClickOnce.
                // The exception is only logged, so the title set in XAML stays.
                this.Title = "Configurator for GARVETOR1X6 series V" + System.Deployment.Application.ApplicationDeployment.CurrentDeployment.CurrentVersion;
            }
            catch(Exception ex)
            {
                System.Console.WriteLine(ex.ToString());
            }
            
            timer.Tick += new EventHandler(timer_Tick);
            timer.Interval = TimeSpan.FromSeconds(0.2);
            timer.Start();

            try
            {
                ((System.Windows.Interop.HwndSource)System.Windows.PresentationSource.FromVisual(this)).AddHook(WndProc);
            }
            catch { }

            com_update();

            // Must run before get_info is called in the loop below.
            garvetor_information.create_infos();

            IAddChild motorListAdder = motorList;

            // Builds one configurator per CAN id, links it to the shared info for that id and adds
            // it to motorList.
            for (int cnt = 0; cnt < 33; cnt++)
            {
                garvetor_configs[cnt] = new garvetor_configurator();
                garvetor_configs[cnt].info = garvetor_information.get_info(cnt);
                garvetor_configs[cnt].CID = cnt;
                garvetor_configs[cnt].info.Cid = (UInt16)cnt;

                motorListAdder.AddChild(garvetor_configs[cnt]);
            }

            // The flag is set before Start, so the thread's loop does not exit at once.
            isCommThreadRunning = true;
            comm_thread.Priority = ThreadPriority.AboveNormal;
            comm_thread.Start(this);

            udp_open("0.0.0.0", 18899);
        }

        /// <summary>
        /// Closes the active link, then stops the UDP loop and the comm loop. Closing udp_client is
        /// what unblocks the pending Receive.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (garvetor_information.commMode == garvetor_information.COMM_MODE_VTCP)
            {
                socketClose();
            }
            else
            {
                serialPortClose();
            }

            flg_udp_thread_running = false;
            udp_client.Close();
            isCommThreadRunning = false;
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            timer.Stop();
        }

        private void com_hs_Click(object sender, RoutedEventArgs e)
        {
            hand_shake();
        }

        private void hand_shake()
        {
            // Sends the same fixed request to each id from 1 to 32 through that id's info, from
            // source id 0. Slot 0 is not addressed.
            for (int cnt = 1; cnt < 33; cnt++)
            {
                CanData cd = new CanData();
                cd.target_id = (UInt16)cnt;
                cd.source_id = 0;
                cd.cw = 3;
                cd.addr_cmd = 30;
                
                cd.data = new byte[2];
                cd.data[0] = 10;
                cd.data[1] = 7;

                garvetor_information.get_info(cnt).sendCommand(cd);
            }
        }

        private void com_mode_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The combo index is used directly as the mode, so the item order in com_mode must
            // match the COMM_MODE constants.
            garvetor_information.commMode = com_mode.SelectedIndex;

            if (garvetor_information.commMode == garvetor_information.COMM_MODE_VTCP)
            {
                CanData._VBYTE = 240;
            }
            else
            {
                CanData._VBYTE = 128;
            }
        }

        /// <summary>
        /// Sends a broadcast frame that holds 0x10, then the chosen table entry in big-endian
        /// order, then a checksum. Called in step 0 of can_process and by the can_open button.
        /// </summary>
        private void can_cfg_bdr()
        {
            UInt32[] can_bdr_reg_list = new UInt32[21]
            {
                0x1C2132,
                0x168132,
                0x12C132,
                0x0E1132,
                0x0B4132,
                0x05A163,
                0x078132,
                0x04B153,
                0x04B143,
                0x05A132,
                0x048132,
                0x03C132,
                0x02D132,
                0x024132,
                0x01E132,
                0x00F153,
                0x012132,
                0x009163,
                0x008153,
                0x006163,
                0x009132
            };
            // The table has 21 entries, one for each baud-rate choice. com_baudrate must have an
            // item selected, because an index of -1 or above 20 throws.
            int select = com_baudrate.SelectedIndex;
            byte[] data = new byte[6];
            data[0] = 0x10;
            data[1] = (byte)((can_bdr_reg_list[select] >> 24) & 0xFF);
            data[2] = (byte)((can_bdr_reg_list[select] >> 16) & 0xFF);
            data[3] = (byte)((can_bdr_reg_list[select] >> 8) & 0xFF);
            data[4] = (byte)((can_bdr_reg_list[select]) & 0xFF);

            // The checksum is taken while data[5] is still zero, and the result is stored in that
            // byte.
            data[5] = CanData.bcc_checksum(data, 0, 6, 0);

            garvetor_information.sendBroadcast(CanData.toSendData(data, 6));
        }

        private void can_open_Click(object sender, RoutedEventArgs e)
        {
            can_cfg_bdr();
        }
    }
}
