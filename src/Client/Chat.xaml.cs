/*
 * Runs the main chat window. The main chat (room 0, tab tabItem1) keeps its messages in the
 * window's own MsgStack and scrollViewer1, and every other Room tab has its own MsgStack. Incoming
 * text, participant lists and room lists arrive as strings with fields split on ',', '░' and '█';
 * AddMessage, AddParticipants, AddRoom and RefreshRooms turn them into controls placed by room
 * number. GetRoomFromRoomNumber maps a number to a tab and falls back to tabItem1. SelectedRoom,
 * refreshed by tabControl1_SelectionChanged, decides which participants are shown, where room -2
 * messages go and which stack AddMessage trims. Outgoing actions are strings built the same way
 * and handed to the Client field, and the profile, password and room-settings overlays fade in
 * over a blur applied by SetMask.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Interop;
using JalriRel;

namespace Client
{
    /// <summary>
    /// Interaction logic for Chat.xaml
    /// </summary>
    public partial class Chat : Window
    {
        /// <summary>
        /// Win32 call that flashes the window's caption and taskbar button once per call. Flash and
        /// tmrFlash_Tick always pass true and re-call it to keep the window drawing attention.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        static extern bool FlashWindow(IntPtr hwnd, bool bInvert);
        /// <summary>
        /// WinForms timer that repeats the flash every 3000 ms. Flash starts it, and it stops on
        /// Window_Activated or on the first tick that finds the window active.
        /// </summary>
        System.Windows.Forms.Timer tmrFlash = new System.Windows.Forms.Timer();

        /// <summary>
        /// Read by Flash to decide whether to start flashing. btnFlash_Click keeps it equal to the
        /// menu check state.
        /// </summary>
        public bool FlashEnabled = true;
        /// <summary>
        /// Checked by Flash for message sounds and by AddRoom for the new-room sound.
        /// </summary>
        public bool SoundEnabled = true;
        /// <summary>
        /// Set from btnShowImages. UserSettingsString reads the button itself rather than this
        /// field.
        /// </summary>
        public bool ImagesEnabled = true;
        /// <summary>
        /// When true, the room settings and leave buttons appear on every room tab, and translated
        /// messages show their translate-ignore button.
        /// </summary>
        public bool Admin = false;
        /// <summary>
        /// Read only once, in Window_Loaded, to reveal the video menu and its separator. Changing
        /// it after load does not change the menu.
        /// </summary>
        public bool VideoBackround = false;
        public bool DropShaddows = false;
        /// <summary>
        /// Language code placed in the settings string. It is taken from a language menu item's
        /// name with the "btnLanguage" prefix removed, so "btnLanguageEN" gives "EN".
        /// </summary>
        public string MyLanguage = "EN";
        /// <summary>
        /// Presence status placed in the settings string. SystemEvents_SessionSwitch and SendMsg
        /// change it on their own, besides the user's choices.
        /// </summary>
        public CL.UserStatus MyStatus = CL.UserStatus.Available;
        /// <summary>
        /// Tab currently shown, copied from tabControl1 on every selection change. SendMsg,
        /// AddMessage, btnSave_Click and txtMsg_GotFocus read it directly, so it must hold a Room
        /// before they run.
        /// </summary>
        public Room SelectedRoom;
        public InsertEmoticon Emoticons;
        /// <summary>
        /// Every outgoing request goes through this object, and the user's Username and DisplayName
        /// are read from it.
        /// </summary>
        public CL Client;
        /// <summary>
        /// Login window that Logout clears and shows again.
        /// </summary>
        public Login login;
        public UserManager userManager;
        public ServerSettings serverSettings;
        /// <summary>
        /// Holds the player for the last notification sound. Each sound builds a new SoundPlayer
        /// and replaces it here.
        /// </summary>
        System.Media.SoundPlayer player;
        public AdornerLayer AL;
        public bool TranslationAvailable;
        /// <summary>
        /// AddMessage enforces this limit on the selected tab after each new message by dropping
        /// the oldest one. With 250, adding the 251st message leaves 250.
        /// </summary>
        public int MaxMsgsPerRoom = 250; //each room + main chat has its own messages
        /// <summary>
        /// Room-list entry for the main chat. RefreshRooms re-adds it as the first child of
        /// pnlRoomItems, and AddParticipants copies tabItem1's participant count into it.
        /// </summary>
        public RoomItem MainChatItem;
        private bool _AutoScroll = true;
        /// <summary>
        /// With true, ScrollRefresh jumps the main chat to its end on each new message. With false,
        /// it shows the NewMsgGradient cue instead.
        /// </summary>
        public bool AutoScroll
        {
            get { return _AutoScroll; }
            set { _AutoScroll = value; }
        }
        public string PreviouslySelectedUser;

        private string[] _AvailableLanguages;
        /// <summary>
        /// Setting the list also updates every place a language appears. A language menu item whose
        /// code is missing is collapsed and removed from serverSettings, and a present one is shown
        /// and added. userManager then refreshes, and the profile combo hides entries whose Name is
        /// not in the list. The setter uses serverSettings and userManager, so the constructor must
        /// have created them first.
        /// </summary>
        public string[] AvailableLanguages
        {
            get { return _AvailableLanguages; }
            set
            {
                _AvailableLanguages = value;
                String LangCode;
                foreach (MenuItem MnuItm in btnLanguages.Items)
                {
                    LangCode = MnuItm.Name.Replace("btnLanguage", String.Empty);
                    // Enumerable.Contains compares codes exactly and case-sensitively, so "en"
                    // does not match "EN". A null array throws ArgumentNullException here.
                    if (!value.Contains(LangCode))
                    {
                        MnuItm.Visibility = Visibility.Collapsed;
                        serverSettings.RemoveLanguage(LangCode);
                    }
                    else
                    {
                        MnuItm.Visibility = Visibility.Visible;
                        serverSettings.AddLanguage(LangCode);
                    }
                }
                userManager.RefreshAvailableLangs();
                // The constructor names each combo item with the bare code, so combo items are
                // tested against the same codes as the menu items.
                foreach (ComboBoxItem cmbitm in cmbPropLanguages.Items)
                {
                    if (value.Contains(cmbitm.Name))
                    {
                        cmbitm.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        cmbitm.Visibility = Visibility.Collapsed;
                    }
                }
            }
        }

        /// <summary>
        /// Builds the UI that only exists at runtime: the flash timer, the session-lock hook, the
        /// emoticon panel, the user-manager and server-settings windows, and the language and
        /// status combo boxes of the profile panel. Window_Loaded finishes the setup later, once
        /// settings such as AvailableLanguages have been assigned.
        /// </summary>
        public Chat()
        {
            this.InitializeComponent();
            tmrFlash.Tick += new EventHandler(tmrFlash_Tick);
            tmrFlash.Interval = 3000;
            // Locking the workstation sets Away and unlocking sets Available again;
            // SystemEvents_SessionSwitch holds the rules.
            Microsoft.Win32.SystemEvents.SessionSwitch += new Microsoft.Win32.SessionSwitchEventHandler(SystemEvents_SessionSwitch);
            
            // Only created here. Window_Loaded fills in its fields and puts it into pnlRoomItems.
            MainChatItem = new RoomItem(this);
            Emoticons = new InsertEmoticon(this);
            Emoticons.currentstate = Visibility.Collapsed;
            Emoticons.move(Visibility.Hidden);
            Emoticons.VerticalAlignment = VerticalAlignment.Bottom;
            griddy.Children.Add(Emoticons);

            // Both windows are created before anything can assign AvailableLanguages, whose setter
            // calls into them.
            userManager = new UserManager(this);
            serverSettings = new ServerSettings(this);

            // tabItem1 is the main chat tab and is given the window-level MsgStack and
            // scrollViewer1 instead of its own. That is why room 0 is handled through MsgStack
            // throughout, and why tabItem1 doubles as the fallback room.
            tabItem1.chat = this;
            tabItem1.MsgStack = MsgStack;
            tabItem1.Scroll = scrollViewer1;

            String LangCode;
            ComboBoxItem ComboItm;
            StackPanel stackpnl;
            Label lbl;
            Image img;
            // Only items whose names start with "btnLanguage" count as languages. Remove(0, 11)
            // strips that 11-character prefix, so "btnLanguageFR" yields "FR".
            foreach (MenuItem MnuItm in btnLanguages.Items)
            {
                if (MnuItm.Name.StartsWith("btnLanguage"))
                {
                    LangCode = MnuItm.Name.Remove(0, 11);
                    ComboItm = new ComboBoxItem();
                    stackpnl = new StackPanel();
                    stackpnl.Margin = new Thickness(2.5, -5, -5, -5);
                    lbl = new Label();
                    img = new Image();
                    img.Height = 11;
                    img.Width = 16;
                    // The flag is looked up by code under Images/Flags in the JalriRel assembly's
                    // resources, so every language code needs a matching PNG there.
                    img.Source = new BitmapImage(new Uri("pack://application:,,,/JalriRel;component/Images/Flags/" + LangCode + ".png"));
                    lbl.Content = MnuItm.Header;
                    lbl.Foreground = new SolidColorBrush(Colors.WhiteSmoke);
                    stackpnl.Children.Add(img);
                    stackpnl.Children.Add(lbl);
                    stackpnl.Orientation = Orientation.Horizontal;
                    ComboItm.Content = stackpnl;
                    // Tag keeps the menu header, which LoadProfile and btnSaveProfile_Click
                    // compare against. Name keeps the code, which the AvailableLanguages setter
                    // checks.
                    ComboItm.Tag = MnuItm.Header;
                    ComboItm.Name = LangCode;
                    cmbPropLanguages.Items.Add(ComboItm);
                }
            }

            // Items are built in this fixed order because LoadProfile selects them by index 0 to
            // 3. Each Name is what btnSaveProfile_Click sends as the status, and the names match
            // the CL.UserStatus members used in this file (Available, Busy, BRB, Away).
            cmbPropStatus.Items.Clear();
            foreach (String status in new String[] { "Available", "Busy", "Be Right Back", "Away" })
            {
                ComboItm = new ComboBoxItem();
                stackpnl = new StackPanel();
                Ellipse ellipse = new Ellipse();
                Label lblstatus = new Label();
                lblstatus.Content = status;
                stackpnl.Margin = new Thickness(2.5, -5, -5, -5);
                stackpnl.Orientation = Orientation.Horizontal;
                ComboItm.Content = stackpnl;
                ellipse.Margin = new Thickness(2, 1.5, 1, 0);
                ellipse.Height = 10;
                ellipse.Width = 10;
                stackpnl.Children.Add(ellipse);
                stackpnl.Children.Add(lblstatus);
                ComboItm.Tag = status;
                lblstatus.Foreground = new SolidColorBrush(Colors.WhiteSmoke);
                // These dot colours match the ones LoadProfile gives StatusIcon for the same
                // statuses.
                if (status == "Available")
                {
                    ellipse.Fill = new SolidColorBrush(Colors.YellowGreen);
                    ComboItm.Name = status;
                }
                else if (status == "Busy")
                {
                    ellipse.Fill = new SolidColorBrush(Colors.DarkOrange);
                    ComboItm.Name = status;
                }
                else if (status == "Be Right Back")
                {
                    ellipse.Fill = new SolidColorBrush(Colors.DarkOrange);
                    ComboItm.Name = "BRB";
                }
                else if (status == "Away")
                {
                    ellipse.Fill = new SolidColorBrush(Colors.Red);
                    ComboItm.Name = status;
                }
                cmbPropStatus.Items.Add(ComboItm);
            } 
        }

        /// <summary>
        /// Moves only between Available and Away, so a user who chose Busy or BRB keeps that status
        /// through a lock. On unlock, any Away status, including one chosen by hand, is turned back
        /// to Available. Each change is reported at once through Client.UpdateUserSettings.
        /// </summary>
        private void SystemEvents_SessionSwitch(object sender, Microsoft.Win32.SessionSwitchEventArgs e)
        {
            if (e.Reason == Microsoft.Win32.SessionSwitchReason.SessionLock)
            {
                if (MyStatus == CL.UserStatus.Available)
                {
                    MyStatus = CL.UserStatus.Away;
                    Client.UpdateUserSettings(UserSettingsString());
                }
            }
            else if (e.Reason == Microsoft.Win32.SessionSwitchReason.SessionUnlock)
            {
                if (MyStatus == CL.UserStatus.Away)
                {
                    MyStatus = CL.UserStatus.Available;
                    Client.UpdateUserSettings(UserSettingsString());
                }
            }
        }

        /// <summary>
        /// Alerts the user only while the window is not active. A ServerMsg from AddMessage arrives
        /// as adminmsg and plays the AdminMsg sound, and every other message plays the ordinary
        /// sound. When flashing is off or the window is active, the timer is stopped instead, so
        /// any message received while active ends earlier repeat flashing.
        /// </summary>
        public void Flash(Boolean adminmsg)
        {
            if (SoundEnabled && !this.IsActive)
            {
                if (adminmsg)
                {
                    player = new System.Media.SoundPlayer(JalriRel.Properties.Resources.AdminMsg);
                    player.Play();
                }
                else
                {
                    player = new System.Media.SoundPlayer(JalriRel.Properties.Resources.sound);
                    player.Play();
                }
            }
            if (FlashEnabled && !this.IsActive)
            {                
                // The timer keeps re-flashing every 3 s after this first flash until the window is
                // activated.
                tmrFlash.Start();
                FlashWindow(new WindowInteropHelper(this).Handle, true);
            }
            else
            {
                tmrFlash.Stop();
            }
        }

        /// <summary>
        /// Each tick flashes once more while the window stays inactive. The first tick after
        /// activation stops the timer, and Window_Activated stops it too.
        /// </summary>
        void tmrFlash_Tick(object sender, EventArgs e)
        {
            if (!this.IsActive)
            {
                FlashWindow(new WindowInteropHelper(this).Handle, true);
            }
            else
            {
                tmrFlash.Stop();
            }
        }

        /// <summary>
        /// Pushes the shadow setting to every message of every tab, to the main chat stack and to
        /// each shown participant, then adds or removes the label's drop shadow. The loops cast
        /// every child to msg or Participant, so these panels must hold nothing else.
        /// </summary>
        public void ShowShaddows(bool ShowShaddows)
        {
            foreach (Room room in tabControl1.Items)
            {
                foreach (msg msgOR in room.MsgStack.Children)
                {
                    msgOR.ShowShaddows = ShowShaddows;
                }
            }
            foreach (msg msgOR in MsgStack.Children)
            {
                msgOR.ShowShaddows = ShowShaddows;
            }

            foreach (Participant pr in ParticipantStack.Children)
            {
                pr.ShowShaddows = ShowShaddows;
            }

            if (ShowShaddows)
            {
                DropShadowEffect myDropShadowEffect = new DropShadowEffect();
                myDropShadowEffect.ShadowDepth = 1;
                myDropShadowEffect.Direction = 330;
                myDropShadowEffect.Color = Colors.Black;
                myDropShadowEffect.Opacity = .5;
                myDropShadowEffect.BlurRadius = 2.5;
                lblParticipants.Effect = myDropShadowEffect;
            }
            else
            {
                lblParticipants.Effect = null;
            }
        }

        private void bnSend_Click(object sender, RoutedEventArgs e)
        {
            SendMsg();
        }

        /// <summary>
        /// "/cls" must match exactly, being case-sensitive and having no extra text, and it clears
        /// only the selected tab's local stack before posting a local notice. Any other text goes
        /// to Client.SendMsg for the selected tab's room number. Text starting with "BRB" in any
        /// case sets status BRB. Any other message from a user who is not Available sets them back
        /// to Available. Both status updates run on new threads.
        /// </summary>
        private void SendMsg()
        {
            if (txtMsg.Text.Equals("/cls"))
            {
                // Room 0 is the main chat, whose messages sit in the window's MsgStack rather than
                // in a Room's stack.
                if (SelectedRoom.RoomNumber == 0)
                {
                    foreach (msg msgOR in MsgStack.Children)
                    {
                        // Each message is disposed while the loop walks the children, and Clear
                        // waits until the loop ends, since changing the collection during the
                        // foreach would throw.
                        msgOR.Dispose();
                        GC.ReRegisterForFinalize(msgOR);
                    }
                    MsgStack.Children.Clear();
                    MsgStack.UpdateLayout();
                }
                else
                {
                    foreach (msg msgOR in SelectedRoom.MsgStack.Children)
                    {
                        msgOR.Dispose();
                        GC.ReRegisterForFinalize(msgOR);
                    }
                    SelectedRoom.MsgStack.Children.Clear();
                    SelectedRoom.MsgStack.UpdateLayout();
                }
                // The notice has no username and MsgID 0, so it never merges into an existing
                // message, and it is marked as a server message without time or name. Going
                // through AddMessage, it also calls Flash(true), which only sounds or flashes when
                // the window is inactive.
                AddMessage(string.Empty, string.Empty, "●●● Messages cleared locally ●●●", SelectedRoom.RoomNumber, 0, true, false, false);
                txtMsg.Clear();
            }
            else
            {
                // An upper-cased copy is taken before txtMsg is cleared and used only for the BRB
                // test, so "brb later" counts as well.
                String RoomMsg = txtMsg.Text.ToUpper();
                Room mySelectedRoom = tabControl1.SelectedItem as Room;
                Client.SendMsg(txtMsg.Text, mySelectedRoom.RoomNumber);
                txtMsg.Clear();
                txtMsg.Focus();
                if (RoomMsg.StartsWith("BRB"))
                {
                    MyStatus = CL.UserStatus.BRB;
                    // new Thread with Start(object) needs UpdateUserSettings to take a single
                    // object parameter. It receives the whole object[] {settings, true} that
                    // UserSettingsString(true) returns.
                    Thread thrd = new Thread(Client.UpdateUserSettings);
                    thrd.Start(UserSettingsString(true));
                }
                else if (MyStatus != CL.UserStatus.Available)
                {
                    MyStatus = CL.UserStatus.Available;
                    Thread thrd = new Thread(Client.UpdateUserSettings);
                    thrd.Start(UserSettingsString(true));
                }
            }
            GC.Collect();
            GC.Collect(1);
            GC.Collect(2);
            GC.Collect(3);
        }

        /// <summary>
        /// Runs once the window has loaded. It sets the window icon, shows the video menu if
        /// enabled and selects the main chat tab. It then fills MainChatItem and gives each
        /// language menu item a flag icon plus an entry in one of the two serverSettings language
        /// lists. AvailableLanguages must already be set, because the loop calls Contains on it.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Windows 2000, XP and Server 2003 report major version 5, so the icon is only
            // replaced on version 6 and later.
            if (System.Environment.OSVersion.Version.Major > 5)
            {
                Uri iconUri = new Uri("pack://application:,,,/Icon.ico", UriKind.RelativeOrAbsolute);
                Icon = BitmapFrame.Create(iconUri);
            }
            if (VideoBackround)
            {
                mnuVideo.Visibility = Visibility.Visible;
                sepvid.Visibility = Visibility.Visible;
            }

            tabControl1.SelectedItem = tabItem1;
            MainChatItem.Roomname = "Main Chat";
            // The main chat is always room number 0. Its item shows tabItem1's participant count
            // and is labelled as public with no owner.
            MainChatItem.RoomNumber = 0;
            MainChatItem.ParticipantsCount = tabItem1.participants.Count;
            MainChatItem.lblInvited.Content = "Invites: Public";
            MainChatItem.Owner = "No Owner";
            pnlRoomItems.Children.Add(MainChatItem);

            String LangCode;
            Image img;
            ListBoxItem ListItm;
            StackPanel stackpnl;
            Label lbl;
            Image img2;
            foreach (MenuItem MnuItm in btnLanguages.Items)
            {
                if (MnuItm.Name.StartsWith("btnLanguage"))
                {
                    LangCode = MnuItm.Name.Remove(0, 11);
                    img = new Image();
                    img.Height = 11;
                    img.Width = 16;
                    img.Source = new BitmapImage(new Uri("pack://application:,,,/JalriRel;component/Images/Flags/" + LangCode + ".png"));
                    // The menu item keeps the first Image. The list entry needs its own Image
                    // because a WPF element can have only one visual parent, but both share the
                    // same BitmapImage source.
                    MnuItm.Icon = img;

                    ListItm = new ListBoxItem();
                    stackpnl = new StackPanel();
                    stackpnl.Margin = new Thickness(2.5, -5, -5, -5);
                    lbl = new Label();
                    img2 = new Image();
                    img2.Source = img.Source;
                    img2.Height = 11;
                    img2.Width = 16;
                    lbl.Content = MnuItm.Header;
                    lbl.Foreground = new SolidColorBrush(Colors.WhiteSmoke);
                    stackpnl.Children.Add(img2);
                    stackpnl.Children.Add(lbl);
                    stackpnl.Orientation = Orientation.Horizontal;
                    ListItm.Content = stackpnl;
                    // Here Tag holds the bare code for the serverSettings lists, whereas the
                    // profile combo keeps the header text in Tag.
                    ListItm.Tag = LangCode;
                    // Exact, case-sensitive code match: listed codes go to lstAvailableLang, and
                    // all others go to lstUnAvailableLang.
                    if (AvailableLanguages.Contains(LangCode))
                    {
                        serverSettings.lstAvailableLang.Items.Add(ListItm);
                    }
                    else
                    {
                        serverSettings.lstUnAvailableLang.Items.Add(ListItm);
                    }
                }
            }
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            
        }

        /// <summary>
        /// Shift+Enter appends a line break at the end of the text, not at the caret, and moves the
        /// caret there. Any other Enter sends, including Ctrl+Enter and Ctrl+Shift+Enter, because
        /// only a modifier state of exactly Shift is tested. The key state comes from Keyboard
        /// rather than e.Key, so pressing another key while Enter is held also sends.
        /// </summary>
        private void txtMsg_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            TextBox myTxt = sender as TextBox;
            if (Keyboard.Modifiers == ModifierKeys.Shift && Keyboard.IsKeyDown(Key.Return))
            {
                myTxt.Text += "\r\n";
                myTxt.SelectionStart = myTxt.Text.Length;
                e.Handled = true;
            }
            else if (Keyboard.IsKeyDown(Key.Return))
            {
                // If Text is data-bound, the binding source is updated before sending. With no
                // binding, the expression is null and this step is skipped.
                BindingExpression binding_source = BindingOperations.GetBindingExpression(myTxt, TextBox.TextProperty);
                if (binding_source != null) binding_source.UpdateSource();

                e.Handled = true;
                SendMsg();
            }
        }

        /// <summary>
        /// Builds the nine-field settings record, joined by '░': username, Topmost, Flash, Sound,
        /// MyLanguage, MyStatus, AutoTranslate, ShowOriginalLang, ShowImages. Check states print as
        /// "True"/"False", and MyStatus prints its enum name. For user bob with only Topmost on,
        /// the record is "bob░True░False░False░EN░Available░False░False░False". It is wrapped with
        /// sleep in an object[] so it can go as one object through Thread.Start or straight to
        /// UpdateUserSettings.
        /// </summary>
        public object[] UserSettingsString(bool sleep = false)
        {
            String _Topmost = btnTopMost.IsChecked.ToString();
            String _Flash = btnFlash.IsChecked.ToString();
            String _Sound = btnSound.IsChecked.ToString();
            String _AutoTransLang_ = btnAutoTranslate.IsChecked.ToString();
            String _ShowOriginalLang_ = btnShowOriginalLang.IsChecked.ToString();
            String _ShowImages = btnShowImages.IsChecked.ToString();            
            string UserString = Client.Username + "░" + _Topmost + "░" + _Flash + "░" + _Sound + "░" + MyLanguage + "░" + MyStatus + "░" + _AutoTransLang_ + "░" + _ShowOriginalLang_ + "░" + _ShowImages;
            return new object[] { UserString, sleep };
        }

        /// <summary>
        /// Joins names by prefixing each with ',' and then dropping the first character. For
        /// example, ("Ann's Room", [ann, joe], "ann") returns "Ann's Room░ann,joe░ann". An empty
        /// list leaves Names empty, and Remove(0, 1) then throws ArgumentOutOfRangeException.
        /// </summary>
        public String CreateRoom(String DisplayName, List<String> Participants, String Owner)
        {
            String Names = string.Empty;            
            foreach (String name in Participants)
            {
                Names = Names + "," + name;
            }
            Names = Names.Remove(0, 1);
            return DisplayName+ "░" + Names + "░" + Owner;
        }

        /// <summary>
        /// Marks a room as kicked by setting its number to -3, so later lookups by its old number
        /// no longer reach it. The room's participants and the visible participant panel are
        /// cleared even when another tab is showing.
        /// </summary>
        public void KickRoom(Int32 RoomNumber)
        {         
            Room room = GetRoomFromRoomNumber(RoomNumber);
            // A room whose tab is closed falls back to the main chat, which is not kicked.
            if (room.RoomNumber != RoomNumber) return;
            room.RoomNumber = -3;
            room.participants.Clear();
            ParticipantStack.Children.Clear();
        }

        /// <summary>
        /// Appends a new Room tab first and fills it afterwards; selecting index Count - 1 relies
        /// on the new tab being last. With Focus the tab is selected, and otherwise it flashes to
        /// draw attention.
        /// </summary>
        public void AddRoom(String DisplayName, Int32 RoomNumber, String Owner, Boolean Public, Boolean Focus, String Welcomemsg, Boolean AutoClose)
        {
            Room ToAdd = new Room();
            tabControl1.Items.Add(ToAdd);
                ToAdd.chat = this;
                ToAdd.DisplayName = DisplayName;
                ToAdd.RoomNumber = RoomNumber;
                ToAdd.Owner = Owner;
                ToAdd.Public = Public;
                ToAdd.AutoClose = AutoClose;
                // The welcome text arrives with '█' in place of line breaks.
                ToAdd.WelcomeMsg = Welcomemsg.Replace("█", "\r\n");
                if (Focus) 
                { 
                    tabControl1.SelectedIndex = (tabControl1.Items.Count) - 1; 
                }
                else 
                { 
                    ToAdd.Flash(false); 
                }

            // A room whose display name is the current user's own name (case-insensitive) is shown
            // under the owner's name instead.
            if (ToAdd.DisplayName.ToUpper() == Client.Username.ToUpper())
            { 
                ToAdd.DisplayName = Owner; 
            }

            // The new-room sound plays whenever sound is on, even while the window is active,
            // unlike Flash.
            if (SoundEnabled)
            {
                player = new System.Media.SoundPlayer(JalriRel.Properties.Resources.NewRoom);
                player.Play();
            }
        }

        /// <summary>
        /// Removes tabs from the window only; nothing is sent to Client. With -1, every tab whose
        /// number is not 0 goes, including kicked (-3) and file-opened tabs. Any other value
        /// removes every tab with that number. Matches are collected before removal because
        /// changing tabControl1.Items inside its own foreach would throw.
        /// </summary>
        public void LeaveRoom(Int32 RoomNumber = -1)
        {
            List<Room> ToRemove = new List<Room>();
            if (RoomNumber == -1)
            {
                foreach (Room tabitm in tabControl1.Items)
                {
                    if (tabitm.RoomNumber != 0)
                    {
                        ToRemove.Add(tabitm);
                    } 
                }
                foreach (Room room in ToRemove)
                {
                    tabControl1.Items.RemoveAt(tabControl1.Items.IndexOf(room));                    
                }
            }
            else
            {
                foreach (Room tabitm in tabControl1.Items)
                {
                    if (tabitm.RoomNumber == RoomNumber)
                    {
                        ToRemove.Add(tabitm);
                    }
                }
                foreach (Room room in ToRemove)
                {
                    tabControl1.Items.RemoveAt(tabControl1.Items.IndexOf(room));
                }
            }
            ToRemove.Clear();
        }

        /// <summary>
        /// Renames every tab with this number; a number with no tab changes nothing.
        /// </summary>
        public void ChangeRoomName(String RoomName, Int32 RoomNumber)
        {
            foreach (Room tabitm in tabControl1.Items)
            {
                if (tabitm.RoomNumber == RoomNumber)
                {
                    tabitm.DisplayName = RoomName;
                }
            }
        }

        /// <summary>
        /// Returns the first tab with this number, or tabItem1 when none matches. Callers therefore
        /// get the main chat, never null, for unknown, closed or kicked rooms, and messages for
        /// such rooms land in the main chat stack.
        /// </summary>
        public Room GetRoomFromRoomNumber(Int32 RoomNumber)
        {
            foreach (Room tabitm in tabControl1.Items)
            {
                if (tabitm.RoomNumber == RoomNumber)
                {
                    return tabitm;
                }
            }
            return tabItem1;
        }

        /// <summary>
        /// Rebuilds the room list with MainChatItem on top. Records are separated by ',', and each
        /// has eight '░' fields: name, owner, participant count, invited count, room number, public
        /// flag, users and invites, the last two split on '█'. For example,
        /// "Lobby░ann░3░0░7░True░ann█joe█sam░" gives public room 7 with three users and an Invites
        /// array holding one empty string. An empty data string yields a record with a single field
        /// and throws at mydata[1], and bad numbers throw from Parse.
        /// </summary>
        public void RefreshRooms(String data)
        {
            pnlRoomItems.Children.Clear();
            pnlRoomItems.Children.Add(MainChatItem);
            string[] AllRooms = data.Split(',');
            foreach (String RoomData in AllRooms)
            {
                string[] mydata = RoomData.Split('░');
                RoomItem rm = new RoomItem(this);
                rm.Roomname = mydata[0];
                rm.Owner = mydata[1];
                rm.ParticipantsCount = Int32.Parse(mydata[2]);
                rm.InvitedCount = Int32.Parse(mydata[3]);
                rm.RoomNumber = Int32.Parse(mydata[4]);
                Boolean pb = Boolean.Parse(mydata[5]);
                rm.UserNames = mydata[6].Split('█');
                rm.Invites = mydata[7].Split('█');
                // Only public rooms have their label set here; private ones keep whatever RoomItem
                // shows on its own.
                if (pb)
                {
                    rm.lblInvited.Content = "Invites: Public";
                }

                pnlRoomItems.Children.Add(rm);
            }
        }

        /// <summary>
        /// Replaces one room's participant list. The payload is
        /// "&lt;room&gt;,&lt;user&gt;,&lt;user&gt;...", and each user has six '░' fields: username,
        /// display name, admin, mute, language, status. For example,
        /// "5,ann░Ann░False░False░EN░Available" leaves room 5 with Ann alone. If a username equals
        /// the current user's (case-insensitive), its display name becomes Client.DisplayName.
        /// </summary>
        public void AddParticipants(String data)
        {
            string[] Roomnums = data.Split(',');
            Int32 RoomNumber = Int32.Parse(Roomnums[0]);
            // Cuts off the room number and its comma, so "5,ann░..." becomes "ann░...". A payload
            // without a comma throws here, since Remove would run past the end.
            data = data.Remove(0, Roomnums[0].Length + 1);
            string[] AllUsers = data.Split(',');
            
            foreach (Room tabitm in tabControl1.Items)
            {
                if (tabitm.RoomNumber == RoomNumber)
                {
                    tabitm.participants.Clear();
                }
            }

            foreach (String UserData in AllUsers)
            {
                string[] mydata = UserData.Split('░');
                Participant p = new Participant(this);
                p.chat = this;
                p.Username = mydata[0];
                p.DispalyName = mydata[1];
                p.Admin = Boolean.Parse(mydata[2]);
                p.Mute = Boolean.Parse(mydata[3]);
                p.Language = mydata[4];
                // Enum.Parse is case-sensitive by default and throws on a name that is not a
                // CL.UserStatus member.
                p.Status = ((CL.UserStatus)Enum.Parse(typeof(CL.UserStatus), mydata[5]));
                if (p.Username.ToUpper() == Client.Username.ToUpper())
                {
                    Client.DisplayName = p.DispalyName;
                }
                foreach (Room tabitm in tabControl1.Items)
                {
                    if (tabitm.RoomNumber == RoomNumber)
                    {
                        // A participant is flagged as owner only on an exact, case-sensitive
                        // username match with the room's Owner.
                        if (tabitm.Owner == p.Username)
                        {
                            p.Owner = true;
                        }
                        tabitm.participants.Add(p);
                    }
                }
            }
            // The visible panel is rebuilt even when the updated room is not the selected tab, and
            // the focused participant is kept. The main chat count is then refreshed from
            // tabItem1.
            ReloadParticipants(true);
            MainChatItem.ParticipantsCount = tabItem1.participants.Count;
        }

        /// <summary>
        /// Rebuilds ParticipantStack from the selected tab's list, but only while Client.TC reports
        /// Connected and a Room is selected. With reselect, the participant that had keyboard focus
        /// is remembered by upper-cased username and gets ResumeFocus on the rebuilt panel.
        /// CheckText always runs afterwards so that /PM and @ highlighting applies to the new
        /// items.
        /// </summary>
        private void ReloadParticipants(Boolean reselect = false)
        {
            Room myroom = tabControl1.SelectedItem as Room;
            if (Client.TC.Connected & myroom != null)
            {
                string PreviousSelectedUser = string.Empty;
                if (reselect)
                {           
                    foreach (Participant msgOR in ParticipantStack.Children)
                    {
                        if (msgOR.IsFocused) PreviousSelectedUser = msgOR.Username.ToUpper();
                    }
                }
                // The panel is cleared before re-adding because the same Participant objects are
                // added again, and an element can be a child of only one panel.
                ParticipantStack.Children.Clear();
                foreach (Participant p in myroom.participants)
                {
                    ParticipantStack.Children.Add(p);
                }
                foreach (Participant p in ParticipantStack.Children)
                {
                    if (PreviousSelectedUser != string.Empty && PreviousSelectedUser == p.Username.ToUpper())
                    {
                        p.ResumeFocus();
                    }
                }
            }
            CheckText();
        }

        /// <summary>
        /// Closing this window shuts down the whole application, login window included.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            System.Windows.Application.Current.Shutdown();
        }

        /// <summary>
        /// ShowDialog's result is not checked. Instead, a FileName still empty after the dialog
        /// means the user cancelled.
        /// </summary>
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.SaveFileDialog saveFileDialog1 = new Microsoft.Win32.SaveFileDialog();
            saveFileDialog1.Filter = ".XML | *.XML";
            saveFileDialog1.Title = "Save conversation in " + SelectedRoom.DisplayName;
            saveFileDialog1.ShowDialog();
            if (saveFileDialog1.FileName != "")
            {
                // Saves whichever tab is selected, main chat included.
                XMLWriter.SaveConversation(SelectedRoom, saveFileDialog1.FileName);
            }    
        }

        /// <summary>
        /// A file already shown in a tab, matched by exact path against Room.FileName, is just
        /// selected. Otherwise XMLReader.OpenConversation loads it.
        /// </summary>
        private void btnOpen_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog openFileDialog1 = new Microsoft.Win32.OpenFileDialog();
            openFileDialog1.Filter = ".XML | *.XML";
            openFileDialog1.Title = "Open conversation";
            openFileDialog1.ShowDialog();
            if (openFileDialog1.FileName != "")
            {    
                bool AlreadyOpened = false;
                foreach (Room tabitm in tabControl1.Items)
                {
                    if (tabitm.FileName == openFileDialog1.FileName)
                    {
                        AlreadyOpened = true;
                        tabControl1.SelectedItem = tabitm;
                    }
                }
                if (!AlreadyOpened)
                {
                    XMLReader.OpenConversation(this, openFileDialog1.FileName);
                }
            } 
        }

        /// <summary>
        /// Only the participants currently in ParticipantStack are asked to drop their adorners;
        /// other tabs' participants are not touched.
        /// </summary>
        public void RemoveAllAdorbers()
        {
            foreach (Participant pr in ParticipantStack.Children)
            {
                pr.RemoveAdorner();
            }
        }

        public void AddAdorner(Participant p)
        {
        }

        /// <summary>
        /// Linear search by ID, first through the main chat stack and then through each tab's
        /// stack, returning the first hit or null. ID 0 matches any message stored with ID 0, such
        /// as local notices, so callers have to treat 0 as "no ID".
        /// </summary>
        public msg FindMessage(Int32 MsgID)
        {
            foreach (msg msgOR in MsgStack.Children)
            {
                if (msgOR.MessageID == MsgID)
                {
                    return msgOR;
                }
            }

            foreach (Room tabitm in tabControl1.Items)
            {
                foreach (msg msgOR in tabitm.MsgStack.Children)
                {
                    if (msgOR.MessageID == MsgID)
                    {
                        return msgOR;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Either appends to an existing message or adds a new one. A MsgID above 0 that matches an
        /// existing message appends Message to it and refreshes it, with no sound or new-message
        /// marks. Otherwise RoomNumber picks the target: -2 is the tab in view, -1 is every tab
        /// whose CanReceiveMessages is true plus the main chat, 0 is the main chat, and any other
        /// number is that room. Colours default to a transparent background and WhiteSmoke text.
        /// The selected tab's stack is then trimmed to MaxMsgsPerRoom.
        /// </summary>
        public void AddMessage(String Username, String DisplayName, String Message, Int32 RoomNumber, Int32 MsgID = 0, Boolean ServerMsg = false, Boolean ShowTime = true, Boolean ShowName = true, Color? BackColour = null, Color? ForeColour = null)
        {
            msg Existing = FindMessage(MsgID);
            // The MessageID > 0 guard keeps ID 0 messages apart, so two "/cls" notices stay
            // separate lines.
            if (Existing != null && Existing.MessageID > 0)
            {
                Existing.Message += Message;
                Existing.RefreshMsg();
            }
            else
            {
                // Every new message, as opposed to an appended one, goes through Flash, with
                // ServerMsg choosing the admin sound.
                Flash(ServerMsg);               
                msg mymsg = new msg();
                mymsg.chat = this;
                mymsg.Message = Message;
                mymsg.Username = Username;
                mymsg.DispalyName = DisplayName;
                mymsg.ServerMsg = ServerMsg;
                mymsg.ShowTime = ShowTime;
                mymsg.ShowName = ShowName;
                mymsg.MessageID = MsgID;
                // Color.FromArgb(0, 0, 0, 0) has zero alpha, so the message has no visible
                // background.
                mymsg.BackColour = BackColour.HasValue ? BackColour.Value : Color.FromArgb(0, 0, 0, 0);
                mymsg.ForeColour = ForeColour.HasValue ? ForeColour.Value : Colors.WhiteSmoke;
                Room tempRoom;

                // -2 targets whatever the user is looking at: the main stack when room 0 is
                // selected, otherwise the Room selected in tabControl1.
                if (RoomNumber == -2)
                {
                    if (SelectedRoom.RoomNumber == 0)
                    {
                        mymsg.room = GetRoomFromRoomNumber(0);
                        MsgStack.Children.Add(mymsg);
                        ScrollRefresh();
                    }
                    else
                    {
                        tempRoom = tabControl1.SelectedItem as Room;
                        mymsg.room = tempRoom;
                        tempRoom.MsgStack.Children.Add(mymsg);
                        ScrollRefresh();
                    }
                    mymsg.Build();
                }
                else if (RoomNumber == -1)
                {
                    // Each tab gets its own copy because one element can sit in only one panel.
                    // Copies are not given the MessageID, so FindMessage, MaskMsg and
                    // UpdateMessageLanguage reach only the main chat instance by ID.
                    msg copy;
                    foreach (Room tabitm in tabControl1.Items)
                    {
                        if (tabitm.CanReceiveMessages)
                        {
                            copy = new msg();
                            copy.room = tabitm;
                            copy.chat = this;
                            copy.Message = Message;
                            copy.Username = Username;
                            copy.DispalyName = DisplayName;
                            copy.ServerMsg = ServerMsg;
                            copy.ShowTime = ShowTime;
                            copy.ShowName = ShowName;
                            copy.BackColour = BackColour.HasValue ? BackColour.Value : Color.FromArgb(0, 0, 0, 0);
                            copy.ForeColour = ForeColour.HasValue ? ForeColour.Value : Colors.WhiteSmoke; 
                            tabitm.MsgStack.Children.Add(copy);
                            copy.Build();
                            tabitm.NewMessage = true;
                        }
                    }

                    mymsg.room = GetRoomFromRoomNumber(0);
                    MsgStack.Children.Add(mymsg);
                    ScrollRefresh();
                    mymsg.Build();
                }
                else if (RoomNumber == 0)
                {
                    // A main chat message also makes tabItem1 flash, besides calling
                    // ScrollRefresh.
                    mymsg.room = GetRoomFromRoomNumber(0);
                    MsgStack.Children.Add(mymsg);
                    mymsg.Build();                    
                    tabItem1.Flash(true);
                    ScrollRefresh();
                }
                else
                {
                    // An unknown number falls back to tabItem1, whose MsgStack is the main stack,
                    // so such a message ends up in the main chat.
                    tempRoom = GetRoomFromRoomNumber(RoomNumber);
                    mymsg.room = tempRoom;
                    tempRoom.MsgStack.Children.Add(mymsg);
                    tempRoom.ScrollRefresh();
                    tempRoom.NewMessage = true;
                    tempRoom.Flash(true);
                    mymsg.Build();
                }

                /////MAX MSG FORMULATE
                msg LastMsg;
                // Only the selected tab's stack is measured, and one message is removed per call.
                // With a limit of 250, the 251st message there drops the oldest one.
                if (SelectedRoom.RoomNumber == 0)
                {
                    if (MsgStack.Children.Count > MaxMsgsPerRoom)
                    {
                        // Before the first message goes, the second one, which becomes the new
                        // first, shows its name label if it has name text.
                        LastMsg = MsgStack.Children[1] as msg;
                        if (LastMsg != null)
                        {
                            if (LastMsg.lblName.Text != string.Empty)
                            {
                                LastMsg.lblName.Visibility = Visibility.Visible;
                            }
                        }
                        (MsgStack.Children[0] as msg).Dispose();
                        MsgStack.Children.RemoveAt(0);
                    }
                }
                else
                {
                    if (SelectedRoom.MsgStack.Children.Count > MaxMsgsPerRoom)
                    {
                        LastMsg = SelectedRoom.MsgStack.Children[1] as msg;
                        if (LastMsg != null)
                        {
                            if (LastMsg.lblName.Text != string.Empty)
                            {
                                LastMsg.lblName.Visibility = Visibility.Visible;
                            }
                        }
                        (SelectedRoom.MsgStack.Children[0] as msg).Dispose();
                        SelectedRoom.MsgStack.Children.RemoveAt(0);
                    }
                }
            }
        }

        /// <summary>
        /// Acts only on scrollViewer1, and only when it can actually scroll. With AutoScroll on and
        /// the main chat selected, it jumps to the end. Otherwise, while the main chat is selected,
        /// it fades NewMsgGradient in from 0 to 1 when it is collapsed, or dips an already visible
        /// gradient toward 0.3 and back. Other tabs scroll through their own Room.ScrollRefresh.
        /// </summary>
        private void ScrollRefresh()
        {
            if (scrollViewer1.ScrollableHeight != 0)
            {
                if (this.AutoScroll && SelectedRoom == tabItem1)
                {
                    // Cleared so that the scroll event raised by ScrollToEnd may hide a gradient
                    // that is still showing.
                    FirstScroll = false;
                    scrollViewer1.ScrollToEnd();
                }
                else
                {
                    if (SelectedRoom == tabItem1)
                    {
                        DoubleAnimation da = new DoubleAnimation();
                        // FillBehavior.Stop returns Opacity to its local value when the animation
                        // ends instead of holding the last animated value.
                        da.FillBehavior = FillBehavior.Stop;
                        da.AccelerationRatio = .5;
                        da.DecelerationRatio = .5;
                        if (NewMsgGradient.Visibility == Visibility.Collapsed)
                        {
                            // Raised for the length of the fade-in so scrollViewer1_ScrollChanged
                            // cannot hide the gradient while it appears. The Completed handler
                            // lowers it again.
                            FirstScroll = true;
                            NewMsgGradient.Visibility = Visibility.Visible;
                            da.From = 0;
                            da.To = 1;
                            da.Completed += new EventHandler((object sender, EventArgs e) =>
                            {
                                FirstScroll = false;
                            });
                        }
                        else
                        {
                            FirstScroll = false;
                            da.From = NewMsgGradient.Opacity;
                            da.To = .3;
                            // With AutoReverse, the 600 ms dip to 0.3 plays back up again, for
                            // 1200 ms in total.
                            da.AutoReverse = true;
                        }
                        da.Duration = new Duration(TimeSpan.FromMilliseconds(600));
                        NewMsgGradient.BeginAnimation(Canvas.OpacityProperty, da);
                    }
                }
            }
        }

        /// <summary>
        /// True only while the gradient fades in; it blocks the scroll handler below from hiding it
        /// early.
        /// </summary>
        private bool FirstScroll = false;
        /// <summary>
        /// Hides the gradient once the view reaches the bottom, when VerticalOffset equals
        /// ScrollableHeight, unless a fade-in is running.
        /// </summary>
        private void scrollViewer1_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (!FirstScroll & scrollViewer1.VerticalOffset == scrollViewer1.ScrollableHeight)
            {
                if (NewMsgGradient.Visibility == Visibility.Visible)
                {
                    HideNewMsgGradient();
                }
            }
        }

        /// <summary>
        /// Fades from the current opacity to 0 over 600 ms and collapses the gradient only when
        /// done. ScrollRefresh checks that Collapsed state to choose between fading in and pulsing.
        /// </summary>
        private void HideNewMsgGradient()
        {
            DoubleAnimation da = new DoubleAnimation();
            da.FillBehavior = FillBehavior.Stop;
            da.AccelerationRatio = .5;
            da.DecelerationRatio = .5;
            da.From = NewMsgGradient.Opacity;
            da.To = 0;
            da.Duration = new Duration(TimeSpan.FromMilliseconds(600));
            da.Completed += new EventHandler((object sender, EventArgs e) =>
            {
                NewMsgGradient.Visibility = Visibility.Collapsed;
            });
            NewMsgGradient.BeginAnimation(Canvas.OpacityProperty, da);
        }

        /// <summary>
        /// Sets the admin flag and calls Mask on every message with this ID, in the main stack for
        /// room 0 or in the room's stack for positive numbers. Negative numbers do nothing, and a
        /// missing room falls back to the main chat stack.
        /// </summary>
        public void MaskMsg(Int32 RoomNumber, Int32 MsgID, Boolean MaskedByAdmin)
        {
            if (RoomNumber == 0)
            {
                foreach (msg msgOR in MsgStack.Children)
                {
                    if (msgOR.MessageID == MsgID)
                    {
                        msgOR.MaskedByAdmin = MaskedByAdmin;
                        msgOR.Mask();
                    }
                }
            }
            else if (RoomNumber > 0)
            {
                Room tempRoom = GetRoomFromRoomNumber(RoomNumber);
                foreach (msg msgOR in tempRoom.MsgStack.Children)
                {
                    if (msgOR.MessageID == MsgID)
                    {
                        msgOR.MaskedByAdmin = MaskedByAdmin;
                        msgOR.Mask();
                    }
                }
            }
        }

        /// <summary>
        /// Stores the detected language and the translated text on every matching message;
        /// OriginalLanguage and OriginalLangCode both get the same value. Admins also see the
        /// translate-ignore button. Room numbers are handled as in MaskMsg.
        /// </summary>
        public void UpdateMessageLanguage(Int32 MsgID, Int32 RoomNumber, String OriginalLang, String Message)
        {
            if (RoomNumber == 0)
            {
                foreach (msg msgOR in MsgStack.Children)
                {
                    if (msgOR.MessageID == MsgID)
                    {
                        msgOR.OriginalLanguage = OriginalLang;
                        msgOR.OriginalLangCode = OriginalLang;
                        msgOR.TranslatedMessage = Message;
                        if (Admin)
                        {
                            msgOR.btnTranslateIgnore.Visibility = Visibility.Visible;
                        }
                    }
                }
            }
            else if (RoomNumber > 0)
            {
                Room tempRoom = GetRoomFromRoomNumber(RoomNumber);
                foreach (msg msgOR in tempRoom.MsgStack.Children)
                {
                    if (msgOR.MessageID == MsgID)
                    {
                        msgOR.OriginalLanguage = OriginalLang;
                        msgOR.OriginalLangCode = OriginalLang;
                        msgOR.TranslatedMessage = Message;
                        if (Admin)
                        {
                            msgOR.btnTranslateIgnore.Visibility = Visibility.Visible;
                        }
                    }
                }
            }
        }

        private void btnLogout_Click(object sender, RoutedEventArgs e)
        {
            Logout();
        }

        /// <summary>
        /// The steps run in a fixed order. Tabs are removed and Client disconnected first, then
        /// login fields, input, participants and room list are cleared, the child windows closed
        /// and this window hidden. After a 250 ms pause on the UI thread, Client connects again and
        /// the login window returns with focus on the username. The main chat tab stays, and its
        /// messages in MsgStack are not cleared.
        /// </summary>
        public void Logout()
        {
            LeaveRoom(-1);
            Client.Disconnect();
            Client.LoggedIn = false;
            login.txtUsername.Text = string.Empty;
            login.txtPassword.Password = string.Empty;
            txtMsg.Clear();
            ParticipantStack.Children.Clear();
            pnlRoomItems.Children.Clear();
            userManager.Close();
            serverSettings.Close();
            this.Hide();
            System.Threading.Thread.Sleep(250);
            Client.Connect();
            login.Show();
            login.txtUsername.Focus();
        }

        private void btnExit_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }  

        /// <summary>
        /// Brings the user manager forward, un-minimizes it and asks Client for the user list. It
        /// copies this window's Topmost so it is not hidden behind it.
        /// </summary>
        private void btnUserManager_Click(object sender, RoutedEventArgs e)
        {
            userManager.Show();
            userManager.Focus();
            userManager.Activate();
            if (userManager.WindowState == System.Windows.WindowState.Minimized)
            {
                userManager.WindowState = System.Windows.WindowState.Normal;
            }
            Client.RequestUsers();
            userManager.Topmost = Topmost;
        }

        /// <summary>
        /// Like the user manager button, but for server settings, and it always reopens on the
        /// first settings tab.
        /// </summary>
        private void btnServerSettings_Click(object sender, RoutedEventArgs e)
        {
            serverSettings.Show();
            serverSettings.Focus();
            serverSettings.Activate();
            if (serverSettings.WindowState == System.Windows.WindowState.Minimized)
            {
                serverSettings.WindowState = System.Windows.WindowState.Normal;
            }
            Client.RequestServerSettings();
            serverSettings.Topmost = Topmost;
            serverSettings.tabControl1.SelectedIndex = 0;
        }

        /// <summary>
        /// Applies the check state to this window, then reports it; UserSettingsString reads the
        /// same button.
        /// </summary>
        private void btnTopMost_Click(object sender, RoutedEventArgs e)
        {
            this.Topmost = btnTopMost.IsChecked;
            Client.UpdateUserSettings(UserSettingsString());
        }

        /// <summary>
        /// Any activation ends repeat flashing, even between timer ticks.
        /// </summary>
        private void Window_Activated(object sender, EventArgs e)
        {
            tmrFlash.Stop();
        }

        private void btnFlash_Click(object sender, RoutedEventArgs e)
        {
            FlashEnabled = btnFlash.IsChecked;
            Client.UpdateUserSettings(UserSettingsString());
        }

        /// <summary>
        /// Removes focus from the shown participants, records the new tab in SelectedRoom and shows
        /// its participants. Tabs past index 0 that were not opened from a file get the input box,
        /// send and save buttons, and the tab's remembered participant regains focus. Any other tab
        /// gets the input-less layout, with the tab control extended down to the bottom and the
        /// emoticons collapsed.
        /// </summary>
        private void tabControl1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            foreach (Participant pr in ParticipantStack.Children)
            {
                pr.RemoveFocus();
            }
            SelectedRoom = tabControl1.SelectedItem as Room;           
            ReloadParticipants();
        
            if (tabControl1.SelectedIndex > 0 & SelectedRoom != null && !SelectedRoom.OpenedFromFile)
            {
                if (SelectedRoom.SelectedParticipant != null)
                {
                    SelectedRoom.SelectedParticipant.FocusMe();
                }
                // Every participant of the main chat is made visible again on each such switch.
                foreach (Participant p in tabItem1.participants)
                {
                    p.Visibility = Visibility.Visible;
                }
                bnSend.Visibility = Visibility.Visible;
                txtMsg.Visibility = Visibility.Visible;
                rectangle1.Visibility = Visibility.Visible;

                Emoticons.move(Visibility.Hidden);
                // A bottom margin of 66 leaves room for the input row; the input-less layout uses
                // 0.
                tabControl1.Margin = new Thickness(0, 30, 0, 66);

                // Room settings and leave are offered only for rooms other than the main chat
                // (tabItem1), and only to the owner (case-insensitive) or an admin. The '|'
                // evaluates both sides.
                if (SelectedRoom != tabItem1 && (Client.Username.ToUpper() == SelectedRoom.Owner.ToUpper() | Admin))
                {
                    seproom.Visibility = Visibility.Visible;
                    btnRoomSettings.Visibility = Visibility.Visible;
                    btnLeaveRoom.Visibility = Visibility.Visible;
                }
                else
                {
                    seproom.Visibility = Visibility.Collapsed;
                    btnRoomSettings.Visibility = Visibility.Collapsed;
                    btnLeaveRoom.Visibility = Visibility.Collapsed;
                }
                btnSave.Visibility = Visibility.Visible;
            }
            else
            {
                bnSend.Visibility = Visibility.Collapsed;
                txtMsg.Visibility = Visibility.Collapsed;
                rectangle1.Visibility = Visibility.Collapsed;
                tabControl1.Margin = new Thickness(0, 30, 0, 0);
                seproom.Visibility = Visibility.Collapsed;
                btnRoomSettings.Visibility = Visibility.Collapsed;
                Emoticons.move(Visibility.Collapsed);
                btnSave.Visibility = Visibility.Collapsed;
            }           
        }

        private void btnSound_Click(object sender, RoutedEventArgs e)
        {
            SoundEnabled = btnSound.IsChecked;
            Client.UpdateUserSettings(UserSettingsString());
        }

        /// <summary>
        /// Asks Client to create a room named after the user's display name, with the user as only
        /// participant and as owner. For user ann shown as Ann, the request is "Ann's
        /// Room░ann░ann".
        /// </summary>
        private void btnNewRoom_Click(object sender, RoutedEventArgs e)
        {
            List<String> participants = new List<string>();
            participants.Add(Client.Username);
            Client.CreateRoom(CreateRoom(Client.DisplayName + "'s Room", participants, Client.Username));
            txtMsg.Focus();
        }

        /// <summary>
        /// Disposes the selected tab and sends "/LEAVE░&lt;user&gt;░&lt;room&gt;". This handler
        /// does not itself remove the tab from tabControl1.
        /// </summary>
        private void btnLeaveRoom_Click(object sender, RoutedEventArgs e)
        {
            Room myRoom = tabControl1.SelectedItem as Room;
            myRoom.Dispose();    
            Client.SendCmd("/LEAVE░" + Client.Username + "░" + myRoom.RoomNumber);
            GC.Collect();
        }

        /// <summary>
        /// For each live room (not room 0, not opened from a file), sends /LEAVE and disposes the
        /// tab, collecting it for removal once the loop ends, since the collection cannot change
        /// during its foreach. File-opened tabs and the main chat stay.
        /// </summary>
        private void btnLeaveAllRooms_Click(object sender, RoutedEventArgs e)
        {
            List<Room> ToRemove = new List<Room>();
            foreach (Room tabitm in tabControl1.Items)
            {
                if (tabitm.RoomNumber != 0 && !tabitm.OpenedFromFile)
                {
                    Client.SendCmd("/LEAVE░" + Client.Username + "░" + tabitm.RoomNumber);
                    tabitm.Dispose();
                    ToRemove.Add(tabitm);
                }
            }
            foreach (Room room in ToRemove)
            {
                tabControl1.Items.Remove(room);
            }
            GC.Collect();
        }

        /// <summary>
        /// Loops the background video by rewinding to zero and playing again.
        /// </summary>
        private void mediaElement1_MediaEnded(object sender, RoutedEventArgs e)
        {
            mediaElement1.Position = TimeSpan.Zero;
            mediaElement1.Play();
        }

        /// <summary>
        /// Each check adds one MediaEnded handler and each uncheck removes one. Removing with a new
        /// delegate works because delegates are matched by target and method, not by instance.
        /// </summary>
        private void btnPlayVideo_Click(object sender, RoutedEventArgs e)
        {
            if (btnPlayVideo.IsChecked)
            {
                mediaElement1.MediaEnded += new RoutedEventHandler(mediaElement1_MediaEnded);
                mediaElement1.Play();
                mediaElement1.Visibility = Visibility.Visible;
            }
            else
            {
                mediaElement1.Visibility = Visibility.Collapsed;
                mediaElement1.MediaEnded -= new RoutedEventHandler(mediaElement1_MediaEnded);
                mediaElement1.Stop();
                mediaElement1.Position = new TimeSpan(0, 0, 0);
            }
        }

        /// <summary>
        /// Stops and hides the video but leaves the MediaEnded handler and btnPlayVideo's check
        /// state as they were.
        /// </summary>
        private void btnUnloadVideo_Click(object sender, RoutedEventArgs e)
        {
            mediaElement1.Stop();
            mediaElement1.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// A checked audio button means muted.
        /// </summary>
        private void btnAudio_Click(object sender, RoutedEventArgs e)
        {
            if (btnAudio.IsChecked)
            {
                mediaElement1.IsMuted = true;
            }
            else
            {
               mediaElement1.IsMuted = false;
            }
        }

        /// <summary>
        /// Re-applies prefix highlighting on every edit and keeps the box scrolled to the end while
        /// the caret sits at the end of the text.
        /// </summary>
        private void txtMsg_TextChanged(object sender, TextChangedEventArgs e)
        {
            CheckText();
            txtMsg.Focus();
            if (txtMsg.CaretIndex == txtMsg.Text.Length)
            {
                txtMsg.ScrollToEnd();
            }
        }

        /// <summary>
        /// Colours the input backdrop by the text's prefix, case-insensitively: "/PM" green, "@"
        /// yellow, "/ADMINMSG" blue, otherwise the default dark gradient. For "/PM" and "@", each
        /// participant whose username follows the prefix is tinted to match and the rest are reset.
        /// Because this is a prefix test, "/pm joey" also tints a user named joe. "/ADMINMSG"
        /// leaves participant backgrounds as they were.
        /// </summary>
        public void CheckText()
        {
            //if it's a private message, give it a triple cake frosting
            if (txtMsg.Text.ToUpper().StartsWith("/PM"))
            {
                // An alpha of 30 out of 255 gives only a faint tint over the backdrop.
                rectangle1.Fill = new SolidColorBrush(Color.FromArgb(30, 0, 255, 40));
                foreach (Participant pr in ParticipantStack.Children)
                {
                    if (txtMsg.Text.ToUpper().StartsWith("/PM " + pr.Username.ToUpper()))
                    {
                        pr.Background = new SolidColorBrush(Color.FromArgb(30, 0, 255, 40));
                    }
                    else
                    {
                        pr.Background = new LinearGradientBrush(Color.FromArgb(44, 0, 0, 0), Color.FromArgb(0, 0, 0, 0), pr.angle);
                    }
                }
                return;
            }
            else if (txtMsg.Text.ToUpper().StartsWith("@"))
            {
                rectangle1.Fill = new SolidColorBrush(Color.FromArgb(30, 255, 255, 0));
                foreach (Participant pr in ParticipantStack.Children)
                {
                    if (txtMsg.Text.ToUpper().StartsWith("@" + pr.Username.ToUpper()))
                    {
                        pr.Background = new SolidColorBrush(Color.FromArgb(30, 255, 255, 0));
                    }
                    else
                    {
                        pr.Background = new LinearGradientBrush(Color.FromArgb(44, 0, 0, 0), Color.FromArgb(0, 0, 0, 0), pr.angle);
                    }
                }
                return;
            }
            else if (txtMsg.Text.ToUpper().StartsWith("/ADMINMSG"))
            {
                rectangle1.Fill = new SolidColorBrush(Color.FromArgb(30, 0, 100, 255));
                return;
            }
            else
            {
                rectangle1.Fill = new LinearGradientBrush(Color.FromArgb(47, 0, 0, 0), Color.FromArgb(0, 0, 0, 0), 90);
                foreach (Participant pr in ParticipantStack.Children)
                {
                     pr.Background = new LinearGradientBrush(Color.FromArgb(44, 0, 0, 0), Color.FromArgb(0, 0, 0, 0), pr.angle);                    
                }
            }
        }

        /// <summary>
        /// Only a right-to-left item changes the alignment here. btnMyLanguage, the language menu
        /// handler, also resets it to left for other languages.
        /// </summary>
        private void btnMyLanguage_Click(object sender, RoutedEventArgs e)
        {
            if (((MenuItem)sender).Tag.ToString() == "RTL")
            {
                txtMsg.TextAlignment = TextAlignment.Right;
            }
        }

        /// <summary>
        /// The new check state reaches Client only through the settings string, which reads
        /// btnAutoTranslate.
        /// </summary>
        private void btnAutoTranslate_Click(object sender, RoutedEventArgs e)
        {
            Client.UpdateUserSettings(UserSettingsString());
        }

        /// <summary>
        /// Switches every translated message, in the main stack and in each tab, between original
        /// and translation, then reports the setting.
        /// </summary>
        private void btnShowOriginalLang_Click(object sender, RoutedEventArgs e)
        {         
            foreach (msg msgOR in MsgStack.Children)
            {
                if (msgOR.IsTranslated)
                {
                    msgOR.ShowOriginalTranslation(btnShowOriginalLang.IsChecked);
                }
            }

            foreach (Room tabitm in tabControl1.Items)
            {
                foreach (msg msgOR in tabitm.MsgStack.Children)
                {
                    if (msgOR.IsTranslated)
                    {
                        msgOR.ShowOriginalTranslation(btnShowOriginalLang.IsChecked);
                    }
                }
            }
            Client.UpdateUserSettings(UserSettingsString());
        }

        /// <summary>
        /// Returns the negation of its argument.
        /// </summary>
        private bool flipbool(bool Bool)
        {
            if (Bool)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Language menu handler. The code is the item name without "btnLanguage" and without any
        /// CRLF. All siblings are unchecked and this item checked, and alignment follows the item's
        /// Tag ("RTL" gives right, anything else left) before the settings are reported. Tag must
        /// not be null, since ToString is called on it.
        /// </summary>
        private void btnMyLanguage(object sender, RoutedEventArgs e)
        {
            MenuItem itm = (MenuItem)sender;
            MenuItem parent = (MenuItem)itm.Parent;
            MyLanguage = itm.Name.Replace("btnLanguage", String.Empty);
            MyLanguage = MyLanguage.Replace("\r\n", String.Empty);
            foreach (MenuItem prnt in parent.Items)
            {
                prnt.IsChecked = false;
            }
            if (itm.Tag.ToString() == "RTL")
            {
                txtMsg.TextAlignment = TextAlignment.Right;
            }
            else
            {
                txtMsg.TextAlignment = TextAlignment.Left;
            }
            itm.IsChecked = true;
            Client.UpdateUserSettings(UserSettingsString());
        }

        private void btnPublicRoom_Click(object sender, RoutedEventArgs e)
        {
            
        }

        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            GC.Collect();
            GC.Collect(1);
            GC.Collect(2);
            GC.Collect(3);
        }

        /// <summary>
        /// Opens a modeless About window; each click creates another one.
        /// </summary>
        private void MenuItem_Click_1(object sender, RoutedEventArgs e)
        {
            About ab = new About();
            ab.Show();
        }

        private void btnChangePassword_Click(object sender, RoutedEventArgs e)
        {
            ShowPassword();
        }

        /// <summary>
        /// Sends the "♣getprofile♣" request, fades the profile panel in over 200 ms and blurs the
        /// rest of the window. The fields themselves are filled by LoadProfile.
        /// </summary>
        public void ShowProfile()
        {
            Client.SendCmd("♣getprofile♣");
            Properties.Visibility = Visibility.Visible;
            DoubleAnimation da = new DoubleAnimation();
            da.AccelerationRatio = .5;
            da.DecelerationRatio = .5;
            da.From = 0;
            da.To = 1;
            da.Duration = new Duration(TimeSpan.FromMilliseconds(200));
            Properties.BeginAnimation(Canvas.OpacityProperty, da);
            SetMask(true);
        }

        /// <summary>
        /// The blur is removed at once, but the panel collapses only when the 200 ms fade-out
        /// completes. With LogoffAfter, Logout also runs at that point, which is how ProfileResult
        /// ends the session after a username change.
        /// </summary>
        public void HideProfile(Boolean LogoffAfter = false)
        {
            lblErrorPassword.Visibility = Visibility.Collapsed;
            DoubleAnimation da = new DoubleAnimation();
            da.Completed += new EventHandler((object sender, EventArgs e) =>
            {
                Properties.Visibility = Visibility.Collapsed;
                if (LogoffAfter) Logout();
            });
            da.AccelerationRatio = .5;
            da.DecelerationRatio = .5;
            da.From = 1;
            da.To = 0;
            da.Duration = new Duration(TimeSpan.FromMilliseconds(200));
            Properties.BeginAnimation(Canvas.OpacityProperty, da);
            SetMask(false);
        }

        /// <summary>
        /// Fills the profile panel. The username box is read-only for the ADMIN account
        /// (case-insensitive). The language is selected in the combo and checked in the menu, with
        /// input alignment set from the menu item's Tag. The status sets StatusIcon's colour and
        /// the combo index in the constructor's order. An empty username throws at usname[0], and
        /// an unknown status name throws from Enum.Parse.
        /// </summary>
        public void LoadProfile(String DisplayName, String EmailAddress, String Language, String Status)
        {
            String usname = Client.Username.ToLower();
            txtPropUsername.IsReadOnly = Client.Username.ToUpper() == "ADMIN";
            // Capitalises only the first letter. For "aNNa", ToLower gives "anna", inserting "A"
            // gives "Aanna", and removing index 1 leaves "Anna".
            usname = usname.Insert(0, usname[0].ToString().ToUpper());
            usname = usname.Remove(1, 1);
            lblPropUsername.Content = usname;
            txtPropUsername.Text = usname;
            txtPropDisplayName.Text = DisplayName;
            txtPropEmailAddress.Text = EmailAddress;
            MyLanguage = Language;            
            foreach (MenuItem btn in btnLanguages.Items)
            {
                if (btn.Name.Replace("btnLanguage", String.Empty) == Language)
                {
                    foreach (ComboBoxItem cmbitm in cmbPropLanguages.Items)
                    {
                        // Tag is typed object, so == compares references. The match works because
                        // Tag holds the menu item's Header string and string.ToString returns that
                        // same instance.
                        if (cmbitm.Tag == btn.Header.ToString())
                        {
                            cmbPropLanguages.SelectedIndex = cmbPropLanguages.Items.IndexOf(cmbitm);
                        }
                    }
                    cmbPropLanguages.SelectedItem = btn.Header.ToString(); 
                }
            }
            foreach (MenuItem btn in btnLanguages.Items)
            {
                btn.IsChecked = false;
            }
            // ToolBox.GetMenuItemFromLangCode must return a menu item with a non-null Tag for this
            // code, or the next line throws.
            JalriRel.ToolBox.GetMenuItemFromLangCode(Language).IsChecked = true;
            if (JalriRel.ToolBox.GetMenuItemFromLangCode(Language).Tag.ToString() == "RTL")
            {
                txtMsg.TextAlignment = TextAlignment.Right;
            }
            else
            {
                txtMsg.TextAlignment = TextAlignment.Left;
            }

            // The four branches give the same colours and indexes the constructor used for the
            // status items.
            CL.UserStatus stats = (CL.UserStatus)Enum.Parse(typeof(CL.UserStatus), Status);
            if (stats == CL.UserStatus.Available)
            {
                StatusIcon.Fill = new SolidColorBrush(Colors.YellowGreen);
                cmbPropStatus.SelectedIndex = 0;
            }
            else if (stats == CL.UserStatus.Busy)
            {
                StatusIcon.Fill = new SolidColorBrush(Colors.DarkOrange);
                cmbPropStatus.SelectedIndex = 1;
            }
            else if (stats == CL.UserStatus.BRB)
            {
                StatusIcon.Fill = new SolidColorBrush(Colors.DarkOrange);
                cmbPropStatus.SelectedIndex = 2;
            }
            else if (stats == CL.UserStatus.Away)
            {
                StatusIcon.Fill = new SolidColorBrush(Colors.Red);
                cmbPropStatus.SelectedIndex = 3;
            }
            txtPropDisplayName.Focus();
        }

        /// <summary>
        /// Fades the password panel in over 200 ms, blurs the rest and puts the caret in the
        /// current-password box.
        /// </summary>
        public void ShowPassword()
        {
            ResetPassword.Visibility = Visibility.Visible;
            DoubleAnimation da = new DoubleAnimation();
            da.AccelerationRatio = .5;
            da.DecelerationRatio = .5;
            da.From = 0;
            da.To = 1;
            da.Duration = new Duration(TimeSpan.FromMilliseconds(200));
            ResetPassword.BeginAnimation(Canvas.OpacityProperty, da);
            SetMask(true);
            txtPasswordCurrent.Focus();
        }

        /// <summary>
        /// The three password boxes and the error label are cleared at once, while the panel itself
        /// collapses only after its 200 ms fade-out.
        /// </summary>
        public void HidePassword()
        {
            lblErrorPassword.Visibility = Visibility.Collapsed;
            DoubleAnimation da = new DoubleAnimation();
            da.Completed += new EventHandler((object sender, EventArgs e) =>
            {   
                ResetPassword.Visibility = Visibility.Collapsed;
            });
            da.AccelerationRatio = .5;
            da.DecelerationRatio = .5;
            da.From = 1;
            da.To = 0;
            da.Duration = new Duration(TimeSpan.FromMilliseconds(200));
            ResetPassword.BeginAnimation(Canvas.OpacityProperty, da);
            txtPassword1.Password = string.Empty;
            txtPassword2.Password = string.Empty;
            txtPasswordCurrent.Password = string.Empty;
            SetMask(false);
        }

        private void btnEditProfile_Click(object sender, RoutedEventArgs e)
        {
            ShowProfile();
        }

        /// <summary>
        /// Checks the fields in order and stops at the first failure. The username needs at least 3
        /// characters and no '♣', which also wraps command names such as "♣updateprofile♣". The
        /// display name needs at least 3 characters, and the email must pass
        /// ToolBox.ValidateEmailAddress. The request then carries
        /// "username░display░email░lang░status", where status is the selected status item's Name,
        /// such as "BRB".
        /// </summary>
        private void btnSaveProfile_Click(object sender, RoutedEventArgs e)
        {
            lblPropCaution.Visibility = Visibility.Collapsed;
            if (txtPropUsername.Text.Length < 3)
            {
                lblErrorProperties.Visibility = Visibility.Visible;
                lblErrorProperties.Content = "The username is too short";
                txtPropUsername.Focus();
                JalriRel.ToolBox.flash(lblErrorProperties, 2.5, null, true);
            } 
            else if (txtPropUsername.Text.Contains("♣"))
            {
                lblErrorProperties.Visibility = Visibility.Visible;
                lblErrorProperties.Content = "Illegal character found in username";
                txtPropUsername.Focus();
                JalriRel.ToolBox.flash(lblErrorProperties, 2.5, null, true);
            }
            else if (txtPropDisplayName.Text.Length < 3)
            {
                lblErrorProperties.Visibility = Visibility.Visible;
                lblErrorProperties.Content = "The display name is too short";
                txtPropDisplayName.Focus();
                JalriRel.ToolBox.flash(lblErrorProperties, 2.5, null, true);
            }
            else if (!JalriRel.ToolBox.ValidateEmailAddress(txtPropEmailAddress.Text))
            {
                lblErrorProperties.Visibility = Visibility.Visible;
                lblErrorProperties.Content = "Invalid email address";
                txtPropEmailAddress.Focus();
                JalriRel.ToolBox.flash(lblErrorProperties, 2.5, null, true);
            }
            else
            {
                String lang = string.Empty;

                foreach (MenuItem itm in btnLanguages.Items)
                {
                    // Header.ToString() against an object Tag also compares references, as in
                    // LoadProfile. lang stays empty if no header matches.
                    if (itm.Header.ToString() == ((ComboBoxItem)cmbPropLanguages.SelectedItem).Tag)
                    {
                        lang = itm.Name.Replace("btnLanguage", String.Empty);
                    }
                }

                Client.SendCmd("♣updateprofile♣" + txtPropUsername.Text + "░" + txtPropDisplayName.Text + "░" + txtPropEmailAddress.Text + "░" + lang + "░" + ((ComboBoxItem)cmbPropStatus.SelectedItem).Name);

                // An unchanged username (case-insensitive) closes the panel now. A changed one
                // stays open until ProfileResult answers.
                if (Client.Username.ToUpper() == txtPropUsername.Text.ToUpper())
                {
                    this.HideProfile();
                }                
            }

        }

        /// <summary>
        /// On success, a changed username closes the panel and then logs out, and an unchanged one
        /// just closes it. Every failure is reported as a username already in use.
        /// </summary>
        public void ProfileResult(bool success)
        {
            String newusname = txtPropUsername.Text.ToUpper();
            if (success)
            {
                if (Client.Username.ToUpper() != newusname)
                {
                    HideProfile(true);
                }
                else
                {
                    HideProfile();
                }
            }
            else
            {
                lblErrorProperties.Visibility = Visibility.Visible;
                lblErrorProperties.Content = "The username already exists";
                JalriRel.ToolBox.flash(lblErrorProperties, 2.5, null, true);
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            lblPropCaution.Visibility = Visibility.Collapsed;
            HideProfile();
        }

        /// <summary>
        /// Checks in order that the two new entries match, that the new one has at least 3
        /// characters and that it differs from the current one. It then sends the new password and
        /// the current password run through ToolBox.EncryptPassword, joined by '░'.
        /// </summary>
        private void btnSetPassword_Click(object sender, RoutedEventArgs e)
        {
            if (txtPassword1.Password != txtPassword2.Password)
            {
                lblErrorPassword.Visibility = Visibility.Visible;
                lblErrorPassword.Content = "Passwords do not match!";
                JalriRel.ToolBox.flash(lblErrorPassword, 2.5, null, true);
            }
            else if (txtPassword2.Password.Length < 3)
            {
                lblErrorPassword.Visibility = Visibility.Visible;
                lblErrorPassword.Content = "Password is too short!";
                JalriRel.ToolBox.flash(lblErrorPassword, 2.5, null, true);
            }
            else if (txtPassword2.Password == txtPasswordCurrent.Password)
            {
                lblErrorPassword.Visibility = Visibility.Visible;
                lblErrorPassword.Content = "New and old passwords are the same";
                JalriRel.ToolBox.flash(lblErrorPassword, 2.5, null, true);
            }
            else
            {
                Client.SendCmd("♣setmypassword♣" + txtPassword1.Password + "░" + JalriRel.ToolBox.EncryptPassword(txtPasswordCurrent.Password));
            }
        }

        public void PasswordSetResult(bool Success)
        {
            if (Success)
            {
                HidePassword();
            }
            else
            {
                lblErrorPassword.Content = "Current password is incorrect!";
                lblErrorPassword.Visibility = Visibility.Visible;
                JalriRel.ToolBox.flash(lblErrorPassword, 2.5, null, true);
                // Only the current-password box is cleared on failure, so the new entries stay for
                // another try.
                txtPasswordCurrent.Password = string.Empty;
            }
        }

        private void btnCancelPassword_Click(object sender, RoutedEventArgs e)
        {
            HidePassword();
        }

        /// <summary>
        /// Whether the blur is currently applied; SetMask compares against it so it animates only
        /// on a real change.
        /// </summary>
        private bool maskon = false;
        /// <summary>
        /// Enables or disables the participant list, menu and emoticons. It also puts one new
        /// BlurEffect on the main controls and animates its radius from 0 to 7 when turning on, or
        /// from 7 to 0 when turning off, over 0.2 s. A repeated call with the same state leaves
        /// From and To unset, so the new effect stays at radius 0.
        /// </summary>
        private void SetMask(Boolean MaskOn)
        {
            ParticipantStack.IsEnabled = !MaskOn;
            menu1.IsEnabled = !MaskOn;
            Emoticons.IsEnabled = !MaskOn;
            Storyboard sb = new Storyboard();
            DoubleAnimation anim = new DoubleAnimation();

            BlurEffect blurEffect = new BlurEffect();
            // The storyboard finds its target by name, so the effect is registered here.
            // Registering the same name twice throws, which is why it is unregistered at the end
            // of each call.
            this.RegisterName("blurEffect", blurEffect);

            blurEffect.Radius = 0.0;
            lblParticipants.Effect = blurEffect;
            tabControl1.Effect = blurEffect;
            ParticipantStack.Effect = blurEffect;
            menu1.Effect = blurEffect;
            Emoticons.Effect = blurEffect;
            txtMsg.Effect = blurEffect;
            bnSend.Effect = blurEffect;
            rectangle1.Effect = blurEffect;
            rectangle2.Effect = blurEffect;
            rectangle3.Effect = blurEffect;
            rectangle4.Effect = blurEffect;
            mediaElement1.Effect = blurEffect;

            anim.AccelerationRatio = .5;
            anim.DecelerationRatio = .5;
            if (MaskOn && !maskon)
            {
                anim.From = 0;
                anim.To = 7;
            }
            else if (!MaskOn && maskon)
            {
               anim.From = 7;
               anim.To = 0;
            }
            
            anim.Duration = new Duration(TimeSpan.FromSeconds(.2));
            Storyboard.SetTargetName(anim, "blurEffect");
            Storyboard.SetTargetProperty(anim, new PropertyPath(BlurEffect.RadiusProperty));
            sb.Children.Add(anim);
            // Begin resolves the named target immediately, so unregistering the name right after
            // does not stop the running animation.
            sb.Begin(this);
            this.UnregisterName("blurEffect");
            maskon = MaskOn;
        }

        /// <summary>
        /// Blocks the space key in the username box; letters and digits are filtered separately in
        /// PreviewTextInput.
        /// </summary>
        private void txtPropUsername_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = e.Key == Key.Space;
        }

        private void txtPropUsername_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Only letters and digits may be typed into the username, also several in one input.
            e.Handled = !e.Text.All(Char.IsLetterOrDigit);
        }

        /// <summary>
        /// Any edit hides the last error. lblPropCaution shows while the entered name differs from
        /// the current username (case-insensitive).
        /// </summary>
        private void txtPropUsername_TextChanged(object sender, TextChangedEventArgs e)
        {
            lblErrorProperties.Visibility = Visibility.Collapsed;
            if (txtPropUsername.Text.ToUpper() != Client.Username.ToUpper())
            {
                lblPropCaution.Visibility = Visibility.Visible;
            }
            else
            {
                lblPropCaution.Visibility = Visibility.Collapsed;
            }
        }

        private void btnRoomSettings_Click(object sender, RoutedEventArgs e)
        {
            ShowRoomSettings(SelectedRoom);
        }

        /// <summary>
        /// Room whose settings panel is open, or null once it is hidden. Save does nothing beyond
        /// the name check while it is null.
        /// </summary>
        private Room EditingRoom;
        /// <summary>
        /// Remembers the room, fills the panel from its current name, welcome message, public and
        /// auto-close flags, and fades the panel in over a blurred window.
        /// </summary>
        public void ShowRoomSettings(Room room)
        {
            EditingRoom = room;
            RoomSetings.Visibility = Visibility.Visible;
            lblRoomName.Content = room.DisplayName;
            
            DoubleAnimation da = new DoubleAnimation();
            da.AccelerationRatio = .5;
            da.DecelerationRatio = .5;
            da.From = 0;
            da.To = 1;
            da.Duration = new Duration(TimeSpan.FromMilliseconds(200));
            RoomSetings.BeginAnimation(Canvas.OpacityProperty, da);

            txtRoomName.Text = room.DisplayName;
            txtRoomWelcomeMsg.Text = room.WelcomeMsg;
            chkRoomPublic.IsChecked = room.Public;
            chkAutoClose.IsChecked = room.AutoClose;
            SetMask(true);
        }

        /// <summary>
        /// Forgets the room right away, while the panel collapses only after its 200 ms fade-out.
        /// </summary>
        public void HideRoomSettings()
        {
            EditingRoom = null;
            DoubleAnimation da = new DoubleAnimation();
            da.Completed += new EventHandler((object sender, EventArgs e) =>
            {
                RoomSetings.Visibility = Visibility.Collapsed;
            });
            da.AccelerationRatio = .5;
            da.DecelerationRatio = .5;
            da.From = 1;
            da.To = 0;
            da.Duration = new Duration(TimeSpan.FromMilliseconds(200));
            RoomSetings.BeginAnimation(Canvas.OpacityProperty, da);
            SetMask(false);
        }

        /// <summary>
        /// Requires a name of at least 3 characters and sends only what changed. A changed public
        /// or auto-close flag sends both as
        /// "♣roomsettings♣&lt;public&gt;░&lt;room&gt;░&lt;autoclose&gt;". A changed welcome message
        /// or name goes as "/welcomemsg" or "/roomname" text to that room. Public and WelcomeMsg
        /// are updated locally here, while AutoClose and DisplayName keep their old values. The
        /// panel then closes.
        /// </summary>
        private void btnSaveRoom_Click(object sender, RoutedEventArgs e)
        {
            if (txtRoomName.Text.Length < 3)
            {
                lblErrorRoom.Visibility = Visibility.Visible;
                lblErrorRoom.Content = "Room name is too short!";
                JalriRel.ToolBox.flash(lblErrorRoom, 2.5, null, true);
            }
            else if (EditingRoom != null)
            {
                // IsChecked is a nullable bool, and Value is read for the comparison; concatenated
                // into the command it prints "True" or "False".
                if (EditingRoom.Public != chkRoomPublic.IsChecked.Value || EditingRoom.AutoClose != chkAutoClose.IsChecked.Value)
                {
                    Client.SendCmd("♣roomsettings♣" + chkRoomPublic.IsChecked + "░" + EditingRoom.RoomNumber + "░" + chkAutoClose.IsChecked);
                    EditingRoom.Public = chkRoomPublic.IsChecked.Value;
                }

                if (EditingRoom.WelcomeMsg != txtRoomWelcomeMsg.Text)
                {
                    Client.SendMsg("/welcomemsg " + txtRoomWelcomeMsg.Text, EditingRoom.RoomNumber);
                    EditingRoom.WelcomeMsg = txtRoomWelcomeMsg.Text;
                }
                if (EditingRoom.DisplayName != txtRoomName.Text)
                {
                    Client.SendMsg("/roomname " + txtRoomName.Text, EditingRoom.RoomNumber);
                }
                
                HideRoomSettings();
            }
        }

        private void btnCancelRoom_Click(object sender, RoutedEventArgs e)
        {
            HideRoomSettings();
        }

        /// <summary>
        /// Applies and reports the images setting; the settings string reads the button.
        /// </summary>
        private void btnShowImages_Click(object sender, RoutedEventArgs e)
        {
            ImagesEnabled = btnShowImages.IsChecked;
            Client.UpdateUserSettings(UserSettingsString());
        }

        private void MenuItem_Click_2(object sender, RoutedEventArgs e)
        {
            
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Toggles between normal and maximized, giving griddy an 8 px margin while maximized and
        /// none otherwise. Window_SizeChanged applies the same margins.
        /// </summary>
        private void btnMaximize_Click(object sender, RoutedEventArgs e)
        {
            if (WindowState == System.Windows.WindowState.Normal)
            {
                WindowState = System.Windows.WindowState.Maximized;
                griddy.Margin = new Thickness(8, 8, 8, 8);
            }
            else
            {
                WindowState = System.Windows.WindowState.Normal;
                griddy.Margin = new Thickness(0, 0, 0, 0);
            }
        }

        private void btnMinimize_Click(object sender, RoutedEventArgs e)
        {
            WindowState = System.Windows.WindowState.Minimized;
        }

        /// <summary>
        /// A left-button press on rectangle4 drags the window; other buttons are ignored.
        /// </summary>
        private void rectangle4_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if(e.ChangedButton == MouseButton.Left)
                this.DragMove();
        }

        /// <summary>
        /// Keeps griddy's margin matching the window state whenever the size changes, so maximizing
        /// without the button gets the same 8 px margin. A minimized window keeps its last margin.
        /// </summary>
        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (WindowState == System.Windows.WindowState.Normal)
            {
                griddy.Margin = new Thickness(0, 0, 0, 0);
            }
            else if (WindowState == System.Windows.WindowState.Maximized)
            {
                griddy.Margin = new Thickness(8, 8, 8, 8);
            }
        }

        /// <summary>
        /// Each hover gives the item a new brush animated from DarkGray to WhiteSmoke over 300 ms.
        /// The brush keeps the final colour, since the default FillBehavior holds the end value.
        /// </summary>
        private void MenuItem_MouseEnter(object sender, MouseEventArgs e)
        {
            MenuItem myMnuItm = (MenuItem)sender;
            ColorAnimation ca = new ColorAnimation();
            SolidColorBrush mySolidBrush = new SolidColorBrush();
            ca.To = Colors.WhiteSmoke;
            ca.From = Colors.DarkGray;
            ca.Duration = new Duration(new TimeSpan(0, 0, 0, 0, 300));
            ca.AccelerationRatio = .5;
            ca.DecelerationRatio = .5;
            mySolidBrush.BeginAnimation(SolidColorBrush.ColorProperty, ca);
            myMnuItm.Foreground = mySolidBrush;
        }

        /// <summary>
        /// The mirror of MouseEnter: a new brush fades from WhiteSmoke back to DarkGray over 300
        /// ms.
        /// </summary>
        private void MenuItem_MouseLeave(object sender, MouseEventArgs e)
        {
            MenuItem myMnuItm = (MenuItem)sender;
            ColorAnimation ca = new ColorAnimation();
            SolidColorBrush mySolidBrush = new SolidColorBrush();
            ca.To = Colors.DarkGray;
            ca.From = Colors.WhiteSmoke;
            ca.Duration = new Duration(new TimeSpan(0, 0, 0, 0, 300));
            ca.AccelerationRatio = .5;
            ca.DecelerationRatio = .5;
            mySolidBrush.BeginAnimation(SolidColorBrush.ColorProperty, ca);
            myMnuItm.Foreground = mySolidBrush;
        }

        /// <summary>
        /// Focusing the input scrolls the current view to its end: scrollViewer1 for room 0, or the
        /// room's own Scroll otherwise.
        /// </summary>
        private void txtMsg_GotFocus(object sender, RoutedEventArgs e)
        {
            if (SelectedRoom.RoomNumber == 0)
            {
                scrollViewer1.ScrollToEnd();
            }
            else
            {
                SelectedRoom.Scroll.ScrollToEnd();
            }
        }

        /// <summary>
        /// Toggles the "/ADMINMSG " prefix, which CheckText then colours blue. Adding inserts it
        /// with a trailing space and moves the caret to the end.
        /// </summary>
        private void btnAdminMsg_Click(object sender, RoutedEventArgs e)
        {
            if (txtMsg.Text.ToUpper().StartsWith("/ADMINMSG"))
            {
                // Removes only the 9 characters of "/ADMINMSG", so "/adminmsg hi" becomes " hi"
                // with the space kept.
                txtMsg.Text = txtMsg.Text.Remove(0, 9);
            }
            else
            {
                txtMsg.Text = txtMsg.Text.Insert(0, "/ADMINMSG ");
                txtMsg.CaretIndex = txtMsg.Text.Length;
            }
        }

        private void btnCreateShortcut_Click(object sender, RoutedEventArgs e)
        {
            this.appShortcutToDesktop(Client.ServerName);
        }

        /// <summary>
        /// Writes an INI-style Internet Shortcut named after linkName to the desktop. It points at
        /// a custom URL carrying Client's IP address and port, and uses this executable as its
        /// icon. A failure, such as a server name with characters not allowed in file names, only
        /// shows a message box.
        /// </summary>
        private void appShortcutToDesktop(string linkName)
        {
            try
            {
                //storing the desktop path
                string desktopPath = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
                // StreamWriter creates the file or overwrites an existing shortcut of the same
                // name, and the using block closes it even on error.
                using (System.IO.StreamWriter writer = new System.IO.StreamWriter(desktopPath + "\\" + linkName + ".url"))
                {
                    string app = System.Reflection.Assembly.GetExecutingAssembly().Location;
                    writer.WriteLine("[InternetShortcut]");
                    // Shortcut URL format: "TorvoraChat:Server?id=<IP>;Port?id=<port>". The icon
                    // path uses forward slashes.
                    writer.WriteLine("URL=TorvoraChat:Server?id="+ Client.IPAddress + ";Port?id=" + Client.Port);
                    writer.WriteLine("IconIndex=0");
                    // The icon path comes from the running assembly's location with backslashes
                    // turned into forward slashes.
                    string icon = app.Replace('\\', '/');
                    writer.WriteLine("IconFile=" + icon);
                    writer.Flush();
                }
            }
            catch
            {
                System.Windows.MessageBox.Show("Unable to save shortcut");
            }
        }
    }
}
