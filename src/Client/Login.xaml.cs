/*
 * Runs the login window of the chat client. On load it reads an optional server address from the
 * command line, shows a connecting message, stores itself on the client object and calls Connect.
 * ProcessConfig applies a ░-separated server config: title, background, register and reset
 * buttons, languages, EULA text and a version check. When the server asks for it, ProcessConfig
 * also logs in automatically with the Windows account and a stored per-user secret. On an OK or
 * Admin reply, DoLogin hides this window and builds a Chat window that takes its background, icon
 * and the settings in the reply. Messages appear on an overlay that fades while the form blurs,
 * and the shared fadein and maskon flags tell the storyboard handler what to tidy up afterwards.
 */
using JalriRel;
using System;
using System.ComponentModel;
using System.DirectoryServices;
using System.IO;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace Client
{
    /// <summary>
    /// Interaction logic for Login.xaml
    /// </summary>

    public partial class Login : Window
    {
        /// <summary>
        /// One client object is shared by this window, the Register window it opens and the Chat
        /// window made at login, so all of them act on the same connection state.
        /// </summary>
        public CL client = new CL();
        public bool VideoBackground = false;
        public bool DropShaddows = false;

        /// <summary>
        /// A single shadow instance is shared by label1 to label3. SetMask replaces their effects
        /// with a blur, and storyboard_Completed puts this shadow back.
        /// </summary>
        System.Windows.Media.Effects.DropShadowEffect dropShaddow = new System.Windows.Media.Effects.DropShadowEffect();
        private Chat chat;
        public string ServerName;
        string BackgroundURI;
        string EULA;
        public bool TranslationAvailable;
        public bool AutoLogin;
        /// <summary>
        /// Counts automatic logins so that auto-login runs at most once, even if ProcessConfig is
        /// called again.
        /// </summary>
        private int LogonCount = 0;
        /// <summary>
        /// Direction of the last fade requested. storyboard_Completed reads it to decide whether to
        /// hide the message panel once an animation ends.
        /// </summary>
        private bool fadein;
        /// <summary>
        /// Whether the blur is currently applied. SetMask compares it with the requested state to
        /// pick the animation direction.
        /// </summary>
        private bool maskon = false;
        /// <summary>
        /// Language codes from config field 7, separated by '║'. MakeNewChat splits them into an
        /// array.
        /// </summary>
        string AvailableLangs = string.Empty;
        /// <summary>
        /// Whether the server allows password reset, from config field 6. ShowMessage restores the
        /// reset button to this value only for an "Access Denied" message.
        /// </summary>
        private Visibility ressetpasswordbtn = Visibility.Collapsed;

        
        #region Window_Loaded
        public Login()
        {
            InitializeComponent();
        }
        /// <summary>
        /// VideoBackground is false at construction, so the label shadows are set up here only if
        /// the caller set it before the window loaded.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (VideoBackground)
            {
                this.dropShaddow.ShadowDepth = 1.0;
                this.dropShaddow.Direction = 330;
                this.dropShaddow.Color = Colors.Black;
                this.dropShaddow.Opacity = 0.5;
                this.dropShaddow.BlurRadius = 2.5;
                label1.Effect = dropShaddow;
                label2.Effect = dropShaddow;
                label3.Effect = dropShaddow;
            }
            Uri iconUri;

            // A major version above 5 takes the .ico icon; major version 5 and below takes the PNG
            // icon and a zero grid margin.
            if (Environment.OSVersion.Version.Major > 5)
            {
                iconUri = new Uri("pack://application:,,,/Icon.ico", UriKind.RelativeOrAbsolute);
                this.Icon = BitmapFrame.Create(iconUri);
            }
            else
            {//XP Or 2003
                iconUri = new Uri("pack://application:,,,/Images/TorvoraChatIcon.png", UriKind.RelativeOrAbsolute);
                this.Icon = BitmapFrame.Create(iconUri);
                this.grid.Margin = new Thickness(0);
            }
            //Check for protocol registry
            ToolBox.RegisterUrlProtocol();
            //Check for help message
            if (!ToolBox.CheckForProtocolMessage(client))
            {
                //No help message so check for cmd args
                var args = Environment.GetCommandLineArgs();
                // args[0] is the program path, so a server address is read only when at least one
                // argument follows it.
                if (args.Length > 1)
                {
                    // For "srv:5000", IPAddress becomes "srv" and Port becomes 5000. For "srv"
                    // alone, IPAddress is set, then SplitServers[1] throws and the empty catch
                    // leaves Port as it was.
                    string[] SplitServers = args[1].Split(':');
                    try
                    {
                        client.IPAddress = SplitServers[0];
                        client.Port = int.Parse(SplitServers[1]);
                    }
                    catch { }
                }
            }

            // For any port other than 1986 the title shows it, giving "Connecting to srv:5000"; on
            // 1986 only the host is shown.
            if (client.Port != 1986)
            {
                this.Title = "Connecting to " + client.IPAddress + ":" + client.Port;
                lblTitle.Text = this.Title;
            }
            else
            {
                this.Title = "Connecting to " + client.IPAddress;
                lblTitle.Text = this.Title;
            }
            ShowMessage("Connecting...");
            // The client gets a reference to this window before Connect is called.
            client.Loginfrm = this;
            client.Connect();
            txtUsername.Focus();
        }
        #endregion

        #region Blacklist
        /// <summary>
        /// Hides both login and register so no further attempt can be made, and sets the client
        /// flags that mark it blacklisted and not available. DoLogin checks isavailable before it
        /// does anything.
        /// </summary>
        public void Blacklist()
        {
            btnLogin.Visibility = Visibility.Hidden;
            btnRegister.Visibility = Visibility.Hidden;
            txtErr.Foreground = new SolidColorBrush(Color.FromArgb(255, 255, 157, 0));
            ShowMessage("Your IP is Black Listed");
            lblTitle.Text = "Blacklisted on Server " + client.IPAddress;
            client.blacklisted = true;
            client.isavailable = false;
        }
        #endregion

        #region ProcessConfig
        /// <summary>
        /// Config is either the literal "BlackListed" or ░-separated fields: 0 auto-login, 1
        /// register allowed, 2 server name, 3 background, 4 TTL, 5 translation, 6 reset allowed, 7
        /// languages, 8 EULA, 9 server version.
        /// </summary>
        public void ProcessConfig(string Config)
        {
            if (Config == "BlackListed")
            {
                Blacklist();
            }
            else
            {
                // A missing or unparsable field throws into the empty catch. Fields applied before
                // it stay in effect, later ones are skipped, and the auto-login block below still
                // runs.
                try
                {
                    // Example: "True░False░Main░USER░30░True░False░EN║FR░Terms▓Apply░" followed by
                    // the version. This turns on auto-login, hides register, titles the window
                    // "Main", looks for local background files, sets TTL to 30, enables
                    // translation and hides reset.
                    string[] Settings = Config.Split('░');
                    AutoLogin = bool.Parse(Settings[0]);

                    // Fields 1 and 6 are compared with the exact text "True", so "true" hides the
                    // button. Fields 0 and 5 go through bool.Parse, which ignores case.
                    if (Settings[1] == "True")
                    {
                        btnRegister.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        btnRegister.Visibility = Visibility.Hidden;
                    }

                    ServerName = Settings[2];
                    client.ServerName = ServerName;
                    Title = ServerName;
                    lblTitle.Text = Title;

                    BackgroundURI = Settings[3];
                    SetBackground(BackgroundURI);
                    // Fades out any message panel and removes the blur, such as the connecting
                    // message shown at load.
                    fade(false);

                    client.TTL = int.Parse(Settings[4]);
                    TranslationAvailable = bool.Parse(Settings[5]);

                    if (Settings[6] == "True")
                    {
                        btnResetPassword.Visibility = Visibility.Visible;
                        ressetpasswordbtn = Visibility.Visible;
                    }
                    else
                    {
                        btnResetPassword.Visibility = Visibility.Hidden;
                        ressetpasswordbtn = Visibility.Collapsed;
                    }

                    AvailableLangs = Settings[7];
                    // The EULA field carries line breaks as '▓', so "Terms▓Apply" shows as two
                    // lines in the Register window.
                    EULA = Settings[8].Replace("▓", "\r\n");

                    // A version that is not an exact string match blocks login and register, shows
                    // both versions, and disconnects. Setting blacklisted here reuses the same
                    // client flag that Blacklist sets.
                    if ((Settings[9] != CL.VERSION))
                    {
                        btnLogin.Visibility = Visibility.Hidden;
                        btnRegister.Visibility = Visibility.Hidden;
                        ShowMessage("Incorrect client version.\nClient: " + CL.VERSION + " | Server: " + Settings[9]);
                        client.blacklisted = true;
                        client.Disconnect();
                    }
                }
                catch { }

                // Auto-login runs only when the server enabled it and no auto-login has run yet.
                if (AutoLogin & LogonCount == 0)
                {
                    ShowMessage("Please Wait..", false);
                    string username = Environment.UserName;
                    string fullname = GetADInfo(ADInfo.FullName);
                    string email = GetADInfo(ADInfo.Email);
                    string secret = GetAutoLoginSecret();

                    // Without an account full name or a readable secret, no login is tried and the
                    // waiting message is faded out. The email may be null and is passed on as it
                    // is.
                    if (!string.IsNullOrEmpty(fullname) && secret != null)
                    {
                        // The registration is sent before the login, with the stored secret as
                        // password, and the same secret is placed in the password box for DoLogin
                        // to read.
                        client.Register(fullname, username, secret, email);
                        txtUsername.Text = username;
                        txtPassword.Password = secret;
                        DoLogin();
                        LogonCount++;//Incriment logon count to prevent muliple autologons
                    }
                    else
                    {
                        fade(false);
                    }
                }
            }
        }
        enum ADInfo
        {
            FullName,
            Email,
            SID,
        }
        /// <summary>
        /// Reads the current user's own account entry through the WinNT directory provider. Any
        /// failure returns null, including an unreachable directory, a missing property whose Value
        /// is null, or an empty mail collection.
        /// </summary>
        private static string GetADInfo(ADInfo info)
        {
            try
            {
                using (DirectoryEntry adEntry = new DirectoryEntry("WinNT://" + Environment.UserDomainName + "/" + Environment.UserName))
                {
                    if (info == ADInfo.FullName)
                    {
                        return adEntry.Properties["fullname"].Value.ToString();
                    }
                    else if (info == ADInfo.SID)
                    {
                        // objectSid holds the binary SID; SecurityIdentifier turns it into its
                        // "S-1-..." text form.
                        byte[] sid = (byte[])adEntry.Properties["objectSid"].Value;
                        SecurityIdentifier adUserSecurityID = new SecurityIdentifier(sid, 0);
                        return adUserSecurityID.ToString();
                    }
                    else if (info == ADInfo.Email)
                    {
                        return adEntry.Properties["mail"][0].ToString();
                    }
                    else
                    {
                        return null;
                    }
                }
            }
            catch
            {
                return null;
            }
        }
        /// <summary>
        /// The password of the automatic login: a random secret made once for this Windows user
        /// and kept in the user's profile, encrypted for that user alone. Null when it can't be
        /// read or made.
        /// </summary>
        private static string GetAutoLoginSecret()
        {
            // The key file lives under the roaming application data folder, in its own subfolder.
            string file = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "JalriRel", "autologin.key");
            try
            {
                // The secret is created only on first use; later calls reuse the same file, so
                // registration and login keep getting the same password.
                if (!File.Exists(file))
                {
                    // 32 bytes from the cryptographic generator, encrypted with DPAPI in
                    // CurrentUser scope, so only this Windows user can decrypt the file.
                    byte[] secret = new byte[32];
                    using (RandomNumberGenerator rng = RandomNumberGenerator.Create()) rng.GetBytes(secret);
                    Directory.CreateDirectory(Path.GetDirectoryName(file));
                    File.WriteAllBytes(file, ProtectedData.Protect(secret, null, DataProtectionScope.CurrentUser));
                }
                // BitConverter gives "3F-A0-..."; removing the dashes leaves 64 uppercase hex
                // characters for the 32 bytes.
                return BitConverter.ToString(ProtectedData.Unprotect(File.ReadAllBytes(file), null, DataProtectionScope.CurrentUser)).Replace("-", string.Empty);
            }
            catch
            {
                // A file that cannot be read or decrypted, for example one copied from another
                // user, yields null, which turns auto-login off in ProcessConfig.
                return null;
            }
        }
        #endregion

        /// <summary>
        /// Chooses the background from URI, sets the VideoBackground and DropShaddows flags, then
        /// copies the result onto the Chat window when one exists. Any exception is swallowed,
        /// leaving the earlier background in place.
        /// </summary>
        public void SetBackground(string URI)
        {
            try
            {
                // "USER" in any case looks in the working directory for background.wmv, then
                // background.jpg, then background.png, and uses the first one found. If none
                // exists, the background is left unchanged.
                if (URI.ToUpper() == "USER")
                {
                    mediaElement1.Source = new Uri(Environment.CurrentDirectory + "\\background.wmv", UriKind.Absolute);
                    if (File.Exists(mediaElement1.Source.LocalPath))
                    {
                        mediaElement1.Visibility = Visibility.Visible;
                        VideoBackground = true;
                        DropShaddows = true;
                        if (chat != null) chat.ShowShaddows(true);
                    }
                    else if (File.Exists(Environment.CurrentDirectory + "\\background.jpg"))
                    {
                        grid.Background = new ImageBrush(new BitmapImage(new Uri(Environment.CurrentDirectory + "\\background.jpg", UriKind.Absolute)));
                        mediaElement1.Visibility = Visibility.Hidden;
                        DropShaddows = true;
                        VideoBackground = false;
                        if (chat != null) chat.ShowShaddows(true);
                    }
                    else if (File.Exists(Environment.CurrentDirectory + "\\background.png"))
                    {
                        grid.Background = new ImageBrush(new BitmapImage(new Uri(Environment.CurrentDirectory + "\\background.png", UriKind.Absolute)));
                        mediaElement1.Visibility = Visibility.Hidden;
                        DropShaddows = true;
                        VideoBackground = false;
                        if (chat != null) chat.ShowShaddows(true);
                    }
                }
                else if (URI.ToUpper().StartsWith("HTTP://"))
                {
                    // The image is fetched off the UI thread. loadHTTPIamge hands the decoded
                    // picture back through the dispatcher, so this method returns before the
                    // background changes.
                    ThreadPool.QueueUserWorkItem(new WaitCallback(loadHTTPIamge));

                    Thread Thr = new Thread(new ParameterizedThreadStart(loadHTTPIamge));
                    Thr.Start(URI);
                    mediaElement1.Visibility = Visibility.Hidden;
                    VideoBackground = false;
                }
                else if (!URI.ToUpper().StartsWith("HTTP://") && File.Exists(URI) && URI.ToUpper().EndsWith(".WMV")
                        | URI.ToUpper().EndsWith(".AVI") | URI.ToUpper().EndsWith(".MPG") | URI.ToUpper().EndsWith(".MPEG"))
                {

                    // A local video plays in mediaElement1 and loops through
                    // mediaElement1_MediaEnded; labels and chat get shadows so text stays readable
                    // over it.
                    mediaElement1.Source = new Uri(URI, UriKind.RelativeOrAbsolute);
                    mediaElement1.Visibility = Visibility.Visible;
                    VideoBackground = true;
                    DropShaddows = true;
                    if (chat != null) chat.ShowShaddows(true);
                }
                else if (!URI.ToUpper().StartsWith("HTTP://") & !File.Exists(URI))
                {
                    // When the value names neither a web address nor an existing file, a built-in
                    // line texture is tiled in 52 by 52 unit cells. Shadows and any chat video are
                    // then switched off.
                    ImageBrush BG = new ImageBrush();
                    BG.ImageSource = new BitmapImage(new Uri("pack://application:,,,/Images/LinesTexture3.png"));
                    BG.ViewportUnits = BrushMappingMode.Absolute;
                    BG.TileMode = TileMode.Tile;
                    BG.Viewport = new Rect(0, 0, 52, 52);
                    grid.Background = BG;
                    DropShaddows = false;
                    VideoBackground = false;
                    mediaElement1.Visibility = Visibility.Hidden;
                    if (chat != null)
                    {
                        chat.Background = null;
                        chat.DropShaddows = false;
                        chat.ShowShaddows(false);
                        chat.mediaElement1.Visibility = Visibility.Hidden;
                        chat.mediaElement1.Source = null;
                        chat.mediaElement1.Stop();
                    }
                }
                // The same copying MakeNewChat does, so a background change made after login also
                // reaches the open chat window.
                if (chat != null)
                {
                    chat.mediaElement1.Visibility = this.mediaElement1.Visibility;
                    chat.mediaElement1.Source = this.mediaElement1.Source;
                    chat.Background = this.grid.Background;

                    if (this.VideoBackground)
                    {
                        chat.mnuVideo.Visibility = System.Windows.Visibility.Visible;
                        chat.sepvid.Visibility = System.Windows.Visibility.Visible;
                    }
                    else
                    {
                        chat.mnuVideo.Visibility = System.Windows.Visibility.Hidden;
                        chat.sepvid.Visibility = System.Windows.Visibility.Hidden;
                    }

                    chat.VideoBackround = this.VideoBackground;
                    chat.DropShaddows = this.DropShaddows;
                }
            }
            catch { }
        }
        /// <summary>
        /// Runs on a worker thread with the URL as its state. The decoder is chosen by file
        /// extension.
        /// </summary>
        private void loadHTTPIamge(object URI)
        {
            try
            {
                string URL = (string)URI;
                ImageSource source = null;
                if (URL.ToLower().EndsWith(".jpg") | URL.ToLower().EndsWith(".jpeg"))
                {
                    // OnLoad makes the decoder read all pixels now rather than on first draw.
                    // Freeze lets the frame built on this thread be used by the UI thread.
                    var Image = new JpegBitmapDecoder(new Uri(URL), BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad);
                    Image.Frames[0].Freeze();
                    source = Image.Frames[0];
                }
                else if (URL.ToLower().EndsWith(".png"))
                {
                    var Image = new PngBitmapDecoder(new Uri(URL), BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad);
                    Image.Frames[0].Freeze();
                    source = Image.Frames[0];
                }
                else if (URL.ToLower().EndsWith(".bmp"))
                {
                    var Image = new BmpBitmapDecoder(new Uri(URL), BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad);
                    Image.Frames[0].Freeze();
                    source = Image.Frames[0];
                }
                else if (URL.ToLower().EndsWith(".gif"))
                {
                    var Image = new GifBitmapDecoder(new Uri(URL), BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad);
                    Image.Frames[0].Freeze();
                    source = Image.Frames[0];
                }
                else if (URL.ToLower().EndsWith(".tif"))
                {
                    var Image = new TiffBitmapDecoder(new Uri(URL), BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad);
                    Image.Frames[0].Freeze();
                    source = Image.Frames[0];
                }
                // Any other kind of picture leaves no source to show.
                if (source != null) this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Send, new Action<ImageSource>(SetImage), source);

            }
            catch { }
        }
        /// <summary>
        /// Runs on the UI thread through Dispatcher.Invoke. Each tile is sized to the picture's own
        /// width and height, so it is drawn at its natural size and repeated across the grid.
        /// </summary>
        public void SetImage(ImageSource source)
        {
            ImageBrush BG = new ImageBrush(source);
            BG.TileMode = System.Windows.Media.TileMode.Tile;
            BG.Stretch = System.Windows.Media.Stretch.Fill;
            BG.ViewportUnits = BrushMappingMode.Absolute;
            BG.Viewport = new Rect(0, 0, source.Width, source.Height);
            grid.Background = BG;
            if (chat != null) chat.Background = BG;

            if (chat != null) chat.ShowShaddows(true);

            DropShaddows = true;
        }
        #region Login
        private void btnLogin_Click(object sender, RoutedEventArgs e)
        {
            DoLogin();
        }
        /// <summary>
        /// Builds the chat window with this window's background, video menu state, shadows, icon
        /// and language list. It also stores the chat on ToolBox.chat and in the chat field so that
        /// later SetBackground calls update it.
        /// </summary>
        public Chat MakeNewChat()
        {
            chat = new Chat();
            chat.mediaElement1.Visibility = this.mediaElement1.Visibility;
            chat.mediaElement1.Source = this.mediaElement1.Source;
            chat.Background = this.grid.Background;

            if (this.VideoBackground)
            {
                chat.mnuVideo.Visibility = System.Windows.Visibility.Visible;
                chat.sepvid.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                chat.mnuVideo.Visibility = System.Windows.Visibility.Hidden;
                chat.sepvid.Visibility = System.Windows.Visibility.Hidden;
            }

            chat.VideoBackround = this.VideoBackground;
            chat.DropShaddows = this.DropShaddows;

            // An empty language string still splits into one empty entry, so AvailableLanguages is
            // never an empty array.
            chat.AvailableLanguages = AvailableLangs.Split('║');
            chat.Icon = this.Icon;
            chat.userManager.Icon = this.Icon;
            chat.serverSettings.Icon = this.Icon;

            ToolBox.chat = chat;

            return chat;
        }
        /// <summary>
        /// Tries a login only when the client is available and not already logged in, so a
        /// blacklisted client or a second Enter press after success does nothing.
        /// </summary>
        public void DoLogin()
        {
            if (client.isavailable & !client.LoggedIn)
            {
                // A successful reply holds nine ░ fields: 0 "OK" or "Admin", 1 topmost, 2 flash, 3
                // sound, 4 display name, 5 language code, 6 auto-translate, 7 show original
                // language, 8 images. Example: "OK░True░False░True░Ann░FR░False░False░True".
                string[] Answer = client.Login(txtUsername.Text, txtPassword.Password).Split('░');

                if (Answer[0] == "OK" | Answer[0] == "Admin")
                {
                    // The login window is hidden, not closed, because closing it runs
                    // Window_Closed, which ends the process.
                    this.Hide();
                    chat = MakeNewChat();
                    client.LoggedIn = true;
                    mediaElement1.Stop();
                    client.Username = txtUsername.Text;
                    client.Start();
                    client.chat = chat;
                    chat.btnTopMost.IsChecked = bool.Parse(Answer[1]);
                    chat.btnFlash.IsChecked = bool.Parse(Answer[2]);
                    chat.btnSound.IsChecked = bool.Parse(Answer[3]);
                    client.DisplayName = Answer[4]; chat.Topmost = bool.Parse(Answer[1]);
                    chat.FlashEnabled = bool.Parse(Answer[2]);
                    chat.SoundEnabled = bool.Parse(Answer[3]);
                    chat.ImagesEnabled = bool.Parse(Answer[8]);
                    chat.MyLanguage = Answer[5];
                    chat.btnAutoTranslate.IsChecked = bool.Parse(Answer[6]);
                    chat.btnShowOriginalLang.IsChecked = bool.Parse(Answer[7]);
                    chat.btnShowImages.IsChecked = bool.Parse(Answer[8]);
                    chat.MsgStack.Children.Clear();
                    chat.Client = client;
                    chat.Show();
                    chat.login = this;
                    chat.tabControl1.SelectedItem = chat.tabItem1;
                    chat.txtMsg.Focus();
                    chat.txtMsg.Clear();

                    // Only an "Admin" reply shows the admin menu and auto-close box. Any other
                    // accepted reply hides them, since the chat window may be reused across
                    // logins.
                    if (Answer[0] == "Admin")
                    {
                        chat.mnuAdmin.Visibility = Visibility.Visible;
                        chat.chkAutoClose.Visibility = Visibility.Visible;
                        chat.Admin = true;
                    }
                    else
                    {
                        chat.mnuAdmin.Visibility = Visibility.Collapsed;
                        chat.chkAutoClose.Visibility = Visibility.Hidden;
                        chat.Admin = false;
                    }

                    // With translation off on the server, the language controls are hidden and the
                    // properties panel shrinks from 245 to 217 units, removing the 28 units used
                    // by the language row.
                    if (TranslationAvailable == false)
                    {
                        chat.btnAutoTranslate.IsChecked = false;
                        chat.mnuLanguages.Visibility = Visibility.Hidden;
                        chat.TranslationAvailable = false;
                        chat.LangSep.Visibility = Visibility.Hidden;
                        chat.cmbPropLanguages.Visibility = Visibility.Hidden;
                        chat.lblPropLanguages.Visibility = Visibility.Hidden;
                        chat.Properties.Height = 217;
                    }
                    else
                    {
                        chat.mnuLanguages.Visibility = Visibility.Visible;
                        chat.LangSep.Visibility = Visibility.Visible;
                        chat.TranslationAvailable = true;
                        chat.cmbPropLanguages.Visibility = Visibility.Visible;
                        chat.lblPropLanguages.Visibility = Visibility.Visible;
                        chat.Properties.Height = 245;
                    }

                    // Unchecks every language item, then checks the one whose name after
                    // "btnLanguage" matches the reply's code in any case. For example,
                    // btnLanguageFR matches "fr".
                    foreach (MenuItem item in chat.btnLanguages.Items)
                    {
                        if (item.Name.Contains("btnLanguage"))
                            item.IsChecked = false;

                        if (item.Name.Replace("btnLanguage", string.Empty).ToUpper() == Answer[5].ToUpper())
                            item.IsChecked = true;
                    }

                    // The menu item for the user's language carries "RTL" in its Tag for
                    // right-to-left languages, which right-aligns the message box.
                    if (ToolBox.GetMenuItemFromLangCode(chat.MyLanguage.ToUpper()).Tag.ToString() == "RTL")
                        chat.txtMsg.TextAlignment = TextAlignment.Right;
                    else
                        chat.txtMsg.TextAlignment = TextAlignment.Left;

                    chat.Title = ServerName + " | " + client.Username;
                    chat.lblTitle.Text = ServerName + " | " + client.Username;

                    ToolBox.CenterWindowOnScreen(this);

                }
                else if (Answer[0] == "BlackListed")
                {
                    Blacklist();
                }
                else
                {
                    // Split always returns at least one element, so any other reply text is shown
                    // as the error and the password box is cleared for a new try.
                    if (Answer.Length != 0)
                    {
                        txtErr.Foreground = new SolidColorBrush(Color.FromArgb(255, 255, 157, 0));
                        ShowMessage(Answer[0]);
                    }
                    txtPassword.Password = string.Empty;
                }
            }
        }
        #endregion
        #region Events
        /// <summary>
        /// Ends the whole process, including an open chat window, whenever this window closes.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            Environment.Exit(0);
        }
        private void txtUsername_TextChanged(object sender, TextChangedEventArgs e)
        {
        }

        /// <summary>
        /// Any key in either text box fades out a showing message. Return in the username box moves
        /// focus to the password box.
        /// </summary>
        private void txtUsername_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            fade(false);
            if (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.Return))
            {
                txtPassword.Focus();
            }
        }

        private void txtPassword_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            fade(false);
            // While the message panel is visible, Return only starts its fade-out. The panel is
            // hidden only when the fade completes, so a second Return is needed to log in.
            if (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.Return)
                & CanvasErr.Visibility != Visibility.Visible)
            {
                DoLogin();
            }
        }
        /// <summary>
        /// The Register window gets the shared client, the EULA and this window's background. It is
        /// also given this window so it can return to it.
        /// </summary>
        private void btnRegister_Click(object sender, RoutedEventArgs e)
        {
            Register regfrm = new Register();
            regfrm.Title = ServerName + " Registration";
            regfrm.lblTitle.Text = ServerName;
            regfrm.client = client;
            regfrm.loginfrm = this;
            regfrm.txtEULA.Text = EULA;

            regfrm.Show();
            regfrm.mediaElement1.Source = mediaElement1.Source;
            regfrm.grid.Background = this.grid.Background;
            this.Hide();
        }
        #endregion
        /// <summary>
        /// Shows Message on the overlay and then moves focus to the password box. ReAnimate true
        /// fades the panel in and blurs the form; false sets the text but runs the fade-out
        /// instead.
        /// </summary>
        public void ShowMessage(string Message, bool ReAnimate = true)
        {
            // Only the exact text "Access Denied" offers the reset button, and then only if the
            // server allowed it in its config.
            if (Message == "Access Denied")
            {
                btnResetPassword.Visibility = ressetpasswordbtn;
            }
            else
            {
                btnResetPassword.Visibility = Visibility.Hidden;
            }
            CanvasErr.Visibility = Visibility.Visible;
            txtErr.Text = Message;
            fade(ReAnimate);
            txtPassword.Focus();
        }

        // start an animation for a visible/invisible transition
        // if fadein is false then fade out
        private void fade(bool IN, bool blur = true)
        {
            // Stored for storyboard_Completed, which runs after the 150 ms opacity animation and
            // hides the panel when this was a fade-out.
            fadein = IN;
            if (blur) SetMask(IN);
            Storyboard storyboard = new Storyboard();
            TimeSpan duration = new TimeSpan(0, 0, 0, 0, 150);

            DoubleAnimation fadeimation = new DoubleAnimation();
            storyboard.Completed += storyboard_Completed;

            // if fadein is true, fade in; otherwise, fade out
            if (IN)
            {
                fadeimation.From = 0.0;
                fadeimation.To = 1.0;
            }
            else
            {
                fadeimation.From = 1.0;
                fadeimation.To = 0.0;
            }

            // configure the animation to target the proper object for the
            // correct duration, and we're done
            fadeimation.Duration = new Duration(duration);
            Storyboard.SetTargetName(fadeimation, CanvasErr.Name);
            Storyboard.SetTargetProperty(fadeimation,
                new PropertyPath(UIElement.OpacityProperty));
            storyboard.Children.Add(fadeimation);

            // begin the animation
            storyboard.Begin(this);
        }

        #region Apply blur effect to controls
        /// <summary>
        /// Puts a new BlurEffect on the form controls and animates its radius from 0 to 5 when
        /// turning on, or 5 to 0 when turning off. When the state doesn't change, From and To stay
        /// unset and the radius stays at 0.
        /// </summary>
        private void SetMask(bool MaskOn)
        {
            Storyboard storyboard = new Storyboard();

            DoubleAnimation fadeimation = new DoubleAnimation();
            storyboard.Completed += storyboard_Completed;

            BlurEffect b = new BlurEffect();
            // The storyboard finds its target by name, so the effect is registered in the window's
            // name scope for Begin. It is unregistered right after, because registering a name
            // already in use throws on the next call.
            this.RegisterName("blurEffect", b);
            b.Radius = 0;

            //add effects
            btnLogin.Effect = b;
            // Assigning the blur replaces the drop shadow on label1 to label3.
            // storyboard_Completed puts the shadow back once the mask is off.
            btnRegister.Effect = b;
            txtPassword.Effect = b;
            txtUsername.Effect = b;
            label1.Effect = b;
            label2.Effect = b;
            label3.Effect = b;
            mediaElement1.Effect = b;

            if (MaskOn & !maskon)
            {
                fadeimation.From = 0;
                fadeimation.To = 5;
            }
            else if (!MaskOn & maskon)
            {
                fadeimation.From = 5;
                fadeimation.To = 0;
            }

            fadeimation.Duration = new Duration(TimeSpan.FromSeconds(0.2));

            Storyboard.SetTargetName(fadeimation, "blurEffect");
            Storyboard.SetTargetProperty(fadeimation,
                new PropertyPath(System.Windows.Media.Effects.BlurEffect.RadiusProperty));
            storyboard.Children.Add(fadeimation);
            storyboard.Begin(this);
            this.UnregisterName("blurEffect");

            // Recorded after the animation starts, so the next call can compare against it.
            maskon = MaskOn;
        }
        #endregion
        /// <summary>
        /// Handles completion of both the fade and the blur storyboards, so it may run twice per
        /// fade. Hiding the panel and resetting the shadows are both harmless to repeat.
        /// </summary>
        void storyboard_Completed(object sender, EventArgs e)
        {
            if (!fadein)
            {
                CanvasErr.Visibility = System.Windows.Visibility.Hidden;
            }

            // Shadows come back only when the background calls for them and the blur is off, since
            // the blur took their place as the label effect.
            if (DropShaddows & !maskon)
            {
                label1.Effect = dropShaddow;
                label2.Effect = dropShaddow;
                label3.Effect = dropShaddow;
            }
        }
        private void btnErrOK_Click(object sender, RoutedEventArgs e)
        {
            fade(false);
        }
        private void txtErr_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            fade(false);
        }
        #region Window Drag
        private void rectangle1_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (e.ChangedButton == System.Windows.Input.MouseButton.Left)
            {
                System.Windows.Application.Current.Windows[2].DragMove();
            }
        }
        private void label1_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (e.ChangedButton == System.Windows.Input.MouseButton.Left)
            {
                System.Windows.Application.Current.Windows[2].DragMove();
            }
        }
        private void Window_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
        }
        private void CanvasErr_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (e.ChangedButton == System.Windows.Input.MouseButton.Left)
            {
                System.Windows.Application.Current.Windows[2].DragMove();
            }
        }
        #endregion
        #region Close / Min / Max
        private void Min_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (e.ChangedButton == System.Windows.Input.MouseButton.Left)
            {
                this.WindowState = System.Windows.WindowState.Minimized;
            }
        }
        /// <summary>
        /// Shuts down the application; Window_Closed then also ends the process.
        /// </summary>
        private void quit_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (e.ChangedButton == System.Windows.Input.MouseButton.Left)
            {
                System.Windows.Application.Current.Shutdown();
            }
        }
        #endregion

        /// <summary>
        /// Rewinds and replays when the video ends, so the background video loops.
        /// </summary>
        private void mediaElement1_MediaEnded(object sender, RoutedEventArgs e)
        {
            mediaElement1.Position = TimeSpan.Zero;
            mediaElement1.Play();
        }

        /// <summary>
        /// Shows the string returned by ResetPassword, without any change, in the message text.
        /// </summary>
        private void btnResetPassword_Click(object sender, RoutedEventArgs e)
        {
            txtErr.Text = "Please wait...";
            Thread.Sleep(100);
            txtErr.Text = client.ResetPassword(txtUsername.Text);
            txtUsername.Focus();
        }

        private void button1_Click(object sender, RoutedEventArgs e)
        {
            MessageBox.Show("hello");
        }

        /// <summary>
        /// A left-button press anywhere on the window drags it.
        /// </summary>
        private void Window_MouseDown_1(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (e.ChangedButton == System.Windows.Input.MouseButton.Left)
                this.DragMove();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void btnMinimize_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }
    }
}
