/*
 * Connects a chat client to a server over TCP and exchanges newline-terminated text commands with
 * it. Connect starts a background thread that retries every half second until a socket opens. It
 * then creates the shared reader, starts a keep-alive thread, and on the login window's dispatcher
 * shows the login button and applies the reply of RequestConfig. Before Start, Register, Login and
 * ResetPassword each write one command and read their reply synchronously. After Start, Listen
 * reads every line on the chat thread and hands it to the Chat window, chosen by the marker the
 * line contains.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Resources;
using System.IO;
using JalriRel;

namespace Client
{
    public class CL
    {
        /// <summary>
        /// Sent as the sender in every Msg command and appended to the window title when a
        /// RefreshConfig line arrives.
        /// </summary>
        public string Username;
        public string DisplayName;
        /// <summary>
        /// Runs Listen once Start is called; Disconnect aborts it.
        /// </summary>
        public Thread chatThread;
        /// <summary>
        /// Runs ConnectThread; a new thread is created on every Connect call.
        /// </summary>
        public Thread CheckThread;
        /// <summary>
        /// Runs KeepAlive for the current connection and is aborted by Disconnect.
        /// </summary>
        public Thread KeepAliveThread;

        /// <summary>
        /// Must be assigned before Start: Listen, the failure notices of the send methods and the
        /// lost-connection path all use it.
        /// </summary>
        public Chat chat;
        /// <summary>
        /// Must be assigned before Connect, because ConnectThread and the failure paths of Login
        /// and ResetPassword update this window.
        /// </summary>
        public Login Loginfrm;
        /// <summary>
        /// Replaced by a new client on every connection attempt.
        /// </summary>
        public TcpClient TC;
        // The one reader of the connection, shared by the replies before login and Listen, since
        // a reader keeps what it has read ahead of the line it returns.
        private StreamReader sr;

        /// <summary>
        /// Length in characters above which SendMsg and SendCmd split their output into several
        /// lines.
        /// </summary>
        private int msgsize = 1000;
        public string IPAddress = "127.0.0.1"; //localhost
        
        public string ServerName;
        public int Port = 1986;
        /// <summary>
        /// Set once a socket is open. ConnectThread loops while it is false, SendCmd writes only
        /// while it is true, and the failure paths clear it before calling Connect again.
        /// </summary>
        public bool isavailable = false;
        /// <summary>
        /// When true, Connect starts nothing and a running ConnectThread loop stops before its next
        /// attempt.
        /// </summary>
        public bool blacklisted = false;

        /// <summary>
        /// Keep-alive interval in milliseconds. KeepAlive raises anything below 5000 to 5000, so
        /// the default of 1000 gives a five-second interval.
        /// </summary>
        public int TTL = 1000;

        public static readonly string VERSION = "1.4";

        public bool LoggedIn = false;

        public enum UserStatus
        {
            Available = 0,
            BRB = 1,
            Away = 2,
            Busy = 3,
        }

        public CL()
        {


        }
        /// <summary>
        /// Writes an alive line after each interval. The interval is TTL, but never less than five
        /// seconds: TTL 1000 sleeps 5000, TTL 8000 sleeps 8000. The first failed write ends the
        /// loop, so the thread exits once the connection is unusable.
        /// </summary>
        private void KeepAlive()
        {
            while (true)
            {
                if (TTL < 5000)
                {
                    Thread.Sleep(5000);
                }
                else
                {
                    Thread.Sleep(TTL);
                }
                try
                {
                    // A fresh writer over the shared network stream; Flush pushes the line out at
                    // once instead of leaving it buffered.
                    StreamWriter sw = new StreamWriter(TC.GetStream());
                    sw.WriteLine("alive◊");
                    sw.Flush();
                }
                catch
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Returns at once; the connection is made on CheckThread, and the login window is updated
        /// from there.
        /// </summary>
        public void Connect()
        {
            if (blacklisted == false)
            {
                CheckThread = new Thread(ConnectThread);
                CheckThread.Start();
            }

        }
        /// <summary>
        /// Clearing isavailable first makes SendCmd stop writing. Closing the socket makes a
        /// pending ReadLine in Listen fail.
        /// </summary>
        public void Disconnect()
        {
            isavailable = false;
            TC.Client.Close();
            TC.Close();
            KeepAliveThread.Abort();
            LoggedIn = false;
            // Last, since Listen calls this on the chat thread itself.
            chatThread.Abort();
        }

        /// <summary>
        /// Each pass waits 500 ms before trying, so even the first attempt starts half a second
        /// after Connect.
        /// </summary>
        private void ConnectThread()
        {
            while (isavailable == false & blacklisted == false)
            {
                Thread.Sleep(500);
                try
                {
                    // A closed TcpClient cannot connect again, so each attempt gets a new one.
                    TC = new TcpClient();
                    TC.Connect(IPAddress, Port);
                    if (TC.Connected)
                    {
                        // Created before anything reads, and shared by RequestConfig, the login
                        // replies and Listen.
                        sr = new StreamReader(TC.GetStream());
                        isavailable = true;

                        KeepAliveThread = new Thread(KeepAlive);
                        KeepAliveThread.Priority = ThreadPriority.BelowNormal;
                        KeepAliveThread.Start();

                        // This code runs on a background thread, so the UI update is invoked on
                        // the window's dispatcher. Invoke blocks until it finishes, so
                        // RequestConfig's write and read also run on the UI thread.
                        if (Loginfrm.Dispatcher.CheckAccess() == false)
                        {

                            Loginfrm.Dispatcher.Invoke(new Action(() =>
                            {
                                Loginfrm.btnLogin.Visibility = System.Windows.Visibility.Visible;
                                Loginfrm.ProcessConfig(RequestConfig());
                            }));
                        }
                    }
                }
                catch
                {
                    // Drops this attempt's client and hides both login and register buttons while
                    // offline; the loop then tries again.
                    TC.Close();
                    isavailable = false;
                    if (Loginfrm.Dispatcher.CheckAccess() == false)
                    {
                        Loginfrm.Dispatcher.Invoke(new Action(() =>
                        {
                            Loginfrm.btnLogin.Visibility = System.Windows.Visibility.Collapsed;
                            Loginfrm.btnRegister.Visibility = System.Windows.Visibility.Collapsed;
                        }));
                    }
                }

            }
        }

        /// <summary>
        /// Writes a ConfigRequest line and treats the next line read from the shared reader as its
        /// reply, with the Config marker removed. Any failure, including a null line from a closed
        /// stream, falls into the catch and yields an empty string.
        /// </summary>
        public string RequestConfig()
        {
            try
            {
                StreamWriter sw = new StreamWriter(TC.GetStream());

                sw.WriteLine("¶♣ConfigRequest♣");
                sw.Flush();
                string value = sr.ReadLine().Replace("♣Config♣", string.Empty);
                return (value);
            }
            catch
            {

            }
            return string.Empty;
            
        }

        /// <summary>
        /// Fire and forget: the reply arrives later as a users line, which Listen passes to
        /// chat.userManager.Refresh. Write errors are dropped.
        /// </summary>
        public void RequestUsers()
        {
            try
            {
                StreamWriter sw = new StreamWriter(TC.GetStream());

                sw.WriteLine("¶♣users♣");
                sw.Flush();
            }
            catch
            {

            }
        }

        /// <summary>
        /// The reply arrives later as a ServerSettings line, which Listen passes to
        /// chat.serverSettings.Refresh. Write errors are dropped.
        /// </summary>
        public void RequestServerSettings()
        {
            try
            {
                StreamWriter sw = new StreamWriter(TC.GetStream());

                sw.WriteLine("¶♣ServerSettings♣");
                sw.Flush();
            }
            catch
            {

            }
        }

        /// <summary>
        /// Joins the four fields with ░ and passes the password through ToolBox.EncryptPassword
        /// before sending. The reply is the next line, returned with its Register marker removed.
        /// On failure it shows a message box, clears isavailable and calls Connect, so a new
        /// connection attempt begins, and it returns an empty string.
        /// </summary>
        public string Register(string Name, string Username, string Password, string Email)
        {
            try
            {
                StreamWriter sw = new StreamWriter(TC.GetStream());

                sw.WriteLine("¶♣Register♣" + Name + "░" + Username + "░" + JalriRel.ToolBox.EncryptPassword(Password) + "░" + Email);
                sw.Flush();
                string value = sr.ReadLine().Replace("♣Register♣", string.Empty);
                return (value);
            }
            catch
            {
                MessageBox.Show("Registration Failed");
                isavailable = false;
                Connect();
            }
            return string.Empty;
        }

        /// <summary>
        /// Same write-then-read pattern as Register: it returns the reply line without its Auth
        /// marker. On failure it shows a connecting notice and starts reconnecting.
        /// </summary>
        public string Login(string Username, string Password)
        {
            try
            {
                StreamWriter sw = new StreamWriter(TC.GetStream());

                sw.WriteLine("¶♣Auth♣" + Username + "░" + JalriRel.ToolBox.EncryptPassword(Password));
                sw.Flush();
                string value = sr.ReadLine().Replace("♣Auth♣", string.Empty);
                return (value);
            }
            catch
            {
                Loginfrm.ShowMessage("Connecting...", true);
                isavailable = false;
                Connect();
            }
            return string.Empty;
        }

        /// <summary>
        /// Sends only the username and returns the next line without its ResetPassword marker. On
        /// failure it starts reconnecting and returns an empty string.
        /// </summary>
        public string ResetPassword(string Username)
        {
            try
            {
                StreamWriter sw = new StreamWriter(TC.GetStream());

                sw.WriteLine("¶♣ResetPassword♣" + Username);
                sw.Flush();
                string value = sr.ReadLine().Replace("♣ResetPassword♣", string.Empty);
                return (value);
            }
            catch
            {
                Loginfrm.ShowMessage("Connecting...", true);
                isavailable = false;
                Connect();
            }
            return string.Empty;
        }

        /// <summary>
        /// Expects an object array holding the settings string at index 0 and a bool at index 1;
        /// any other shape throws a cast exception before anything is sent. When the bool is true
        /// it waits 350 ms first. An empty string sends nothing.
        /// </summary>
        public void UpdateUserSettings(object settings)
        {
            object[] objects = (object[])settings;
            string data = (string)objects[0];
            bool sleep = (bool)objects[1];

            if (sleep == true)
            {
                Thread.Sleep(350);
            }

            if (data.Length > 0)
            {
                try
                {
                    StreamWriter sw = new StreamWriter(TC.GetStream());
                    sw.WriteLine("¶♣settings♣" + data);
                    sw.Flush();
                }
                catch
                {
                    // On a write failure the notice goes to the currently selected room, in the
                    // same color used by the other failure notices.
                    chat.AddMessage(string.Empty, string.Empty, "●●● Failed to update settings on server! ●●●", chat.SelectedRoom.RoomNumber, 0, true, false, false, Color.FromArgb(50, 200, 50, 40), null);

                }
            }
        }

        /// <summary>
        /// Empty data sends nothing; a failed write shows a notice in the selected room instead of
        /// throwing.
        /// </summary>
        public void CreateRoom(string data)
        {
            if (data.Length > 0)
            {
                try
                {
                    StreamWriter sw = new StreamWriter(TC.GetStream());
                    sw.WriteLine("¶♣newroom♣" + data);
                    sw.Flush();
                }
                catch
                {
                    chat.AddMessage(string.Empty, string.Empty, "●●● Failed to Create Room! ●●●", chat.SelectedRoom.RoomNumber, 0, true, false, false, Color.FromArgb(50, 200, 50, 40), null);

                }
            }
        }
        /// <summary>
        /// Room -3 is never sent to the server; it only produces a local kicked notice. Empty
        /// messages are ignored.
        /// </summary>
        public void SendMsg(string msg, int RoomNumber)
        {

            if (msg.Length > 0 && RoomNumber != -3)
            {
                try
                {
                    StreamWriter sw = new StreamWriter(TC.GetStream());
                    string cmd = "¶♣Msg♣" + Username + "░" + msg + "░" + RoomNumber.ToString();

                    // The test uses the whole command, but the split below cuts only the message
                    // text. With a 5-character username, a 990-character message in room 1 gives a
                    // 1004-character command, so it is still sent as one piece that carries a
                    // message id.
                    if (cmd.Length > msgsize)
                    {
                        List<string> msgs = new List<string>();
                        // The current millisecond (0–999) followed by a random number from 0 to
                        // 998. For example, millisecond 42 and random 7 give "427". Every piece of
                        // one message carries the same id.
                        string msgid = System.DateTime.Now.Millisecond.ToString() + new Random().Next(0, 999);
                        // Cuts the text into msgsize-character pieces: a 2500-character message
                        // gives pieces of 1000, 1000 and 500.
                        for (int i = 0; i < msg.Length; i += msgsize)
                        {
                            if (msg.Length - i > msgsize)
                            {
                                msgs.Add("¶♣Msg♣" + Username + "░" + msg.Substring(i, msgsize) + "░" + RoomNumber.ToString() + "░" + msgid);
                            }
                            else
                            {
                                msgs.Add("¶♣Msg♣" + Username + "░" + msg.Substring(i) + "░" + RoomNumber.ToString() + "░" + msgid);
                            }
                        }
                        foreach (string sendmsg in msgs)
                        {
                            sw.WriteLine(sendmsg);
                            sw.Flush();
                        }
                    }
                    else
                    {
                        sw.WriteLine(cmd);
                        sw.Flush();
                    }
                }
                catch
                {
                    chat.AddMessage(string.Empty, string.Empty, "●●● Failed to send message! ●●●", RoomNumber, 0, true, false, false, Color.FromArgb(50, 200, 50, 40), null);

                }
            }
            else if (RoomNumber == -3)
            {
                chat.AddMessage(string.Empty, string.Empty, "●●● You have been kicked from this room! ●●●", RoomNumber, 0, true, false, false, Color.FromArgb(50, 200, 50, 40), null);

            }
        }

        /// <summary>
        /// Prefixes ¶ and writes only while isavailable is true. Unlike the other senders it has no
        /// try/catch, so write failures reach the caller.
        /// </summary>
        public void SendCmd(string cmd)
        {
            if (isavailable)
            {
                string data = "¶" + cmd;
                StreamWriter sw = new StreamWriter(TC.GetStream());

                // Long data, including the ¶ prefix, is sent in chunks as ▀index▀count▀chunk with
                // a 1-based index. 2100 characters give ▀1▀3▀, ▀2▀3▀ and ▀3▀3▀, with 1000, 1000
                // and 100 characters.
                if (data.Length > msgsize & cmd.Length > 0)
                {
                    List<string> msgs = new List<string>();
                    for (int i = 0; i < data.Length; i += msgsize)
                    {
                        if (data.Length - i > msgsize)
                        {
                            msgs.Add(data.Substring(i, msgsize));
                        }
                        else
                        {
                            msgs.Add(data.Substring(i));
                        }
                    }
                    for (int i = 0; i < msgs.Count; i++)
                    {
                        // Each chunk, including the first, is preceded by a 100 ms pause.
                        Thread.Sleep(100);
                        sw.WriteLine("▀" + (i + 1) + "▀" + msgs.Count + "▀" + msgs[i]);
                        sw.Flush();
                    }
                }
                else
                {
                    sw.WriteLine(data);
                    sw.Flush();
                }
            }
        }

        /// <summary>
        /// Once Listen runs it consumes every incoming line, so replies read directly by Login and
        /// the other synchronous requests must come before this call.
        /// </summary>
        public  void Start()
        {
            chatThread = new Thread(Listen);
            chatThread.Start();
        }

        /// <summary>
        /// Loops forever, handing each line to chat.Dispatcher.Invoke, which blocks, so lines are
        /// handled one at a time and in order. Markers are tested with Contains in a fixed order,
        /// and the first match wins. A line that fails to parse is dropped by the inner catch and
        /// the loop goes on. A failed read goes to the outer catch.
        /// </summary>
        public void Listen()
        {

            while (true)
            {

                string Message = string.Empty;
                try
                {
                    // Null when the server has closed the connection.
                    Message = sr.ReadLine() ?? throw new IOException("The server closed the connection");
                    if (chat.Dispatcher.CheckAccess() == false)
                    {
                        chat.Dispatcher.Invoke(new Action(() =>
                        {
                            try
                            {
                                // Format is the room number, ░, then the text. With
                                // "3░♣WelcomeMSG♣Hi▓there", the room is 3. The ▓ becomes a line
                                // break, the marker is removed, and removing the digits plus one
                                // separator leaves "Hi\r\nthere".
                                if (Message.Contains("♣WelcomeMSG♣"))
                                {
                                    string[] data = Message.Split('░');
                                    int room = int.Parse(data[0]);

                                    Message = Message.Replace("▓", "\r\n");
                                    Message = Message.Replace("♣WelcomeMSG♣", string.Empty);
                                    Message = Message.Remove(0, room.ToString().Length + 1);

                                    chat.AddMessage(string.Empty, string.Empty, Message, room, 0, true, false, false, Color.FromArgb(30, 255, 255, 255), null);
                                }
                                else if (Message.Contains("♣users♣"))
                                {
                                    chat.userManager.Refresh(Message.Replace("♣users♣", string.Empty));
                                }
                                else if (Message.Contains("♣ServerSettings♣"))
                                {
                                    chat.serverSettings.Refresh(Message.Replace("♣ServerSettings♣", string.Empty));
                                }
                                else if (Message.Contains("♣RefreshConfig♣"))
                                {
                                    // Five █-separated fields: the server name for both titles,
                                    // the background for the login window, a bool for the register
                                    // button, a bool for translation, and a ░-separated language
                                    // list. Missing or bad fields throw part-way through, leaving
                                    // the earlier ones applied.
                                    string[] config = Message.Replace("♣RefreshConfig♣", string.Empty).Split('█');
                                    chat.Title = config[0] + " | " + Username;
                                    chat.lblTitle.Text = config[0] + " | " + Username;

                                    Loginfrm.SetBackground(config[1]);

                                    if (bool.Parse(config[2]))
                                    {
                                        Loginfrm.btnRegister.Visibility = System.Windows.Visibility.Visible;
                                    }
                                    else
                                    {
                                        Loginfrm.btnRegister.Visibility = System.Windows.Visibility.Collapsed;
                                    }

                                    if (bool.Parse(config[3]))
                                    {
                                        chat.mnuLanguages.Visibility = System.Windows.Visibility.Visible;
                                        chat.TranslationAvailable = true;
                                    }
                                    else
                                    {
                                        // When translation is unavailable, automatic translation
                                        // is also switched off, not only the language menu.
                                        chat.btnAutoTranslate.IsChecked = false;
                                        chat.mnuLanguages.Visibility = Visibility.Collapsed;
                                        chat.TranslationAvailable = false;
                                    }

                                    chat.AvailableLanguages = config[4].Split('░');

                                }
                                else if (Message.Contains("♣EmailTestResult♣"))
                                {
                                    chat.serverSettings.lblEmailTestResult.Text = Message.Replace("♣EmailTestResult♣", string.Empty).Replace("░", "\r\n");
                                    chat.serverSettings.btnEmailTest.IsEnabled = true;
                                }
                                else if (Message.Contains("♣admin♣"))
                                {
                                    // Each admin line toggles the state instead of setting it.
                                    // Losing admin also closes the user manager and server
                                    // settings windows.
                                    if (chat.mnuAdmin.Visibility == Visibility.Collapsed)
                                    {
                                        chat.mnuAdmin.Visibility = Visibility.Visible;
                                        chat.Admin = true;
                                    }
                                    else
                                    {
                                        chat.mnuAdmin.Visibility = Visibility.Collapsed;
                                        chat.Admin = false;
                                        chat.userManager.Close();
                                        chat.serverSettings.Close();

                                    }
                                }
                                else if (Message.Contains("♣Participats♣"))
                                {
                                    Message = Message.Replace("♣Participats♣", string.Empty);
                                    chat.AddParticipants(Message);
                                }
                                else if (Message.Contains("♣Rooms♣"))
                                {
                                    Message = Message.Replace("♣Rooms♣", string.Empty);
                                    chat.RefreshRooms(Message);
                                }
                                else if (Message.Contains("♣leaveroom♣"))
                                {
                                    // The room number is the text before the first ░, so the
                                    // marker must come after it.
                                    string[] data = Message.Split('░');
                                    int room = int.Parse(data[0]);
                                    chat.LeaveRoom(room);
                                }
                                else if (Message.Contains("♣background♣"))
                                {
                                    // The background value is the second field with the marker
                                    // removed; the first field is ignored.
                                    string[] data = Message.Split('░');
                                    string cfg = data[1].Replace("♣background♣", string.Empty);
                                    Loginfrm.SetBackground(cfg);
                                }
                                else if (Message.Contains("♣adminmsg♣"))
                                {

                                    // Same layout as the welcome text: the room number and
                                    // separator are stripped, then the message is shown with no
                                    // color.
                                    string[] data = Message.Split('░');
                                    int room = int.Parse(data[0]);

                                    Message = Message.Replace("♣adminmsg♣", string.Empty);
                                    Message = Message.Remove(0, room.ToString().Length + 1);

                                    chat.AddMessage(string.Empty, string.Empty, Message, room, 0, true, false, false, null, null);



                                }
                                else if (Message.Contains("♣error♣"))
                                {
                                    // Same room-prefix layout, shown in the failure-notice color.
                                    string[] data = Message.Split('░');
                                    int room = int.Parse(data[0]);

                                    Message = Message.Replace("♣error♣", string.Empty);
                                    Message = Message.Remove(0, room.ToString().Length + 1);
                                    chat.AddMessage(string.Empty, string.Empty, Message, room, 0, true, false, false, Color.FromArgb(50, 200, 50, 40), null);
                                }
                                else if (Message.Contains("♣help♣"))
                                {

                                    // Help and info lines have no room prefix and are always shown
                                    // in room -2.
                                    Message = Message.Replace("♣help♣", string.Empty);

                                    chat.AddMessage(string.Empty, string.Empty, Message, -2, 0, false, false, false, Color.FromArgb(10, 200, 50, 255), null);


                                }
                                else if (Message.Contains("♣info♣"))
                                {

                                    Message = Message.Replace("♣info♣", string.Empty);

                                    chat.AddMessage(string.Empty, string.Empty, Message, -2, 0, true, false, false, Color.FromArgb(10, 10, 255, 10), null);


                                }
                                else if (Message.Contains("♣PM♣"))
                                {


                                    // The █ becomes a line break before splitting, so the text may
                                    // span lines. There are five ░ fields: three strings, then two
                                    // integers.
                                    Message = Message.Replace("♣PM♣", string.Empty);
                                    Message = Message.Replace("█", "\r\n");
                                    string[] data = Message.Split('░');


                                    chat.AddMessage(data[0], data[1], data[2], int.Parse(data[3]), int.Parse(data[4]), false, true, true, Color.FromArgb(30, 0, 255, 40), null);


                                }
                                else if (Message.Contains("♣roominvite♣"))
                                {

                                    Message = Message.Replace("♣roominvite♣", string.Empty);
                                    string[] data = Message.Split('░');
                                    // Seven ░ fields after the marker is removed: a string, an
                                    // integer, a string, two bools, a string and a bool. Any parse
                                    // failure drops the invite.
                                    chat.AddRoom(data[0], int.Parse(data[1]), data[2], bool.Parse(data[3]), bool.Parse(data[4]), data[5], bool.Parse(data[6]));





                                }
                                else if (Message.Contains("♣roomkick♣"))
                                {

                                    
                                    string[] data = Message.Split('░');
                                    // The marker is not removed, so it must follow the room number
                                    // in the first field.
                                    chat.KickRoom(int.Parse(data[0]));





                                }
                                else if (Message.Contains("♣roomname♣"))
                                {

                                    Message = Message.Replace("♣roomname♣", string.Empty);
                                    string[] data = Message.Split('░');
                                    // Only the second and third fields are used: the new name and
                                    // the room number.
                                    chat.ChangeRoomName(data[1], int.Parse(data[2]));
                                   



                                }
                                else if (Message.Contains("♣mask♣"))
                                {


                                    Message = Message.Replace("♣mask♣", string.Empty);
                                    string[] data = Message.Split('░');
                                    // Two integers and a bool, in that order.
                                    chat.MaskMsg(int.Parse(data[0]), int.Parse(data[1]), bool.Parse(data[2]));




                                }
                                else if (Message.Contains("♣translate♣"))
                                {


                                    Message = Message.Replace("♣translate♣", string.Empty);
                                    string[] data = Message.Split('░');
                                    // The first field is skipped: two integers followed by two
                                    // strings.
                                    chat.UpdateMessageLanguage(int.Parse(data[1]), int.Parse(data[2]), data[3], data[4]);




                                }
                                else if (Message.Contains("♣msg♣"))
                                {


                                    // Same five-field layout as a private message; only the color
                                    // differs, since null is passed here.
                                    Message = Message.Replace("♣msg♣", string.Empty);
                                    Message = Message.Replace("█", "\r\n");
                                    string[] data = Message.Split('░');
                                    chat.AddMessage(data[0], data[1], data[2], int.Parse(data[3]), int.Parse(data[4]), false, true, true, null, null);





                                }
                                else if (Message.Contains("♣PasswordResult♣"))
                                {

                                    Message = Message.Replace("♣PasswordResult♣", string.Empty);
                                    // bool.Parse accepts only True or False, ignoring case.
                                    // Anything else makes the line be ignored.
                                    chat.PasswordSetResult(bool.Parse(Message));


                                }
                                else if (Message.Contains("♣profile♣"))
                                {

                                    Message = Message.Replace("♣profile♣", string.Empty);
                                    string[] data = Message.Split('░');


                                    chat.LoadProfile(data[0], data[1], data[2], data[3]);


                                }
                                else if (Message.Contains("♣ProfileResult♣"))
                                {

                                    Message = Message.Replace("♣ProfileResult♣", string.Empty);


                                    chat.ProfileResult(bool.Parse(Message));


                                }
                                else if (Message.Contains("♣clsall♣"))
                                {

                                    // Room 0 clears the main message stack. Any other number
                                    // clears every tab whose RoomNumber matches. A tab item that
                                    // is not a Room throws inside the foreach and stops the
                                    // clearing.
                                    string[] data = Message.Split('░');
                                    int room = int.Parse(data[0]);

                                    if (room == 0)
                                    {
                                        chat.MsgStack.Children.Clear();
                                    }
                                    else
                                    {
                                        foreach (Room slistroom in chat.tabControl1.Items)
                                        {
                                            if (slistroom.RoomNumber == room)
                                            {
                                                slistroom.MsgStack.Children.Clear();

                                                // Forces an immediate layout pass so the cleared tab
                                                // redraws now.
                                                slistroom.MsgStack.UpdateLayout();
                                            }
                                        }
                                    }


                                }
                            }
                            catch
                            {

                            }
                        }));

                    }
                }
                catch
                {
                    // Reached when a read fails or the server closes the stream. The notice goes
                    // to room -1, and the admin windows are closed before disconnecting.
                    Message = "●●● Connection to server lost! ●●●";
                    if (chat.Dispatcher.CheckAccess() == false)
                    {
                        chat.Dispatcher.Invoke(new Action(() =>
                        {


                            chat.AddMessage(string.Empty, string.Empty, Message, -1, 0, true, false, false, Color.FromArgb(50, 150, 50, 40), null);
                            chat.userManager.Close();
                            chat.serverSettings.Close();
                        }));
                    }
                    Disconnect();
                    
                }
            }
        }

    }
}
