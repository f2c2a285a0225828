/*
 * Renders one chat message as a WPF control. The text is split into lines and words, which become
 * plain runs, hyperlinks, e-mail links, emoticon images and, on a background thread, picture
 * thumbnails; an optional translation is shown below the original. The chat field must be assigned
 * before Username, OriginalLanguage, TranslatedMessage and Build, because their code reads it.
 * Build also needs the control already placed as the last child of a StackPanel. Masking,
 * translation and translate-ignore requests leave as command strings through chat.Client.SendCmd,
 * while the mask flags and TranslatedMessage change the display locally. Focus handlers pause and
 * resume auto-scroll, and Dispose detaches handlers and drops references.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Diagnostics;
using System.Windows.Media.Effects;
using System.Windows.Media.Animation;
using System.ComponentModel;
using System.Windows.Threading;
using System.Threading;
using Client;

namespace JalriRel
{
    /// <summary>
    /// Interaction logic for msg.xaml
    /// </summary>
    public partial class msg : UserControl, IDisposable
    {
        /// <summary>
        /// Hides the inherited Height with a plain CLR property, so assigning it leaves the layout
        /// height alone; Grow animates the dependency property HeightProperty instead.
        /// </summary>
        [TypeConverter(typeof(LengthConverter))]
        [Localizability(LocalizationCategory.None, Readability = Readability.Unreadable)]
        public new double Height { get; set; }
        #region Class Variables

        /// <summary>
        /// The ContextMenu that will be displayed on the message's textbox.
        /// </summary>
        public ContextMenu menu;

        /// <summary>
        /// The MenuItem on the ContextMenu of a message that will toggle the IgnoreList for the current language for that message.
        /// </summary>
        public MenuItem btnTranslateIgnore;

        /// <summary>
        /// The MenuItem on the ContextMenu of a message that will mask/unmask that message.
        /// </summary>
        public MenuItem btnMask;

        /// <summary>
        /// The MenuItem on the ContextMenu of a message that will copy to the message to the Clipboard.
        /// </summary>
        public MenuItem btnCopyOriginal;

        /// <summary>
        /// The MenuItem on the ContextMenu of a message that will copy the translated message to the Clipboard.
        /// </summary>
        public MenuItem btnCopyTranslation;

        /// <summary>
        /// The MenuItem on the ContextMenu of a message that will copy the current Selection of test to the Clipboard.
        /// </summary>
        public MenuItem btnCopySelection;

        /// <summary>
        /// The MenuItem on the ContextMenu of a message that will display the Translate translate button.
        /// </summary>
        public MenuItem btnTranslate;

        /// <summary>
        /// The MenuItem on the ContextMenu of a message that will display the current translation of a message.
        /// </summary>
        public MenuItem btnShowOriginal;

        /// <summary>
        /// The main chat class.
        /// </summary>
        public Chat chat;

        /// <summary>
        /// The Room that the message was written in.
        /// </summary>
        private Room _room;

        /// <summary>
        /// The Username of the author of the message.
        /// </summary>
        private string _DispalyName;
        /// <summary>
        /// Compared case-insensitively, through ToUpper, with chat.Client.Username to tell the
        /// viewer's own messages apart; DispalyName is the text shown in lblName and the key Build
        /// uses to hide repeated names.
        /// </summary>
        private string _Username;

        /// <summary>
        /// The message ID of the current message.
        /// </summary>
        private int _MessageID;

        /// <summary>
        /// The current message 
        /// </summary>
        private string _Message;

        /// <summary>
        /// The language that the message was written in
        /// </summary>
        private string _OriginalLanguage;

        /// <summary>
        /// The Language Code of the original message.
        /// </summary>
        private string _OriginalLangCode;


        /// <summary>
        /// The translation of the current message
        /// </summary>
        private string _TranslatedMessage;

        /// <summary>
        /// Flag that is set to true if the message is a server message.
        /// </summary>
        private bool _ServerMsg;

        /// <summary>
        /// Flag that is set to true if the timestamp is to be displayed for the message.
        /// </summary>
        private bool _ShowTime;

        /// <summary>
        /// Flag that is set to true if the current message uses a dropshaddow effect on the text.
        /// </summary>
        private bool _ShowShaddows;

        /// <summary>
        /// Flag that is set to true is the message is masked.
        /// </summary>
        private bool _MaskMessage;

        /// <summary>
        /// Flag that is set to true is the message is masked by an administrator.
        /// </summary>
        private bool _MaskedByAdmin;

        /// <summary>
        /// Flag that is set to true is the current message's DispalyName is to be displayed above the message.
        /// </summary>
        private bool _ShowName;

        /// <summary>
        /// The background colour ofate the message.
        /// </summary>
        private System.Windows.Media.Color _BackColour;

        /// <summary>
        /// The foreground colour of the message.
        /// </summary>
        private System.Windows.Media.Color _ForeColour;

        /// <summary>
        /// Object that is used to watch for changes to the messages ActualWidth
        /// </summary>
        private DependencyPropertyDescriptor descriptor = DependencyPropertyDescriptor.FromProperty(ActualWidthProperty,
                    typeof(Label));

        /// <summary>
        /// The dropshaddow effect that is to be used if the current message has dropshaddows.
        /// </summary>
        private DropShadowEffect dropShaddow = new DropShadowEffect();

        /// <summary>
        /// Flag that is set to true is the message has already been translated.
        /// </summary>
        public bool IsTranslated = false;
        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the msg class.
        /// </summary>
        public msg()
        {
            InitializeComponent();
            // The watch fires on lblName's first ActualWidth change, which comes with its first
            // layout pass, so the grow or fade animation starts once the name has been measured.
            // The descriptor was taken for ActualWidth as registered on Label and is attached to
            // lblName here.
            if (descriptor != null) descriptor.AddValueChanged(lblName, ActualWidth_ValueChanged);

            // Stores into the hiding Height property declared above, not into the layout height.
            Height = 500;
            // The tooltip carries the date at construction time, while Build later sets the
            // visible HH:mm time.
            lblTimeStamp.ToolTip = DateTime.Now.ToLongDateString();
            // The menu and its items come from the control's resources. Items join the menu only
            // when a non-null room is assigned, but these references are used throughout, because
            // TranslatedMessage, Build and the click handlers change their Visibility, Header and
            // IsEnabled.
            menu = (ContextMenu)Resources["Menu"];
            btnTranslateIgnore = (MenuItem)Resources["btnTranslateIgnore"];
            btnMask = (MenuItem)Resources["btnMask"];
            btnCopyOriginal = (MenuItem)Resources["btnCopyOriginal"];
            btnCopyTranslation = (MenuItem)Resources["btnCopyTranslation"];
            btnCopySelection = (MenuItem)Resources["btnCopySelection"];
            btnTranslate = (MenuItem)Resources["btnTranslate"];
            btnShowOriginal = (MenuItem)Resources["btnShowOriginal"];
        }

        /// <summary>
        /// Runs once: Grow animates the new message in, and the handler then unregisters itself, so
        /// later width changes, such as from resizing the window, don't replay the animation.
        /// </summary>
        private void ActualWidth_ValueChanged(object sender, EventArgs a_e)
        {
            Grow();
            descriptor.RemoveValueChanged(lblName, ActualWidth_ValueChanged);            
        }
        /// <summary>
        /// Applys/Removes the dropshaddowing effect to the message.
        /// </summary>
        /// <param name="Shaddows">True to Apply, False to Remove</param>
        public void ApplyShaddows(bool Shaddows)
        {
            // One DropShadowEffect instance is shared by all four text elements and by
            // storyboard_Completed, so these settings apply everywhere it is attached: a one-unit
            // offset at 330 degrees, black at half opacity, with a blur radius of 2.5.
            dropShaddow.ShadowDepth = 1;
            dropShaddow.Direction = 330;
            dropShaddow.Color = Colors.Black;
            dropShaddow.Opacity = 0.5;
            dropShaddow.BlurRadius = 2.5;
            // True attaches the shared effect. False clears Effect on all four elements, which
            // also removes any blur that SetMask put on txtMsg and txtTranslation.
            if (Shaddows)
            {
                lblName.Effect = dropShaddow;
                lblTimeStamp.Effect = dropShaddow;
                txtMsg.Effect = dropShaddow;
                txtTranslation.Effect = dropShaddow;
            }
            else
            {
                lblName.Effect = null;
                lblTimeStamp.Effect = null;
                txtMsg.Effect = null;
                txtTranslation.Effect = null;
            }
        }
        #endregion

        #region Public Visible Variables

        /// <summary>
        /// Assigning a non-null room fills the context menu. Rooms opened from a file get only the
        /// copy and show-original entries. Live rooms also get mask, translate and
        /// translate-ignore, the entries that send commands through chat.Client. Assigning null
        /// only clears the field and leaves any added items in place.
        /// </summary>
        public Room room
        {
            get { return _room; }
            set
            {
                _room = value;
                if (value != null)
                {
                    if (value.OpenedFromFile)
                    {
                        menu.Items.Add(btnCopyOriginal);
                        menu.Items.Add(btnCopyTranslation);
                        menu.Items.Add(btnCopySelection);
                        menu.Items.Add(btnShowOriginal);
                    }
                    else
                    {
                        menu.Items.Add(btnMask);
                        menu.Items.Add(btnCopyOriginal);
                        menu.Items.Add(btnCopyTranslation);
                        menu.Items.Add(btnCopySelection);
                        menu.Items.Add(btnTranslate);
                        menu.Items.Add(btnShowOriginal);
                        menu.Items.Add(btnTranslateIgnore);

                    }
                }
            }
        }

        /// <summary>
        /// Gets and sets the message's author username.
        /// </summary>
        public string DispalyName
        {
            // Plain storage: Build copies it into lblName, so a change made after Build shows only
            // after RefreshMsg.
            get { return _DispalyName; }
            set { _DispalyName = value; }
        }
        public string Username
        {
            get { return _Username; }
            set
            {
                // The setter reads chat and chat.Client, so chat must be set first, and value must
                // not be null because of ToUpper. Alignment turns right when the message is the
                // viewer's own and the viewer's language item has the Tag "RTL", or when the
                // author is a known participant whose language item has that Tag. No branch here
                // sets it back to left.
                _Username = value;
                if (value.ToUpper() == chat.Client.Username.ToUpper() && ToolBox.GetMenuItemFromLangCode(chat.MyLanguage).Tag.ToString() == "RTL")
                {
                    FD.TextAlignment = TextAlignment.Right;
                }
                else if (ToolBox.GetParticipantFromUsername(value) != null && ToolBox.GetMenuItemFromLangCode(ToolBox.GetParticipantFromUsername(value).Language).Tag.ToString() == "RTL")
                {
                    FD.TextAlignment = TextAlignment.Right;
                }
                // Own names get the ordinary arrow cursor, since both name-click handlers do
                // nothing for the viewer's own messages.
                if (value.ToUpper() == chat.Client.Username.ToUpper())
                {
                    lblName.Cursor = System.Windows.Input.Cursors.Arrow;
                }
            }
        }

        /// <summary>
        /// Gets and sets the message's ID
        /// </summary>
        public int MessageID
        {
            // Zero counts as having no server id: MaskCMD, TranslateMe and the translate-ignore
            // click send nothing when MessageID is 0.
            get { return _MessageID; }
            set { _MessageID = value; }
        }

        /// <summary>
        /// Gets and sets the message to be displayed.
        /// </summary>
        public string Message
        {
            // Raw text that Build parses into FD and TranslateMe sends. Setting it doesn't redraw
            // anything; RefreshMsg does.
            get { return _Message; }
            set { _Message = value; }
        }

        /// <summary>
        /// Gets and sets the language of the current message
        /// </summary>
        public string OriginalLanguage
        {
            get { return _OriginalLanguage; }
            set
            {
                // Reads chat.btnLanguages below, so chat must be set before this property.
                _OriginalLanguage = value;
                lblT.ToolTip = "Translated from " + value;

                // When an item named "btnLanguage" followed by the value exists, the property is
                // assigned again with that item's header. That reruns this setter, so the field
                // and the "Translated from" tooltip end up holding the header rather than the
                // value passed in.
                foreach (MenuItem mnu in chat.btnLanguages.Items)
                {
                    if (mnu.Name == ("btnLanguage" + value))
                    {
                        OriginalLanguage = mnu.Header.ToString();
                    }
                }
            }
        }

        /// <summary>
        /// Gets and sets the language code of the current message
        /// </summary>
        public string OriginalLangCode
        {
            get { return _OriginalLangCode; }
            set
            {
                // Also used for the flag image path in ShowOriginalTranslation and for the
                // original's alignment in TranslatedMessage. For a code whose item has the Tag
                // "RTL", FD must already have a first block, so Build's paragraph has to be in
                // place before such a code is assigned.
                _OriginalLangCode = value;
                if (ToolBox.GetMenuItemFromLangCode(value).Tag.ToString() == "RTL")
                {
                    FD.Blocks.FirstBlock.TextAlignment = TextAlignment.Right;
                }
            }
        }

        /// <summary>
        /// Sets and gets the transaltion of the current message.
        /// </summary>
        public string TranslatedMessage
        {
            get
            {
                return _TranslatedMessage;
            }
            set
            {
                // Assigning a translation switches the control into translated mode: it renders
                // the text into FDT, dims the original, swaps the menu entries and sets both
                // directions. UpdateTranslation is just a call into this setter.
                _TranslatedMessage = value;
                // Clears whatever document the translation box shows. Once FDT is installed below,
                // that document is FDT itself, so a second translation replaces the first rather
                // than appending to it.
                txtTranslation.Document.Blocks.Clear();
                FDT.Blocks.Add(GenerateParagraph(value));
                txtTranslation.Document = FDT;
                txtTranslation.Visibility = System.Windows.Visibility.Visible;
                // The original turns light gray and italic to mark it as secondary. Whether it
                // stays visible follows the chat-wide btnShowOriginalLang toggle.
                txtMsg.Foreground = new SolidColorBrush(Colors.LightGray);
                FD.FontStyle = FontStyles.Italic;
                ShowOriginalTranslation(chat.btnShowOriginalLang.IsChecked);
                IsTranslated = true;
                // Menu swap: translate hides, show-original and copy-translation appear, and the
                // copy entry is renamed so it clearly copies the original.
                btnTranslate.Visibility = System.Windows.Visibility.Collapsed;
                btnShowOriginal.Visibility = System.Windows.Visibility.Visible;
                lblT.Visibility = System.Windows.Visibility.Visible;
                btnCopyTranslation.Visibility = System.Windows.Visibility.Visible;
                btnCopyOriginal.Header = "Copy Original";

                // The original keeps its own direction: right for an original language tagged
                // "RTL", otherwise left once FD has a block.
                if (ToolBox.GetMenuItemFromLangCode(OriginalLangCode).Tag.ToString() == "RTL")
                {
                    FD.TextAlignment = TextAlignment.Right;
                }
                else if (FD.Blocks.FirstBlock != null)
                {
                    FD.TextAlignment = TextAlignment.Left;
                }

                if (room != null)
                {
                    if (Username.ToUpper() == chat.Client.Username.ToUpper() && ToolBox.GetMenuItemFromLangCode(chat.MyLanguage).Tag.ToString() == "RTL")
                    {
                        FDT.TextAlignment = TextAlignment.Right;
                    }
                    else if (ToolBox.GetParticipantFromUsername(Username) != null && ToolBox.GetMenuItemFromLangCode(ToolBox.GetParticipantFromUsername(Username).Language).Tag.ToString() == "RTL")
                    {
                        FDT.TextAlignment = TextAlignment.Right;
                    }
                }

                // The translation is in the viewer's language, so FDT's final alignment comes from
                // chat.MyLanguage: right when its item is tagged "RTL", left otherwise.
                if (ToolBox.GetMenuItemFromLangCode(chat.MyLanguage).Tag.ToString() == "RTL")
                {
                    FDT.TextAlignment = TextAlignment.Right;
                }
                else
                {
                    FDT.TextAlignment = TextAlignment.Left;
                }
              

            }
        }

        /// <summary>
        /// Toggles/Gets the value of the messages server flag.
        /// </summary>
        public bool ServerMsg
        {
            // Read by Build for the centred, tinted layout, and by Mask, which leaves server
            // messages unmasked.
            get { return _ServerMsg; }
            set
            {
                _ServerMsg = value;
            }
        }

        /// <summary>
        /// Toggles/Gets the value of the messages Show Time flag.
        /// </summary>
        public bool ShowTime
        {
            get
            {
                return _ShowTime;
            }
            set
            {
                // Only Build reads this flag, so a change made after Build takes effect on the
                // next RefreshMsg.
                _ShowTime = value;
            }
        }

        /// <summary>
        /// Toggles/Gets the value of the messages Show Shaddows flag.
        /// </summary>
        public bool ShowShaddows
        {
            get
            {
                return _ShowShaddows;
            }
            set
            {
                // Unlike ShowTime, this takes effect at once through ApplyShaddows.
                _ShowShaddows = value;
                ApplyShaddows(value);
            }
        }

        /// <summary>
        /// Toggles/Gets the value of the messages Mask flag.
        /// </summary>
        public bool MaskMessage
        {
            get
            {
                return _MaskMessage;
            }
            set
            {
                // Both mask flags call SetMask with their own new value, so whichever is assigned
                // last decides the blur. For example, unmasking in Mask assigns MaskMessage false
                // and then MaskedByAdmin false, which runs the fade-out twice.
                _MaskMessage = value;
                SetMask(value);
            }
        }

        /// <summary>
        /// Toggles/Gets the value of the messages Mask flag.
        /// </summary>
        public bool MaskedByAdmin
        {
            get
            {
                return _MaskedByAdmin;
            }
            set
            {
                // Also sent as the last field of the mask command built by MaskCMD.
                _MaskedByAdmin = value;
                SetMask(value);
            }
        }


        /// <summary>
        /// Toggles/Gets the value of the messages ShowName flag.
        /// </summary>
        public bool ShowName
        {
            get
            {
                return _ShowName;
            }
            set
            {
                // Only Build reads this flag; Build can still hide a shown name when the previous
                // message has the same display name.
                _ShowName = value;
            }
        }

        /// <summary>
        /// Gets/Sets the background colour of the message.
        /// </summary>
        public System.Windows.Media.Color BackColour
        {
            get
            {
                return _BackColour;
            }
            set
            {
                // A colour with alpha 0, which the default Color value has, counts as unset. Build
                // then leaves the background alone, or uses its own tint for server messages.
                _BackColour = value;
            }
        }

        /// <summary>
        /// Gets/Sets the foreground colour of the message.
        /// </summary>
        public System.Windows.Media.Color ForeColour
        {
            get
            {
                return _ForeColour;
            }
            set
            {
                // With alpha 0, Build leaves txtMsg's foreground as it is.
                _ForeColour = value;
            }
        }
        #endregion

        #region Public Functions

        /// <summary>
        /// Prepares the message for display.
        /// </summary>
        public void Build()
        {
            // Create the new FlowDocument and add the message inside.
            ShowShaddows = chat.DropShaddows;

            // Reads chat and Username, so both must be set. The viewer's own name is drawn in sky
            // blue.
            if (chat.Client.Username.ToUpper() == Username.ToUpper())
            {
                lblName.Foreground = new SolidColorBrush(Colors.SkyBlue);
            }

            // The time shown is when Build runs, not when the message was written, so RefreshMsg
            // restamps it.
            lblTimeStamp.Content = DateTime.Now.ToString("HH:mm");

            lblName.Text = DispalyName;
            Paragraph msgPara = GenerateParagraph(Message);

            // Build appends to FD without clearing it, so a second Build without RefreshMsg's
            // clear would show the text twice.
            FD.Blocks.Add(msgPara);

            // Remove any controls that are to be hidden.
            if (!ShowTime)
            {
                // Collapsed removes the element from layout entirely, so no empty space is left
                // behind.
                lblTimeStamp.Visibility = System.Windows.Visibility.Collapsed;
            }

            if (!ShowName)
            {
                lblName.Visibility = System.Windows.Visibility.Collapsed;
            }

            // Change the Background/Foreground to the colours specified.

            if (BackColour.A != 0)
            {
                Background = new SolidColorBrush(BackColour);
            }
            if (ForeColour.A != 0)
            {
                txtMsg.Foreground = new SolidColorBrush(ForeColour);
            }

            // Apply Server Message Foratting (centered, italic, etc)
            if (ServerMsg)
            {
                // For a server message with no colour set, the tint has alpha 50 out of 255, about
                // 20 percent opacity.
                if (BackColour.A == 0)
                {
                    Background = new SolidColorBrush(Color.FromArgb(50, 100, 100, 180));
                }
                else
                {
                    Background = new SolidColorBrush(BackColour);
                }
                // Server messages drop the name, centre the text and lose the context menu.
                // rectangle1, the highlight the focus handlers show, is sized to zero, and the
                // time appears as a tooltip instead.
                lblName.Visibility = System.Windows.Visibility.Collapsed;
                msgPara.TextAlignment = TextAlignment.Center;
                txtMsg.ContextMenu = null;
                rectangle1.Height = 0;
                rectangle1.Width = 0;
                ToolTip = DateTime.Now.ToString("HH:mm");
            }

            #region Combine Messages from the same author
            // Expects this control as the last child of a StackPanel. When an earlier child
            // exists, it must be a msg, since index Count - 2 is read as the previous message.
            // Example: in three messages in a row from the same display name, only the first shows
            // the name. Hidden, unlike Collapsed, keeps the name's space, so text stays aligned.
            StackPanel stk = Parent as StackPanel;
            msg prevMsg;
            if (stk.Children.Count > 1)
            {
                prevMsg = stk.Children[stk.Children.Count - 2] as msg;
                if (prevMsg.DispalyName != String.Empty && prevMsg.DispalyName == DispalyName)
                {
                    lblName.Visibility = System.Windows.Visibility.Hidden;
                }
            }
            #endregion
            #region Translation Button Display
            // The translate entry appears only while translation is available. With auto-translate
            // checked, a request is sent right away, so every rebuild through RefreshMsg sends
            // another request.
            if (chat.TranslationAvailable)
            {
                btnTranslate.Visibility = System.Windows.Visibility.Visible;
                if (chat.btnAutoTranslate.IsChecked)
                {
                    TranslateMe();
                }
            }
            else
            {
                btnTranslate.Visibility = System.Windows.Visibility.Collapsed;
            }
            #endregion
        }

        /// <summary>
        /// Clears and rebuilds the current message.
        /// </summary>
        public void RefreshMsg()
        {
            // Exceptions while clearing FD are swallowed, and the rebuild goes ahead regardless.
            try
            {
                FD.Blocks.Clear();
            }
            catch { }
            // The stored translation is rendered again into FDT. Build then reruns every step,
            // including the timestamp, the repeated-name check and any auto-translate request.
            if (TranslatedMessage != null)
            {
                // FDT is cleared first, so a refresh shows the translation once.
                FDT.Blocks.Clear();
                FDT.Blocks.Add(GenerateParagraph(TranslatedMessage));
            }
            Build();
        }
        #endregion

        #region Private Functions

        /// <summary>
        /// Used to display links and open them in a new window.
        /// </summary>
        /// <param name="link">The link object that was clicked.</param>
        /// <param name="word">The URI of the link</param>
        private void LinkClick(Hyperlink link, string word)
        {
            // A masked message's links do nothing. Otherwise the link is recoloured as visited,
            // and the address, prefixed with "mailto:" for e-mail, goes to Process.Start, which
            // opens it with the system's handler.
            if (!MaskMessage)
            {
                link.Foreground = new SolidColorBrush(Colors.LightSalmon);
                Process.Start(word);
            }
        }

        /// <summary>
        /// Generates the paragraph for the given message.
        /// </summary>
        /// <param name="text"></param>
        private Paragraph GenerateParagraph(string text)
        {
            // Sets the width and height of the emotocions.
            int width = 25;

            Paragraph paragraph = new Paragraph();

            // Gets the lines of the message.
            IList<string> lines = text.Split('\n');

            // Holds the current line. IndexOf on lines, which finds the first equal line, decides
            // whether it is the last one and so whether a break follows its final word.
            string line = string.Empty;
            foreach (string l in lines)
            {
                line = l;
                List<string> linksFoundInLine = new List<string>();

                // Searches out the message for possible special message objects.
                IList<string> words = line.Split(' ');


                // Strips "\r" so text with CRLF endings doesn't leave a carriage return in a
                // line's final word.
                for (int i = 0; i < words.Count; i++)
                {
                    words[i] = words[i].Replace("\r", string.Empty);
                    words[i] = words[i].Replace("\n", string.Empty);
                }

                // A word counts as the line's last when IndexOf finds it at the final index. Only
                // then is the trailing space left out and a line break possibly added.
                foreach (string word in words)
                {
                    // Handles Special Conditions.

                    // A word that only starts like an address, but is none, stays plain text.
                    if (((word.ToLower().StartsWith("http://") & word.Length > 7) | (word.ToLower().StartsWith("https://") & word.Length > 8) | (word.ToLower().StartsWith("ftp://") & word.Length > 6) | (word.ToLower().StartsWith("mms://") & word.Length > 6))
                        && Uri.TryCreate(word, UriKind.Absolute, out Uri address))
                    {
                        Hyperlink link = new Hyperlink();
                        link.IsEnabled = true;
                        link.Cursor = Cursors.Hand;
                        link.Foreground = new SolidColorBrush(Colors.LemonChiffon);

                        // The space after a mid-line link is placed inside the link's text, and a
                        // link that ends a non-final line carries the line break itself.
                        if (words.IndexOf(word) == words.Count - 1)
                        {
                            link.Inlines.Add(word);
                            if (!(lines.IndexOf(line) == lines.Count - 1))
                            {
                                link.Inlines.Add("\n");
                            }
                        }
                        else
                        {
                            link.Inlines.Add(word + " ");
                        }
                        link.NavigateUri = address;
                        // The handler captures link and word, and LinkClick checks the mask flag
                        // at click time, so masking the message later still blocks the link.
                        link.Click += (o, e) => { LinkClick(link, word); };

                        linksFoundInLine.Add(word);
                        paragraph.Inlines.Add(link);

                        // The extension test is case-sensitive, so only lower-case endings load a
                        // picture. loadHTTPIamge then replaces the link's text with the downloaded
                        // image, and the link stays its container.
                        if (chat.ImagesEnabled && (word.EndsWith(".jpg") | word.EndsWith(".jpeg") | word.EndsWith(".png") | word.EndsWith(".bmp") | word.EndsWith(".gif") | word.EndsWith(".tif")))
                        {
                            loadHTTPIamge(word, link);
                        }
                    }
                    else if (ToolBox.ValidateEmailAddress(word))
                    {
                        // An address accepted by ToolBox.ValidateEmailAddress becomes a mailto
                        // link, built the same way as a web link.
                        Hyperlink link = new Hyperlink();
                        link.IsEnabled = true;
                        link.Cursor = Cursors.Hand;
                        link.Foreground = new SolidColorBrush(Colors.LemonChiffon);

                        if (words.IndexOf(word) == words.Count - 1)
                        {
                            link.Inlines.Add(word);

                            // Add a line break to the end of the link unless this is the last line.
                            if (!(lines.IndexOf(line) == lines.Count - 1))
                            {
                                link.Inlines.Add("\n");
                            }
                        }
                        else
                        {
                            link.Inlines.Add(word + " ");
                        }
                        link.NavigateUri = new Uri("mailto:" + word);
                        link.Click += (o, e) => { LinkClick(link, "mailto:" + word); };


                        paragraph.Inlines.Add(link);

                        linksFoundInLine.Add(word);
                    }
                        // Handles Emoticons 
                        #region Emoticons
                    else if (word == ":(" | word == ":-(" | word == ")-:" | word == "):")
                    {
                        // Emoticons match only as whole words, so ":)," with a trailing comma
                        // stays plain text. Each one becomes a 25-unit-wide icon loaded from the
                        // application's resources by pack URI, with a tooltip listing the accepted
                        // spellings.
                        System.Windows.Controls.Image smiley = new System.Windows.Controls.Image();
                        smiley.Source = new BitmapImage(new Uri("pack://application:,,,/JalriRel;component/Images/Emoticons/sad.ico"));
                        smiley.Width = width;
                        smiley.ToolTip = "Sad :(, ):, :-(, )-:";
                        paragraph.Inlines.Add(smiley);
                        // No space follows an emoticon; a break is added only when it ends a line
                        // other than the last. So "hi :) there" shows "hi ", the image, and then
                        // "there" directly after it.
                        if (words.IndexOf(word) == words.Count - 1 & !(lines.IndexOf(line) == lines.Count - 1))
                        {
                            paragraph.Inlines.Add("\n");
                        }
                        linksFoundInLine.Add(word);
                    }
                    else if (word == ":)" | word == ":-)" | word == "(-:" | word == "(:")
                    {
                        System.Windows.Controls.Image smiley = new System.Windows.Controls.Image();
                        smiley.Source = new BitmapImage(new Uri("pack://application:,,,/JalriRel;component/Images/Emoticons/happy.ico"));
                        smiley.Width = width;
                        smiley.ToolTip = "Happy :), (:, :-), (-:";
                        paragraph.Inlines.Add(smiley);
                        if (words.IndexOf(word) == words.Count - 1 & !(lines.IndexOf(line) == lines.Count - 1))
                        {
                            paragraph.Inlines.Add("\n");
                        }
                        linksFoundInLine.Add(word);
                    }
                    else if (word == ":'(" | word == ")':")
                    {
                        System.Windows.Controls.Image smiley = new System.Windows.Controls.Image();
                        smiley.Source = new BitmapImage(new Uri("pack://application:,,,/JalriRel;component/Images/Emoticons/weepy.ico"));
                        smiley.Width = width;
                        smiley.ToolTip = "Crying :'(, )':";
                        paragraph.Inlines.Add(smiley);
                        if (words.IndexOf(word) == words.Count - 1 & !(lines.IndexOf(line) == lines.Count - 1))
                        {
                            paragraph.Inlines.Add("\n");
                        }
                        linksFoundInLine.Add(word);
                    }
                    else if (word == ":D" | word == ":-D")
                    {
                        System.Windows.Controls.Image smiley = new System.Windows.Controls.Image();
                        smiley.Source = new BitmapImage(new Uri("pack://application:,,,/JalriRel;component/Images/Emoticons/grin.ico"));
                        smiley.Width = width;
                        smiley.ToolTip = "Excited :D, :-D";
                        paragraph.Inlines.Add(smiley);
                        if (words.IndexOf(word) == words.Count - 1 & !(lines.IndexOf(line) == lines.Count - 1))
                        {
                            paragraph.Inlines.Add("\n");
                        }
                        linksFoundInLine.Add(word);
                    }
                    else if (word == ":P" | word == ":-P" | word == ":p" | word == ":-p")
                    {
                        System.Windows.Controls.Image smiley = new System.Windows.Controls.Image();
                        smiley.Source = new BitmapImage(new Uri("pack://application:,,,/JalriRel;component/Images/Emoticons/tongue.ico"));
                        smiley.Width = width;
                        smiley.ToolTip = "Silly :P, :-P, :p, :-p";
                        paragraph.Inlines.Add(smiley);
                        if (words.IndexOf(word) == words.Count - 1 & !(lines.IndexOf(line) == lines.Count - 1))
                        {
                            paragraph.Inlines.Add("\n");
                        }
                        linksFoundInLine.Add(word);
                    }
                    else if (word == ":O" | word == ":-O" | word == "O-:" | word == "O:" | word == ":o" | word == ":-o" | word == "o-:" | word == "o:")
                    {
                        // Upper- and lower-case spellings are listed separately because every
                        // comparison in this chain is exact.
                        System.Windows.Controls.Image smiley = new System.Windows.Controls.Image();
                        smiley.Source = new BitmapImage(new Uri("pack://application:,,,/JalriRel;component/Images/Emoticons/surprise.ico"));
                        smiley.Width = width;
                        smiley.ToolTip = "Surprise :O, :-O, O-:, O:, :o, :-o, o-:, o:";
                        paragraph.Inlines.Add(smiley);
                        if (words.IndexOf(word) == words.Count - 1 & !(lines.IndexOf(line) == lines.Count - 1))
                        {
                            paragraph.Inlines.Add("\n");
                        }
                        linksFoundInLine.Add(word);
                    }
                    else if (word == ";)" | word == ";-)")
                    {
                        System.Windows.Controls.Image smiley = new System.Windows.Controls.Image();
                        smiley.Source = new BitmapImage(new Uri("pack://application:,,,/JalriRel;component/Images/Emoticons/winky.ico"));
                        smiley.Width = width;
                        smiley.ToolTip = "wink wink ;), ;-)";
                        paragraph.Inlines.Add(smiley);
                        if (words.IndexOf(word) == words.Count - 1 & !(lines.IndexOf(line) == lines.Count - 1))
                        {
                            paragraph.Inlines.Add("\n");
                        }
                        linksFoundInLine.Add(word);
                    }
                    else if (word == ":-/" | word == ":/" | word == "/-:" | word == "/:")
                    {
                        System.Windows.Controls.Image smiley = new System.Windows.Controls.Image();
                        smiley.Source = new BitmapImage(new Uri("pack://application:,,,/JalriRel;component/Images/Emoticons/hmm.ico"));
                        smiley.Width = width;
                        smiley.ToolTip = "Unsure :/, :-/, /-:, /:";
                        paragraph.Inlines.Add(smiley);
                        if (words.IndexOf(word) == words.Count - 1 & !(lines.IndexOf(line) == lines.Count - 1))
                        {
                            paragraph.Inlines.Add("\n");
                        }
                        linksFoundInLine.Add(word);
                    }
                    else if (word == ":@")
                    {
                        System.Windows.Controls.Image smiley = new System.Windows.Controls.Image();
                        smiley.Source = new BitmapImage(new Uri("pack://application:,,,/JalriRel;component/Images/Emoticons/angry.ico"));
                        smiley.Width = width;
                        smiley.ToolTip = "Angry :@";
                        paragraph.Inlines.Add(smiley);
                        if (words.IndexOf(word) == words.Count - 1 & !(lines.IndexOf(line) == lines.Count - 1))
                        {
                            paragraph.Inlines.Add("\n");
                        }
                        linksFoundInLine.Add(word);
                    }
                    else if (word == ":S" | word == ":-S" | word == "S-:" | word == "S:" | word == ":s" | word == ":-s" | word == "s-:" | word == "s:")
                    {
                        System.Windows.Controls.Image smiley = new System.Windows.Controls.Image();
                        smiley.Source = new BitmapImage(new Uri("pack://application:,,,/JalriRel;component/Images/Emoticons/nervous.ico"));
                        smiley.Width = width;
                        smiley.ToolTip = "Nervous :S, :-S, S-:, S:, :s, :-s, s-:, s:";
                        paragraph.Inlines.Add(smiley);
                        if (words.IndexOf(word) == words.Count - 1 & !(lines.IndexOf(line) == lines.Count - 1))
                        {
                            paragraph.Inlines.Add("\n");
                        }
                        linksFoundInLine.Add(word);
                    }
                    else if (word == ":$" | word == ":-$" | word == "$-:" | word == "$:")
                    {
                        System.Windows.Controls.Image smiley = new System.Windows.Controls.Image();
                        smiley.Source = new BitmapImage(new Uri("pack://application:,,,/JalriRel;component/Images/Emoticons/shame.ico"));
                        smiley.Width = width;
                        smiley.ToolTip = "Shame :$, :-$, $-:, $:";
                        paragraph.Inlines.Add(smiley);
                        if (words.IndexOf(word) == words.Count - 1 & !(lines.IndexOf(line) == lines.Count - 1))
                        {
                            paragraph.Inlines.Add("\n");
                        }
                        linksFoundInLine.Add(word);
                    }
                    #endregion
                    else
                    {
                        // Plain text: a mid-line word keeps its following space. The last word
                        // gets none, then a break unless its line is the last one.
                        if (words.IndexOf(word) == words.Count - 1)
                        {
                            paragraph.Inlines.Add(word);

                            if (words.IndexOf(word) == words.Count - 1 & !(lines.IndexOf(line) == lines.Count - 1))
                            {
                                paragraph.Inlines.Add(new Run("\n"));
                            }
                        }
                        else
                        {
                            paragraph.Inlines.Add(new Run(word + " "));
                        }
                    }

                }

                foreach (string temp in linksFoundInLine)
                {
                    line = line.Replace(temp, string.Empty);
                }
            }
            // The same builder produces FD's paragraph for the message and FDT's paragraph for the
            // translation.
            return paragraph;
        }

        /// <summary>
        /// Plays the grow animation.
        /// </summary>
        private void Grow(bool Grow = true, bool Fade = true, double Height = 0)
        {
            // Needs Parent to be a StackPanel, and tests that panel's parent as a ScrollViewer.
            // When the view can scroll and Grow is true, the Height dependency property animates
            // from the Height argument, 0 by default, to lblName's ActualHeight in 150 ms.
            // Otherwise the control fades from opacity 0 to 1.
            StackPanel stk = Parent as StackPanel;
            ScrollViewer scv = stk.Parent as ScrollViewer;

            Storyboard sb = new Storyboard();
            TimeSpan tsp = new TimeSpan(0, 0, 0, 0, 150);
            DoubleAnimation da = new DoubleAnimation();
            // FillBehavior.Stop drops the animated value when the animation ends, so the control
            // returns to its own layout height or to full opacity.
            da.FillBehavior = FillBehavior.Stop;
            // Acceleration 0.5 plus deceleration 0.5 speeds up over the first 75 ms and slows down
            // over the last 75 ms.
            da.AccelerationRatio = 0.5;
            da.DecelerationRatio = 0.5;

            // storyboard_Completed reapplies the drop shadow on video backgrounds once the
            // animation ends.
            sb.Completed += new EventHandler(storyboard_Completed);

            da.Duration = new Duration(tsp);

            Storyboard.SetTargetName(da, Name);
            if (scv != null)
            {
                // ScrollableHeight is 0 while everything fits in view, and in that case a fade is
                // used instead of the growth.
                if (scv.ScrollableHeight != 0 & Grow)
                {
                    da.From = Height;
                    da.To = lblName.ActualHeight;
                    Storyboard.SetTargetProperty(da, new PropertyPath(HeightProperty));
                    sb.Children.Add(da);
                    sb.Begin(this);
                }
                else if (Fade)
                {
                    da.From = 0;
                    da.To = 1;
                    Storyboard.SetTargetProperty(da, new PropertyPath(OpacityProperty));
                    sb.Children.Add(da);
                    sb.Begin(this);
                }
            }
            else if (Fade)
            {
                da.From = 0;
                da.To = 1;
                Storyboard.SetTargetProperty(da, new PropertyPath(OpacityProperty));
                sb.Children.Add(da);
                sb.Begin(this);
            }
        }
        #endregion

        #region Event Handlers

        /// <summary>
        /// Adds/Removes the username to the current message.
        /// </summary>
        void lblName_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Clicking another author's name toggles a "/PM name " prefix in the chat input, and
            // switching to a different author first empties the input. Example: after one click on
            // u1 the input reads "/PM u1 "; typing "hi" gives "/PM u1 hi"; clicking u1 again
            // leaves "hi". Any "@u1 " mention is removed, so only one prefix form is present.
            if (room != null & Username.ToUpper() != chat.Client.Username.ToUpper())
            {
                if (chat.PreviouslySelectedUser != Username)
                {
                    chat.PreviouslySelectedUser = Username;
                    chat.txtMsg.Text = string.Empty;
                }
                if (chat.txtMsg.Text.Contains("/PM " + Username + " "))
                {
                    chat.txtMsg.Text = chat.txtMsg.Text.Replace("/PM " + Username + " ", string.Empty);
                }
                else
                {
                    chat.txtMsg.Text = "/PM " + Username + " " + chat.txtMsg.Text;
                }
                chat.txtMsg.Text = chat.txtMsg.Text.Replace("@" + Username + " ", string.Empty);
                chat.txtMsg.Focus();
                // The caret moves to the end so typing continues after the prefix.
                chat.txtMsg.CaretIndex = chat.txtMsg.Text.Length;
            }
        }

        /// <summary>
        /// Adds/Removes the username to the current message.
        /// </summary>
        void lblName_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Same toggle for an "@name " mention. Any "/PM name " prefix is removed instead.
            if (room != null & Username.ToUpper() != chat.Client.Username.ToUpper())
            {
                if (chat.PreviouslySelectedUser != Username)
                {
                    chat.PreviouslySelectedUser = Username;
                    chat.txtMsg.Text = string.Empty;
                }
                if (chat.txtMsg.Text.Contains("@" + Username + " "))
                {
                    chat.txtMsg.Text = chat.txtMsg.Text.Replace("@" + Username + " ", string.Empty);
                }
                else
                {
                    chat.txtMsg.Text = "@" + Username + " " + chat.txtMsg.Text;
                }
                chat.txtMsg.Text = chat.txtMsg.Text.Replace("/PM " + Username + " ", string.Empty);
                chat.txtMsg.Focus();
                chat.txtMsg.CaretIndex = chat.txtMsg.Text.Length;
            }
        }

        /// <summary>
        /// Reads the key state through Keyboard rather than e.Key; Delete or Return both send the
        /// mask request for this message.
        /// </summary>
        private void txtMsg_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if ((Keyboard.IsKeyDown(Key.Delete)) | (Keyboard.IsKeyDown(Key.Return)))
            {
                if (Keyboard.IsKeyDown(Key.Delete))
                {
                    MaskCMD();
                }
                else if (Keyboard.IsKeyDown(Key.Return))
                { 
                    MaskCMD();
                }
            }

        }

        /// <summary>
        /// Sends a mask request. Its fields, in order, are the viewer's username, the author's
        /// username, the room number, the message id and MaskedByAdmin. Local flags don't change
        /// here; the display changes only when Mask or the mask properties run. room must be set
        /// whenever MessageID is non-zero.
        /// </summary>
        public void MaskCMD()
        {
            if (MessageID != 0)
            {
                chat.Client.SendCmd("♣mask♣░" + chat.Client.Username + "░" + Username + "░" + room.RoomNumber + "░" + MessageID + "░" + MaskedByAdmin);
            }
        }

        /// <summary>
        /// Toggles the local mask: unmasking clears both flags, while masking sets only
        /// MaskMessage. Server messages are left unchanged.
        /// </summary>
        public void Mask()
        {
            if (!ServerMsg)
            {
                if (MaskMessage)
                {
                    MaskMessage = false;
                    MaskedByAdmin = false;
                }
                else if (!MaskMessage)
                {
                    MaskMessage = true;
                }
            }
        }

        /// <summary>
        /// With Show true, the original becomes visible and lblT turns into a 16 by 11 flag image
        /// read from Images/Flags/ plus the language code and ".png"; a failed load is ignored and
        /// leaves no flag. With Show false, the original collapses and lblT shows the letter "T" on
        /// a transparent background. The click handlers pass whether lblT currently shows "T", so
        /// each click flips the state.
        /// </summary>
        public void ShowOriginalTranslation(bool Show)
        {
            if (Show)
            {
                txtMsg.Visibility = System.Windows.Visibility.Visible;
                btnShowOriginal.Header = "Hide Original Translation";
                lblT.Width = 16;
                lblT.Height = 11;
                lblT.Content = string.Empty;
                try
                {
                    lblT.Background = new ImageBrush(new BitmapImage(new Uri("pack://application:,,,/JalriRel;component/Images/Flags/" + OriginalLangCode + ".png")));
                }
                catch { }
                lblT.Margin = new Thickness(2, 5, 0, 0);
            }
            else
            {
                txtMsg.Visibility = System.Windows.Visibility.Collapsed;
                btnShowOriginal.Header = "Show Original Translation";
                lblT.Width = 11;
                lblT.Height = 16;
                lblT.Content = "T";
                lblT.Background = new SolidColorBrush(Color.FromArgb(0, 0, 0, 0));
                lblT.Margin = new Thickness(0, 0, 0, 0);
            }

        }
        /// <summary>
        /// Each call makes a new BlurEffect and registers it as "blurEffect" so the storyboard can
        /// target it by name. The name is unregistered right after Begin, which has already
        /// resolved the target. RegisterName throws when a name is taken, so the next call needs it
        /// freed. The blur covers both text boxes, and its radius moves between 0 and 7 in 0.2
        /// seconds.
        /// </summary>
        void SetMask(bool MaskOn)
        {
            Storyboard sb = new Storyboard();
            DoubleAnimation da = new DoubleAnimation();
            BlurEffect be = new BlurEffect();


            sb.Completed += new EventHandler(storyboard_Completed);

            RegisterName("blurEffect", be);
            be.Radius = 0;
            txtMsg.Effect = be;
            txtTranslation.Effect = be;

            if (MaskOn)
            {
                da.From = 0;
                da.To = 7;
                btnMask.Header = "Show";
                // While masked, other people's messages are disabled, so they can't be selected or
                // copied, unless the viewer is an admin.
                if (Username.ToUpper() != chat.Client.Username.ToUpper() & !chat.Admin)
                {
                    txtTranslation.IsEnabled = false;
                    txtMsg.IsEnabled = false;
                }
            }
            else if (!MaskOn)
            {
                // FillBehavior.Stop removes the animated radius when done. The base radius is 0,
                // the same as the end value.
                sb.FillBehavior = FillBehavior.Stop;
                da.From = 7;
                da.To = 0;
                btnMask.Header = "Hide";
                txtMsg.IsEnabled = true;
                txtTranslation.IsEnabled = true;
            }

            da.Duration = new Duration(TimeSpan.FromSeconds(0.2));

            Storyboard.SetTargetName(da, "blurEffect");
            Storyboard.SetTargetProperty(da, new PropertyPath(BlurEffect.RadiusProperty));

            sb.Children.Add(da);

            sb.Begin(this);

            UnregisterName("blurEffect");
        }

        /// <summary>
        /// Shared by Grow and SetMask. With a video background and the message unmasked, the drop
        /// shadow replaces whatever effect txtMsg has, such as a blur that has just faded to 0.
        /// </summary>
        private void storyboard_Completed(object sender, EventArgs e)
        {
            if (chat.VideoBackround && !MaskMessage)
            {
                txtMsg.Effect = dropShaddow;
            }
        }

        private void txtMsg_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Clears the selection and keeps the text.
            txtMsg.Selection.Select(txtMsg.Selection.End, txtMsg.Selection.End);
        }

        private void btnMask_Click(object sender, RoutedEventArgs e)
        {
            MaskCMD();
        }

        private void lblTimeStamp_MouseUp(object sender, MouseButtonEventArgs e)
        {

        }

        private void txtMsg_TextChanged(object sender, TextChangedEventArgs e)
        {
        }

        private void btnCopy_Click(object sender, RoutedEventArgs e)
        {
            // Copies "[time] name: text", for example "[14:05] u1: hello". The range's text ends
            // with the paragraph break "\r\n", which Remove cuts off, so the text must hold at
            // least two characters.
            string msgContents = new TextRange(txtMsg.Document.ContentStart, txtMsg.Document.ContentEnd).Text;
            System.Windows.Clipboard.SetText("[" + lblTimeStamp.Content + "] " + DispalyName + ": " + msgContents.Remove(msgContents.Length - 2, 2));
        }

        private void btnCopyTranslation_Click(object sender, RoutedEventArgs e)
        {
            // Same format for the translation, still labelled with the author's display name.
            string msgContents = new TextRange(txtTranslation.Document.ContentStart, txtTranslation.Document.ContentEnd).Text;
            System.Windows.Clipboard.SetText("[" + lblTimeStamp.Content + "] " + DispalyName + ": " + msgContents.Remove(msgContents.Length - 2, 2));
        }
        private void btnTranslate_Click(object sender, RoutedEventArgs e)
        {
            TranslateMe();
        }

        /// <summary>
        /// Sends a translate request made of the viewer's language, the message id, the room number
        /// and the message text as the last field.
        /// </summary>
        public void TranslateMe()
        {
            if (MessageID != 0)
                chat.Client.SendCmd("♣translate♣░" + chat.MyLanguage + "░" + MessageID + "░" + room.RoomNumber + "░" + Message);
        }

        public void UpdateTranslation(string translaion)
        {
            TranslatedMessage = translaion;
        }

        private void btnShowOriginal_Click(object sender, RoutedEventArgs e)
        {
            ShowOriginalTranslation(lblT.Content == "T");
        }

        /// <summary>
        /// Toggles the original, shows the focus highlight, focuses the translation and stops
        /// auto-scroll. Room 0 uses the chat's flag, and any other room uses its own.
        /// </summary>
        private void lblT_MouseUp(object sender, MouseButtonEventArgs e)
        {
            ShowOriginalTranslation(lblT.Content == "T");
            rectangle1.Visibility = System.Windows.Visibility.Visible;
            txtTranslation.Focus();
            if (room != null && room.RoomNumber == 0)
            {
                chat.AutoScroll = false;
            }
            else if (room != null)
            {
                room.AutoScroll = false;
            }
        }

        /// <summary>
        /// The entry is greyed out and disabled after one click, even when MessageID is 0 and
        /// nothing was sent.
        /// </summary>
        private void btnTranslateIgnore_Click(object sender, RoutedEventArgs e)
        {
            if (MessageID != 0)
                chat.Client.SendCmd("♣translateignore♣░" + chat.MyLanguage + "░" + MessageID + "░" + room.RoomNumber + "░" + Message);

            btnTranslateIgnore.IsEnabled = false;
            btnTranslateIgnore.Foreground = new SolidColorBrush(Colors.DimGray);
        }

        /// <summary>
        /// While the message has focus it is highlighted and auto-scroll is off, so new messages
        /// don't scroll it out of view; LostFocus restores both.
        /// </summary>
        private void MsgControl_GotFocus(object sender, RoutedEventArgs e)
        {
            rectangle1.Visibility = System.Windows.Visibility.Visible;
            if (room != null && room.RoomNumber == 0)
            {
                chat.AutoScroll = false;
            }
            else if (room != null)
            {
                room.AutoScroll = false;
            }
        }

        private void MsgControl_LostFocus(object sender, RoutedEventArgs e)
        {
            rectangle1.Visibility = System.Windows.Visibility.Collapsed;
            if (room != null && room.RoomNumber == 0)
            {
                chat.AutoScroll = true;
            }
            else if (room != null)
            {
                room.AutoScroll = true;
            }
        }

        /// <summary>
        /// Marking the press handled stops it routing to ancestor elements. The separate MouseUp
        /// event still reaches lblT_MouseUp.
        /// </summary>
        private void lblT_MouseDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// Copies the selection from whichever box has focus; if neither has focus, the clipboard
        /// is left unchanged.
        /// </summary>
        private void btnCopySelection_Click(object sender, RoutedEventArgs e)
        {
            if (txtMsg.IsFocused)
            {
                System.Windows.Clipboard.SetText(txtMsg.Selection.Text);
            }
            else if (txtTranslation.IsFocused)
            {
                System.Windows.Clipboard.SetText(txtTranslation.Selection.Text);
            }
        }

        /// <summary>
        /// Drops references and detaches handlers. Afterwards, members that read chat, such as
        /// Username, Build and the name clicks, would throw, so Dispose must be the last call on
        /// the control.
        /// </summary>
        public void Dispose()
        {
            // Dispose Text Variables
            Message = null;
            try
            {
                txtMsg.Document.Blocks.Clear();
                txtTranslation.Document.Blocks.Clear();
            }
            catch { }
            // Dispose Classes
            chat = null;
            // Goes through the room setter, which with null only clears the field.
            room = null;

            // Dispose Menu
            btnTranslateIgnore = null;
            btnMask = null;
            btnCopyOriginal = null;
            btnCopyTranslation = null;
            btnCopySelection = null;
            btnTranslate = null;
            btnShowOriginal = null;

            // Dispose Control
            // The width watch of a name that was never laid out, such as a collapsed one, would
            // otherwise keep this control alive.
            descriptor.RemoveValueChanged(lblName, ActualWidth_ValueChanged);
            // Removing a handler compares delegates by target and method, so these remove handlers
            // that were attached with the same methods.
            GotFocus -= new RoutedEventHandler(MsgControl_GotFocus);
            LostFocus -= new RoutedEventHandler(MsgControl_LostFocus);

            // Dispose Flow Document (Message Text)

            FD.PageWidth = 0;
            FDT.PageWidth = 0;

            // Dispose Text Boxes (MessageBox)
            txtTranslation.ContextMenu = null;
            txtMsg.ContextMenu = null;
            txtMsg.Template = null;
            txtTranslation.Template = null;

            // Dispose label objects
            lblT.Background = null;
        }

        #region Image Threadding

        private void loadHTTPIamge(string URI, Hyperlink link)
        {
            // A background thread named "ImageThread" decodes the picture straight from the
            // address, with the decoder picked by extension. OnLoad makes decoding read the whole
            // image during construction, and Freeze makes the frame usable from the UI thread. Any
            // failure, whether network or format, is swallowed; Downloaded then stays false and
            // the link keeps its text.
            bool Downloaded = false;
            Image pic = new Image();
            ImageSource source = null;
            Thread trd = null;
            trd = new Thread(() =>
            {

                try
                {
                    // Only the JPEG test lower-cases the address; the other tests are exact, and
                    // GenerateParagraph passes only lower-case endings here.
                    if (URI.ToLower().EndsWith(".jpg") | URI.ToLower().EndsWith(".jpeg"))
                    {

                        JpegBitmapDecoder jp = new JpegBitmapDecoder(new Uri(URI), BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad);
                        jp.Frames[0].Freeze();
                        source = jp.Frames[0];
                        Downloaded = jp.Frames.Count >= 1;
                    }
                    else if (URI.EndsWith(".png"))
                    {
                        PngBitmapDecoder jp = new PngBitmapDecoder(new Uri(URI), BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad);
                        jp.Frames[0].Freeze();
                        source = jp.Frames[0];

                        Downloaded = jp.Frames.Count >= 1;
                    }
                    else if (URI.EndsWith(".bmp"))
                    {
                        BmpBitmapDecoder jp = new BmpBitmapDecoder(new Uri(URI), BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad);
                        jp.Frames[0].Freeze();
                        source = jp.Frames[0];
                        Downloaded = jp.Frames.Count >= 1;
                    }
                    else if (URI.EndsWith(".gif"))
                    {
                        GifBitmapDecoder jp = new GifBitmapDecoder(new Uri(URI), BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad);
                        jp.Frames[0].Freeze();
                        source = jp.Frames[0];
                        Downloaded = jp.Frames.Count >= 1;
                    }
                    else if (URI.EndsWith(".tif"))
                    {
                        TiffBitmapDecoder jp = new TiffBitmapDecoder(new Uri(URI), BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad);
                        jp.Frames[0].Freeze();
                        source = jp.Frames[0];
                        Downloaded = jp.Frames.Count >= 1;
                    }
                }
                catch { }

                // On success, Dispatcher.Invoke runs the update on the UI thread at Send priority,
                // and this thread waits until it has run.
                if (Downloaded)
                {
                    // Set the downloaded image as the source
                    Dispatcher.Invoke(DispatcherPriority.Send, new Action(() =>
                    {
                        pic.Source = source;

                        // Width is capped at 200 units, and Image's default uniform stretch scales
                        // the height to match, so a 640 by 480 picture shows as 200 by 150.
                        if (source.Width > 200)
                        {
                            pic.Width = 200;
                        }
                        else
                        {
                            pic.Width = source.Width;
                        }

                        // The tooltip is set on each hover by ImageMouseOver, so masking the
                        // message hides the address from the next hover on.
                        pic.MouseEnter += (c, e) => { ImageMouseOver(pic, URI); };
                        link.Inlines.Clear();
                        link.Inlines.Add(pic);

                        trd.Abort();
                    }));
                }

            }) { Name = "ImageThread" };
            trd.Start();
        }
        public void ImageMouseOver(Image pic, string URI)
        {
            // The mask flag is read at hover time; a masked message shows no address.
            if (!MaskMessage)
            {
                pic.ToolTip = URI;
            }
            else
            {
                pic.ToolTip = null;
            }
        }
        #endregion

        #endregion
    }
}
