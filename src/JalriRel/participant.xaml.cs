/*
 * Shows one chat participant as a row in the current room's list, with display name, bracketed
 * username, status dot, language flag and a set of tool buttons. The role and status setters
 * repaint the row's rectangle, icon and tooltips directly, so the row looks like whichever setter
 * ran last. Focusing the row records it as the room's selected participant, decides which
 * moderation buttons are allowed, and animates the height from 30 to 55, after which the allowed
 * buttons appear. Losing focus hides them and shrinks the row back. Each tool button's Tag holds
 * an Action built on load that either edits the message box or sends a slash command through the
 * chat's client.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;

namespace JalriRel
{
    public partial class Participant : UserControl
    {
        /// <summary>
        /// Backing fields for the properties below; each setter also pushes the value into the
        /// matching control, so assigning a field directly leaves the display stale.
        /// </summary>
        private string _DispalyName;
        private string _Username;
        private bool _Owner;
        private bool _Admin;
        private bool _Mute;
        private bool _ShowShaddows;
        private string _Language;
        private Client.CL.UserStatus _Status;

        /// <summary>
        /// Not assigned by the constructor, so the caller sets it separately. Username checks it
        /// for null, but Language, Loaded, the focus handlers and Grow dereference it.
        /// </summary>
        public Client.Chat chat = null;
        /// <summary>
        /// One effect instance is shared by both labels; ApplyShaddows rewrites its settings on
        /// every call.
        /// </summary>
        private DropShadowEffect dropShaddow = new DropShadowEffect();
        /// <summary>
        /// Gradient angle in degrees, used by every LinearGradientBrush this control builds.
        /// </summary>
        public double angle = 45d;

        #region Profile Display

        public string DispalyName
        {
            get { return _DispalyName; }
            set
            {
                _DispalyName = value;
                lblDisplayName.Content = value;
            }
        }

        public string Username
        {
            get { return _Username; }
            set
            {
                _Username = value;
                lblUsername.Content = "[" + value + "]";
                // Case-insensitive match against the signed-in user's name; only the row for the
                // current user keeps a usable status menu.
                if (chat != null && chat.Client.Username.ToUpper() == value.ToUpper())
                {
                    lblDisplayName.Foreground = new SolidColorBrush(Colors.SkyBlue);
                }
                else
                {
                    // On every other row the status menu and its click handler are removed, so
                    // other users' status cannot be changed from here. If chat is still null at
                    // this point, this branch also runs for the user's own row.
                    StatusIcon.ContextMenu = null;
                    StatusIcon.MouseUp -= StatusIcon_MouseUp;
                }
            }
        }

        public new string Language
        {
            get { return _Language; }
            set
            {
                _Language = value;
                try
                {
                    // Builds the flag path from the raw value, so "en" loads Images/Flags/en.png.
                    // Any load failure is swallowed and the previous image stays.
                    imgLanguage.Source = new BitmapImage(new Uri("pack://application:,,,/JalriRel;component/Images/Flags/" + value + ".png"));
                }
                catch
                {
                }
                // The tooltip comes from the language menu item named "btnLanguage" plus the
                // value. If no item matches, the tooltip keeps its earlier text.
                foreach (MenuItem item in chat.btnLanguages.Items)
                {
                    if (item.Name == "btnLanguage" + value)
                    {
                        imgLanguage.ToolTip = item.Header;
                    }
                }
            }
        }

        #endregion

        #region User Visual Indicators

        public bool Owner
        {
            get { return _Owner; }
            set
            {
                _Owner = value;
                // Owner, Admin and Mute all overwrite rectangle1, so the last setter called
                // decides the colours. For example, Owner = true followed by Admin = false ends
                // with a black stroke and grey fill.
                if (value)
                {
                    rectangle1.Stroke = new SolidColorBrush(Colors.DarkGoldenrod);
                    rectangle1.Fill = new SolidColorBrush(Color.FromArgb(98, 98, 98, 0));
                }
                else
                {
                    rectangle1.Stroke = new SolidColorBrush(Colors.Black);
                    rectangle1.Fill = new SolidColorBrush(Color.FromArgb(98, 98, 98, 98));
                }
                // FocusMe later reassigns tbtnBan.Allowed from the viewer's own rights, overriding
                // this value.
                tbtnBan.Allowed = value;
            }
        }

        public bool Admin
        {
            get { return _Admin; }
            set
            {
                _Admin = value;
                if (value)
                {
                    rectangle1.Stroke = new SolidColorBrush(Color.FromArgb(240, 46, 102, 178));
                    rectangle1.Fill = new SolidColorBrush(Color.FromArgb(130, 17, 50, 100));
                    tbtnMakeAdmin.ToolTip = "Remove Admin";
                }
                else
                {
                    rectangle1.Stroke = new SolidColorBrush(Colors.Black);
                    rectangle1.Fill = new SolidColorBrush(Color.FromArgb(98, 98, 98, 98));
                    tbtnMakeAdmin.ToolTip = "Make Admin";
                }
            }
        }

        public bool Mute
        {
            get { return _Mute; }
            set
            {
                _Mute = value;
                if (value)
                {
                    // Only the true branch repaints. Setting Mute to false changes just the
                    // tooltip, and the rectangle keeps what an earlier setter painted.
                    rectangle1.Stroke = new SolidColorBrush(Color.FromArgb(255, 150, 0, 0));
                    rectangle1.Fill = new SolidColorBrush(Color.FromArgb(98, 98, 0, 0));
                    tbtnMute.ToolTip = "Unmute";
                }
                else
                {
                    tbtnMute.ToolTip = "Mute";
                }
            }
        }

        public Client.CL.UserStatus Status
        {
            get { return _Status; }
            set
            {
                _Status = value;
                SetStatus(value);
            }
        }

        #endregion

        #region Visual States Helpers

        public bool ShowShaddows
        {
            get { return _ShowShaddows; }
            set
            {
                _ShowShaddows = value;
                ApplyShaddows(value);
            }
        }

        public void ApplyShaddows(bool Shaddows)
        {
            // The shared effect is reset to the same fixed look on each call, before it is
            // attached or detached.
            dropShaddow.ShadowDepth = 1d;
            dropShaddow.Direction = 330d;
            dropShaddow.Color = Colors.Black;
            dropShaddow.Opacity = 0.5;
            dropShaddow.BlurRadius = 2.5;
            if (Shaddows)
            {
                lblDisplayName.Effect = dropShaddow;
                lblUsername.Effect = dropShaddow;
            }
            else
            {
                lblDisplayName.Effect = null;
                lblUsername.Effect = null;
            }
        }

        #endregion

        public Participant(Client.Chat chat)
        {
            InitializeComponent();
            // Same faint gradient and 30-pixel height that RemoveFocus restores.
            Background = new LinearGradientBrush(Color.FromArgb(44, 0, 0, 0), Color.FromArgb(0, 0, 0, 0), angle);
            Height = 30d;
            // Reads the constructor parameter, not the chat field.
            if (chat.VideoBackround)
            {
                ApplyShaddows(true);
            }
            if (!chat.TranslationAvailable)
            {
                imgLanguage.Visibility = Visibility.Collapsed;
                lblDisplayName.Margin = new Thickness(0d);
            }
        }

        private void participant_Loaded(object sender, RoutedEventArgs e)
        {
            // The room is taken from the tab selected at load time, and the kick and ban actions
            // below keep using that room's number.
            Client.Room room = (Client.Room)chat.tabControl1.SelectedItem;
            if (room.Owner != null)
                tbtnKick.Allowed = room.Owner.ToUpper() == chat.Client.Username.ToUpper();

            // The two messaging buttons toggle their prefix in the message box and remove the
            // other one for the same user, so a message is either targeted or private, not both.
            tbtnTartgetMsg.Tag = new Action(() => TogglePrefix("@", "/PM "));
            tbtnPrivateMessage.Tag = new Action(() => TogglePrefix("/PM ", "@"));
            tbtnRoom.Tag = new Action(() =>
            {
                if (chat.Client.Username.ToUpper() != Username.ToUpper())
                {
                    List<string> guests = new List<string>();
                    guests.Add(chat.Client.Username.ToUpper());
                    guests.Add(Username.ToUpper());
                    // Does nothing on the user's own row. Otherwise the new room lists both
                    // uppercased usernames as guests and the current user as owner.
                    chat.Client.CreateRoom(chat.CreateRoom(chat.Client.DisplayName + "'s Room", guests, chat.Client.Username.ToUpper()));
                }
            });
            tbtnKick.Tag = new Action(() => chat.Client.SendMsg("/KICK " + Username, room.RoomNumber));
            // Mute and make-admin are sent with room -1, while kick and ban use the loaded room's
            // number.
            tbtnMute.Tag = new Action(() => chat.Client.SendMsg("/MUTE " + Username, -1));
            tbtnBan.Tag = new Action(() => chat.Client.SendMsg("/BAN " + Username, room.RoomNumber));
            tbtnMakeAdmin.Tag = new Action(() => chat.Client.SendMsg("/SETADMIN " + Username, -1));
        }

        private void TogglePrefix(string prefix, string otherPrefix)
        {
            // Choosing a different participant first clears whatever was typed for the previous
            // one.
            if (chat.PreviouslySelectedUser != Username)
            {
                chat.PreviouslySelectedUser = Username;
                chat.txtMsg.Text = string.Empty;
            }
            // Example with Username "bob": the text "/PM bob hi" and the "@" button give "@bob /PM
            // bob hi" here, then the next removal leaves "@bob hi". Pressing "@" again removes
            // "@bob " entirely.
            string marker = prefix + Username + " ";
            if (chat.txtMsg.Text.Contains(marker))
            {
                chat.txtMsg.Text = chat.txtMsg.Text.Replace(marker, string.Empty);
            }
            else
            {
                chat.txtMsg.Text = marker + chat.txtMsg.Text;
            }
            // Clears the other prefix even when this call removed its own marker.
            chat.txtMsg.Text = chat.txtMsg.Text.Replace(otherPrefix + Username + " ", string.Empty);
            chat.txtMsg.Focus();
            // The caret moves to the end so typing continues after the prefix.
            chat.txtMsg.CaretIndex = chat.txtMsg.Text.Length;
        }

        private bool IsTargeted()
        {
            // Compares uppercased copies and only at the very start of the text, which is where
            // TogglePrefix puts its marker.
            return chat.txtMsg.Text.ToUpper().StartsWith("@" + Username.ToUpper());
        }

        private bool IsPrivateTarget()
        {
            return chat.txtMsg.Text.ToUpper().StartsWith("/PM " + Username.ToUpper());
        }

        /// <summary>
        /// Used for hover and focus. A targeted row gets a blue-to-yellow gradient and a private
        /// one a blue-to-green gradient; only an untargeted row uses the plain colour passed in.
        /// </summary>
        private void SetHoverBackground(Color plain)
        {
            if (IsTargeted())
            {
                Background = new LinearGradientBrush(Color.FromArgb(18, 0, 50, 255), Color.FromArgb(30, 255, 255, 0), angle);
            }
            else if (IsPrivateTarget())
            {
                Background = new LinearGradientBrush(Color.FromArgb(18, 0, 50, 255), Color.FromArgb(30, 0, 255, 40), angle);
            }
            else
            {
                Background = new SolidColorBrush(plain);
            }
        }

        /// <summary>
        /// Resting colours: solid yellow or green tints keep a targeted row marked after the
        /// pointer or focus leaves.
        /// </summary>
        private void SetIdleBackground()
        {
            if (IsTargeted())
            {
                Background = new SolidColorBrush(Color.FromArgb(30, 255, 255, 0));
            }
            else if (IsPrivateTarget())
            {
                Background = new SolidColorBrush(Color.FromArgb(30, 0, 255, 40));
            }
            else
            {
                Background = new SolidColorBrush(Color.FromArgb(18, 57, 57, 57));
            }
        }

        private void UserControl_GotFocus(object sender, RoutedEventArgs e)
        {
            FocusMe();
        }

        public void FocusMe()
        {
            Focus();
            // Focus uses a stronger blue than hover as its untargeted colour.
            SetHoverBackground(Color.FromArgb(50, 0, 50, 200));
            Client.Room room = (Client.Room)chat.tabControl1.SelectedItem;
            room.SelectedParticipant = this;
            // A room owner without chat-wide admin rights, in any room but number 0, may only
            // kick. Other non-admins get no moderation buttons, and admins get all four.
            if (chat != null && room.RoomNumber != 0 && room.Owner.ToUpper() == chat.Client.Username.ToUpper() && !chat.Admin)
            {
                tbtnMakeAdmin.Allowed = false;
                tbtnMute.Allowed = false;
                tbtnBan.Allowed = false;
                tbtnKick.Allowed = true;
            }
            else if (chat != null && !chat.Admin)
            {
                tbtnMakeAdmin.Allowed = false;
                tbtnMute.Allowed = false;
                tbtnBan.Allowed = false;
                tbtnKick.Allowed = false;
            }
            else
            {
                tbtnMakeAdmin.Allowed = true;
                tbtnMute.Allowed = true;
                tbtnBan.Allowed = true;
                tbtnKick.Allowed = true;
            }
            // The Allowed flags set just above decide which buttons Grow reveals once it finishes
            // expanding.
            Grow(30, 55, 100);
        }

        private void UserControl_LostFocus(object sender, RoutedEventArgs e)
        {
            // Clears the room's selection, so only the focused row is ever recorded as selected.
            Client.Room room = (Client.Room)chat.tabControl1.SelectedItem;
            room.SelectedParticipant = null;
            SetIdleBackground();
            Grow(55, 30, 100);
        }

        public void RemoveFocus()
        {
            // Resets look and height at once, without animation or hiding the tool buttons.
            Background = new LinearGradientBrush(Color.FromArgb(44, 0, 0, 0), Color.FromArgb(0, 0, 0, 0), angle);
            Height = 30d;
        }

        public void ResumeFocus()
        {
            Background = new LinearGradientBrush(Color.FromArgb(180, 0, 170, 210), Color.FromArgb(0, 0, 0, 0), angle);
            Focus();
            // Only admins get the expanded height back here.
            if (chat.Admin)
            {
                Height = 55d;
            }
        }

        private void UserControl_MouseEnter(object sender, MouseEventArgs e)
        {
            // A focused row keeps its focus colours while the pointer moves over it.
            if (!IsFocused)
            {
                SetHoverBackground(Color.FromArgb(18, 0, 50, 255));
            }
        }

        private void UserControl_MouseLeave(object sender, MouseEventArgs e)
        {
            if (!IsFocused)
            {
                SetIdleBackground();
            }
        }

        #region Visual Animation

        public void Grow(int From, int To, int Millisecconds = 100)
        {
            // The animation is wrapped in an Action so that, when shrinking, it can be started
            // only after the last tool button has finished hiding.
            Action grow = () =>
            {
                // Skipped when the row is no longer in a visual tree.
                if (Parent == null) return;

                Storyboard storyboard = new Storyboard();
                DoubleAnimation animation = new DoubleAnimation();
                animation.From = From;
                animation.To = To;
                storyboard.Completed += (s, args) =>
                {
                    // Buttons are shown only after an expansion completes. Room, private message
                    // and target are always shown, and the moderation buttons only when allowed.
                    if (From < To)
                    {
                        ShowToolButton(tbtnRoom);
                        ShowToolButton(tbtnPrivateMessage);
                        ShowToolButton(tbtnTartgetMsg);
                        if (tbtnBan.Allowed) ShowToolButton(tbtnBan);
                        if (tbtnMute.Allowed) ShowToolButton(tbtnMute);
                        if (tbtnMakeAdmin.Allowed) ShowToolButton(tbtnMakeAdmin);
                        if (tbtnKick.Allowed) ShowToolButton(tbtnKick);
                    }
                };
                animation.Duration = new Duration(new TimeSpan(0, 0, 0, 0, Millisecconds));
                // Targets the control by its own Name, which Begin(this) resolves within this
                // control.
                Storyboard.SetTargetName(animation, Name);
                Storyboard.SetTargetProperty(animation, new PropertyPath(FrameworkElement.HeightProperty));
                storyboard.Children.Add(animation);
                storyboard.Begin(this);
            };

            // Outside the first tab, a shrink hides the buttons first and then animates, while a
            // grow animates first and shows the buttons when it completes.
            if (chat.tabControl1.SelectedIndex != 0)
            {
                if (From > To)
                {
                    // The animation runs from the callback of the last button's hide.
                    HideToolButtons(grow);
                }
                else
                {
                    grow();
                }
            }
            else
            {
                // In the first tab the row never expands. The buttons are hidden, and a
                // zero-length animation from 31 to 30 pins the height at 30.
                HideToolButtons(null);
                To = 30;
                From = 31;
                Millisecconds = 0;
                grow();
            }
        }

        private void ShowToolButton(Client.ToolButton button)
        {
            button.Visibility = Visibility.Visible;
            ToolBox.flash(button, 0.5, null, true);
        }

        private void HideToolButton(Client.ToolButton button, Action afterHidden)
        {
            // The collapse and the afterHidden callback are handed to ToolBox.flash, so they run
            // whenever flash invokes them.
            ToolBox.flash(button, 0.5, new Action(() =>
            {
                button.Visibility = Visibility.Collapsed;
                if (afterHidden != null) afterHidden();
            }), false);
        }

        private void HideToolButtons(Action afterLast)
        {
            HideToolButton(tbtnTartgetMsg, null);
            HideToolButton(tbtnPrivateMessage, null);
            HideToolButton(tbtnRoom, null);
            HideToolButton(tbtnMute, null);
            HideToolButton(tbtnKick, null);
            HideToolButton(tbtnBan, null);
            // Only this last button carries the callback, so Grow's shrink waits on it alone.
            HideToolButton(tbtnMakeAdmin, afterLast);
        }

        #endregion

        private void lblUsername_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Swallows presses on the username label so they don't reach the row.
            e.Handled = true;
        }

        private void participant_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Clicking anywhere else focuses the row, and the resulting GotFocus runs FocusMe.
            e.Handled = false;
            Focus();
        }

        private void image1_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                // Drags the whole control as the data, with Copy as the only allowed effect.
                DragDrop.DoDragDrop(this, this, DragDropEffects.Copy);
            }
        }

        private void Grid_Drop(object sender, DragEventArgs e)
        {
        }

        private void image1_ImageFailed(object sender, ExceptionRoutedEventArgs e)
        {
        }

        private void image1_MouseLeave(object sender, MouseEventArgs e)
        {
        }

        private void image1_DragEnter(object sender, DragEventArgs e)
        {
        }

        private void image1_DragLeave(object sender, DragEventArgs e)
        {
        }

        private void participant_MouseDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void participant_DragEnter(object sender, DragEventArgs e)
        {
        }

        private void participant_MouseMove(object sender, MouseEventArgs e)
        {
        }

        private void participant_DragLeave(object sender, DragEventArgs e)
        {
        }

        private void participant_DragOver(object sender, DragEventArgs e)
        {
        }

        private void participant_Drop(object sender, DragEventArgs e)
        {
            RemoveAdorner();
        }

        public void RemoveAdorner()
        {
            // The layer comes from chat.griddy, not from this control.
            AdornerLayer layer = AdornerLayer.GetAdornerLayer(chat.griddy);
            try
            {
                // The layer or the returned array can be null when nothing is adorned; the empty
                // catch absorbs the resulting exception.
                Adorner[] adorners = layer.GetAdorners(this);
                foreach (CustomAdorner adorner in adorners)
                {
                    layer.Remove(adorner);
                }
            }
            catch
            {
            }
        }

        private void SetStatus(Client.CL.UserStatus Status)
        {
            // Statuses other than these four leave the icon unchanged. BRB and Busy share a colour
            // and differ only by tooltip.
            if (Status == Client.CL.UserStatus.Available)
            {
                StatusIcon.Fill = new SolidColorBrush(Colors.YellowGreen);
                StatusIcon.ToolTip = "Available";
            }
            else if (Status == Client.CL.UserStatus.BRB)
            {
                StatusIcon.Fill = new SolidColorBrush(Colors.DarkOrange);
                StatusIcon.ToolTip = "Be Right Back";
            }
            else if (Status == Client.CL.UserStatus.Away)
            {
                StatusIcon.Fill = new SolidColorBrush(Colors.Red);
                StatusIcon.ToolTip = "Away";
            }
            else if (Status == Client.CL.UserStatus.Busy)
            {
                StatusIcon.Fill = new SolidColorBrush(Colors.DarkOrange);
                StatusIcon.ToolTip = "Busy";
            }
        }

        private void SetMyStatus(Client.CL.UserStatus status)
        {
            // Goes through the property so the icon repaints before the chat records the new
            // status.
            Status = status;
            chat.MyStatus = Status;
            // Sends the chat's full user settings string through the client so the change reaches
            // the server.
            chat.Client.UpdateUserSettings(chat.UserSettingsString(false));
        }

        private void btnStatus_Available_Click(object sender, RoutedEventArgs e)
        {
            SetMyStatus(Client.CL.UserStatus.Available);
        }

        private void btnStatus_BeRightBack_Click(object sender, RoutedEventArgs e)
        {
            SetMyStatus(Client.CL.UserStatus.BRB);
        }

        private void btnStatus_Busy_Click(object sender, RoutedEventArgs e)
        {
            SetMyStatus(Client.CL.UserStatus.Busy);
        }

        private void btnStatus_Away_Click(object sender, RoutedEventArgs e)
        {
            SetMyStatus(Client.CL.UserStatus.Away);
        }

        private void StatusIcon_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Opens the status menu on release and stops the row's own MouseUp from refocusing it.
            e.Handled = true;
            StatusIcon.ContextMenu.IsOpen = true;
        }

        private void StatusIcon_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }

        private void imgLanguage_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }

        private void imgLanguage_ImageFailed(object sender, ExceptionRoutedEventArgs e)
        {
        }

        private void tbtnMakeAdmin_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Shared by the tool buttons: it runs the Action stored in the sender's Tag by
            // participant_Loaded, then puts focus back in the message box.
            e.Handled = true;
            ((Action)((Client.ToolButton)sender).Tag)();
            chat.txtMsg.Focus();
        }
    }
}
