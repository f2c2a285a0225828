/*
 * Keeps a window that lists chat users and lets an administrator add, edit, delete, filter and
 * reset passwords for them. The user list arrives as a single string through Refresh.
 * GenerateUsersList splits it on '░' into records and each record on '█' into fields, building one
 * UserItem row per record, and keeps the selection by username across rebuilds. The properties,
 * password and warning panels are overlays: opening one disables the list and side controls, blurs
 * them through SetMask, hides the view filter and saves its index. Every change is sent as a text
 * command through client.SendCmd. The client is taken from the Chat in Window_Loaded, so actions
 * that send commands need the window to have loaded first.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using Client;
using System.Linq;
using JalriRel;

namespace Client
{
    public partial class UserManager : Window
    {
        /// <summary>
        /// Last user list string that was rendered. Refresh compares new input against it, so a
        /// repeated identical string leaves the rows and selection untouched; it starts null, so
        /// the first non-null string always rebuilds.
        /// </summary>
        String PreviousUserString = null;
        /// <summary>
        /// Usernames that were selected just before a rebuild. GenerateUsersList matches records
        /// against it with exact-case Contains to select those rows again.
        /// </summary>
        List<String> SelectedUsers = new List<string>();
        public Chat chat;
        public CL client;

        /// <summary>
        /// User whose properties panel is open. LoadProperties sets it, and HideProperties and a
        /// sent update clear it. GenerateUsersList compares it with the rebuilt data to flag
        /// changes that arrive while the panel is open.
        /// </summary>
        UserItem EditingUser;
        // The Yes handler of the warning on show, replaced by the next warning.
        RoutedEventHandler YesClick;
        /// <summary>
        /// Language entry last picked in cmbLanguages. btnSave_Click reads its Tag, which holds the
        /// menu header text, to find the language code again.
        /// </summary>
        ComboBoxItem cbiSelectedLanguage;
        /// <summary>
        /// View filter index saved when an overlay opens. HideProperties and HidePassword write it
        /// back to cmbViewMode.
        /// </summary>
        int PreviousView;

        /// <summary>
        /// Only the Chat is kept here. client is read from it in Window_Loaded.
        /// </summary>
        public UserManager(Chat _Chat)
        {
            InitializeComponent();
            chat = _Chat;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Index 0 is the filter that shows every user in RefreshView.
            cmbViewMode.SelectedIndex = 0;
            client = chat.Client;
            // Builds one combo entry for each language menu item in the chat window, skipping menu
            // items whose names don't start with the prefix.
            foreach (MenuItem item in chat.btnLanguages.Items)
            {
                if (item.Name.StartsWith("btnLanguage"))
                {
                    // Strips the 11-character "btnLanguage" prefix to leave the code, e.g.
                    // "btnLanguagefr" gives "fr".
                    String langCode = item.Name.Remove(0, 11);
                    ComboBoxItem i = new ComboBoxItem();

                    StackPanel sp = new StackPanel();
                    sp.Margin = new Thickness(2.5, -5, -5, -5);

                    Label lbl = new Label();
                    Image img = new Image();
                    img.Height = 11;
                    img.Width = 16;
                    // The flag image is loaded from the JalriRel assembly resources, under a file
                    // name equal to the language code.
                    img.Source = new BitmapImage(new Uri("pack://application:,,,/JalriRel;component/Images/Flags/" + langCode + ".png"));

                    lbl.Content = item.Header;
                    lbl.Foreground = new SolidColorBrush(Colors.WhiteSmoke);
                    sp.Children.Add(img);
                    sp.Children.Add(lbl);
                    sp.Orientation = Orientation.Horizontal;

                    i.Content = sp;
                    // Tag keeps the menu header text, which btnSave_Click and LoadProperties use
                    // to match entries back to menu items. Name keeps the code that
                    // RefreshAvailableLangs tests.
                    i.Tag = item.Header;
                    i.Name = langCode;
                    cmbLanguages.Items.Add(i);
                }
            }
            RefreshAvailableLangs();
        }

        /// <summary>
        /// Shows only the combo entries whose code is in chat.AvailableLanguages and collapses the
        /// rest. Collapsed entries stay in Items, so indices and Tags don't shift.
        /// </summary>
        public void RefreshAvailableLangs()
        {
            foreach (ComboBoxItem item in cmbLanguages.Items)
            {
                if (chat.AvailableLanguages.Contains(item.Name))
                {
                    item.Visibility = Visibility.Visible;
                }
                else
                {
                    item.Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Rebuilds the list only when the text differs from the last call. Selected usernames are
        /// recorded first because Items.Clear drops the selection.
        /// </summary>
        public void Refresh(string Users)
        {
            if (Users != PreviousUserString)
            {
                PreviousUserString = Users;
                SelectedUsers.Clear();
                foreach (UserItem i in listView1.SelectedItems)
                {
                    SelectedUsers.Add(i.Username);
                }
                listView1.Items.Clear();
                // Built before the next list can clear it, so two lists in a row don't mix.
                GenerateUsersList(Users);
            }
        }

        /// <summary>
        /// Each record needs at least ten '█'-separated fields. Fields 3, 4, 5 and 8 go through
        /// bool.Parse and field 7 must name a CL.UserStatus value. Field 1 is checked against the
        /// saved selection. A record that is short or fails to parse throws and is skipped by the
        /// empty catch. As a result, an empty string or a trailing separator produces no row
        /// instead of an error.
        /// </summary>
        public void GenerateUsersList(string Users)
        {
            string[] UsersSplit = Users.Split('░');
            // List controls are touched only inside Dispatcher.Invoke, which runs the whole build on
            // the UI thread before it returns.
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(
                delegate ()
                {
                    foreach (string i in UsersSplit)
                    {
                        try
                        {
                            String[] user = i.Split('█');
                            UserItem item = new UserItem(this, user[0], user[1], user[2], bool.Parse(user[3]), bool.Parse(user[4]), bool.Parse(user[5]), user[6],
                                (CL.UserStatus)Enum.Parse(typeof(CL.UserStatus), user[7]), bool.Parse(user[8]), user[9], SelectedUsers.Contains(user[1]));

                            listView1.Items.Add(item);

                            // Restores the selection for a record that was selected before,
                            // setting its look, its checkbox and its place in SelectedItems.
                            // GetUserFromUsername matches case-insensitively, so it returns the
                            // first row with that name ignoring case.
                            if (SelectedUsers.Contains(item.Username))
                            {
                                item.IsSelected = true;
                                item.grid.Background = new SolidColorBrush(Color.FromArgb(100, 0, 0, 0));
                                item.chkSelector.IsChecked = true;
                                listView1.SelectedItems.Add(GetUserFromUsername(item.Username));
                            }

                            // Runs after every added row so new rows follow the current filter.
                            // Each call walks the whole list, so the total work grows with the
                            // square of the row count.
                            RefreshView();
                        }
                        catch { }
                    }

                    try
                    {
                        // If the first selected row is the user open in the properties panel and
                        // its display name or email has changed, a notice and the Refresh button
                        // appear. btnRefresh_Click then reloads the panel. The & and | operators
                        // evaluate both sides. When no panel is open, EditingUser is null and the
                        // catch ends the check.
                        if (listView1.SelectedItems.Count > 0)
                        {
                            UserItem newUserItem = (UserItem)listView1.SelectedItems[0];
                            if (EditingUser.Username == newUserItem.Username & (EditingUser.DispalyName != newUserItem.DispalyName | EditingUser.EmailAddress != newUserItem.EmailAddress))
                            {
                                lblErrorProperties.Content = "This profile has just been updated.       ";
                                lblErrorProperties.Visibility = Visibility.Visible;
                                btnRefresh.Visibility = Visibility.Visible;
                                ToolBox.flash(lblErrorProperties, 2.5, null, true);
                            }
                        }
                    }
                    catch { }
                }));
        }

        /// <summary>
        /// With no selection, all three buttons are off. With several, Edit is off but Delete and
        /// Reset stay on, because editing works on one user. With exactly one, all three are on.
        /// The admin rules are applied after the count rules so they override them.
        /// </summary>
        private void listView1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (listView1.SelectedItems.Count == 0)
            {
                btnEdit.IsEnabled = false;
                btnDelete.IsEnabled = false;
                btnResetPassword.IsEnabled = false;
            }
            else if (listView1.SelectedItems.Count > 1)
            {
                btnEdit.IsEnabled = false;
                btnDelete.IsEnabled = true;
                btnResetPassword.IsEnabled = true;
            }
            else
            {
                btnEdit.IsEnabled = true;
                btnDelete.IsEnabled = true;
                btnResetPassword.IsEnabled = true;
            }

            // GetUserFromUsername returns null when there is no admin row, and Contains(null) is
            // then false, so no button is changed.
            if (listView1.SelectedItems.Contains(GetUserFromUsername("admin")))
            {
                btnDelete.IsEnabled = false;
            }
            // The admin account can't be deleted by anyone, and only a logged-in user named admin
            // (any case) may edit it or reset its password.
            if (listView1.SelectedItems.Contains(GetUserFromUsername("admin")) && client.Username.ToUpper() != "ADMIN")
            {
                btnResetPassword.IsEnabled = false;
                btnEdit.IsEnabled = false;
            }
        }

        /// <summary>
        /// Linear, case-insensitive search that returns the first match, or null when no row
        /// matches.
        /// </summary>
        public UserItem GetUserFromUsername(string Username)
        {
            foreach (UserItem i in listView1.Items)
            {
                if (i.Username.ToUpper() == Username.ToUpper()) return i;
            }
            return null;
        }

        /// <summary>
        /// Closing is cancelled and the window is hidden instead, so the same instance and its
        /// state survive; btnClose_Click ends up here too.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            e.Cancel = true;
            Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// The delete delegate reads listView1.SelectedItems when Yes is pressed, not when the
        /// warning opens, and sends one deleteuser command per selected user.
        /// </summary>
        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            String str;
            if (listView1.SelectedItems.Count > 1)
            {
                str = "You're sure you want to delete these " + listView1.SelectedItems.Count + " users?";
            }
            else
            {
                // Reached with exactly one selection, since Delete is disabled when nothing is
                // selected.
                str = "You're sure you want to delete " + ((UserItem)listView1.SelectedItem).Username + "?";
            }
            ShowWarning("Really?", str, delegate ()
            {
                foreach (UserItem i in listView1.SelectedItems)
                {
                    client.SendCmd("♣deleteuser♣" + i.Username);
                }
            });
        }

        /// <summary>
        /// Re-enables the list and controls and removes the blur. It stores the filter index but
        /// doesn't restore it. The panel is collapsed before the fade-out starts.
        /// </summary>
        private void HideWarning()
        {
            cmbViewMode.Visibility = Visibility.Visible;
            PreviousView = cmbViewMode.SelectedIndex;
            WarningMsg.Visibility = Visibility.Collapsed;
            SetMask(false);
            listView1.IsEnabled = true;
            ControlsLeft.IsEnabled = true;
            ControlsRight.IsEnabled = true;

            DoubleAnimation da = new DoubleAnimation();
            da.AccelerationRatio = 0.5;
            da.DecelerationRatio = 0.5;
            da.From = 1; da.To = 0;
            da.Duration = new Duration(TimeSpan.FromMilliseconds(200));
            WarningMsg.BeginAnimation(UIElement.OpacityProperty, da);
        }

        /// <summary>
        /// Shows the confirm overlay. Only the action from the most recent call runs on Yes,
        /// because the old handler is removed before the new one is attached.
        /// </summary>
        private void ShowWarning(String Title, String Message, Action OKtask)
        {
            cmbViewMode.Visibility = Visibility.Hidden;
            PreviousView = cmbViewMode.SelectedIndex;
            WarningMsg.Visibility = Visibility.Visible;
            SetMask(true);
            listView1.IsEnabled = false;
            ControlsLeft.IsEnabled = false;
            ControlsRight.IsEnabled = false;

            DoubleAnimation da = new DoubleAnimation();
            da.AccelerationRatio = 0.5;
            da.DecelerationRatio = 0.5;
            da.From = 0; da.To = 1;
            da.Duration = new Duration(TimeSpan.FromMilliseconds(200));
            WarningMsg.BeginAnimation(UIElement.OpacityProperty, da);

            lblWarningMsgs.Content = Message;
            lblWarningMsgTitle.Content = Title;

            // On the first call YesClick is null, and removing null from an event does nothing.
            btnYes.Click -= YesClick;
            YesClick = delegate (object sender, RoutedEventArgs e)
            {
                // The action runs before HideWarning, so commands are sent while the list is still
                // disabled.
                OKtask();
                HideWarning();
            };
            btnYes.Click += YesClick;
        }

        /// <summary>
        /// The form is in add mode when the new-password box is visible, which LoadProperties shows
        /// only for a new user. Checks run in order and only the first failure is shown. For a new
        /// user, button4_Click clears the selection, so orig is null and every existing name counts
        /// as a duplicate.
        /// </summary>
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            // Determine if adding or editing
            bool AddingNewUser = txtNewUserPassword.Visibility == Visibility.Visible;

            btnRefresh.Visibility = Visibility.Collapsed;
            UserItem orig = null;
            if (listView1.SelectedItems.Count != 0)
            {
                orig = (UserItem)listView1.SelectedItems[0];
            }
            bool UsernameAlreadyExists = false;
            foreach (UserItem i in listView1.Items)
            {
                // Case-insensitive, so "Bob" clashes with "bob". The user being edited is
                // excluded, so it may keep its own name or change only its case.
                if (i.Username.ToUpper() == txtUsername.Text.ToUpper() & i != orig)
                {
                    UsernameAlreadyExists = true;
                }
            }

            // In edit mode, an empty selection means the user dropped out in a rebuild. Selection
            // is restored only by username, so a renamed or deleted account loses it.
            if (!AddingNewUser & orig == null)
            {
                lblErrorProperties.Visibility = Visibility.Visible;
                lblErrorProperties.Content = "This account no longer exists";
                txtUsername.Focus();
                ToolBox.flash(lblErrorProperties, 2.5, null, true);
                return;
            }

            if (UsernameAlreadyExists)
            {
                lblErrorProperties.Visibility = Visibility.Visible;
                lblErrorProperties.Content = "The username already exists";
                txtUsername.Focus();
                ToolBox.flash(lblErrorProperties, 2.5, null, true);
            }
            else if (txtUsername.Text.Length < 3)
            {
                lblErrorProperties.Visibility = Visibility.Visible;
                lblErrorProperties.Content = "The username is too short";
                txtUsername.Focus();
                ToolBox.flash(lblErrorProperties, 2.5, null, true);
            }
            else if (ToolBox.IllegalChar(txtUsername.Text))
            {
                lblErrorProperties.Visibility = Visibility.Visible;
                lblErrorProperties.Content = "Illegal character found in username";
                txtUsername.Focus();
                ToolBox.flash(lblErrorProperties, 2.5, null, true);
            }
            else if (ToolBox.IllegalChar(txtDisplayName.Text))
            {
                lblErrorProperties.Visibility = Visibility.Visible;
                lblErrorProperties.Content = "Illegal character found in display name";
                txtDisplayName.Focus();
                ToolBox.flash(lblErrorProperties, 2.5, null, true);
            }
            else if (ToolBox.IllegalChar(txtEmailAddress.Text))
            {
                lblErrorProperties.Visibility = Visibility.Visible;
                lblErrorProperties.Content = "Illegal character found in email address";
                txtEmailAddress.Focus();
                ToolBox.flash(lblErrorProperties, 2.5, null, true);
            }
            else if (txtDisplayName.Text.Length < 3)
            {
                lblErrorProperties.Visibility = Visibility.Visible;
                lblErrorProperties.Content = "The display name is too short";
                txtDisplayName.Focus();
                ToolBox.flash(lblErrorProperties, 2.5, null, true);
            }

            else if (!ToolBox.ValidateEmailAddress(txtEmailAddress.Text))
            {
                lblErrorProperties.Visibility = Visibility.Visible;
                lblErrorProperties.Content = "Invalid email address";
                txtEmailAddress.Focus();
                ToolBox.flash(lblErrorProperties, 2.5, null, true);
            }
            else
            {
                // Finds the menu item whose header equals the chosen entry's Tag and strips the
                // prefix to get the code. The code stays empty if no header matches.
                String SelectedLanguageCode = string.Empty;
                foreach (MenuItem item in chat.btnLanguages.Items)
                {
                    if (item.Header.ToString() == (String)cbiSelectedLanguage.Tag)
                    {
                        SelectedLanguageCode = item.Name.Replace("btnLanguage", string.Empty);
                    }
                }

                if (AddingNewUser)
                {
                    // Fields are joined by '░': username, display name, email, language code, the
                    // enabled, admin and muted flags as text, then the password passed through
                    // ToolBox.EncryptPassword. The password box is cleared afterwards.
                    client.SendCmd("♣newuser♣" + txtUsername.Text + "░" + txtDisplayName.Text + "░" + txtEmailAddress.Text + "░" + SelectedLanguageCode + "░" + chkEnabled.IsChecked + "░" + chkAdmin.IsChecked + "░" + chkMuted.IsChecked + "░" + ToolBox.EncryptPassword(txtNewUserPassword.Password));
                    txtNewUserPassword.Password = string.Empty;
                }
                else
                {
                    // The original username goes first, followed by the possibly changed username
                    // and the other values. No password is sent.
                    client.SendCmd("♣updateuser♣" + orig.Username + "░" + txtUsername.Text + "░" + txtDisplayName.Text + "░" + txtEmailAddress.Text + "░" + SelectedLanguageCode + "░" + chkEnabled.IsChecked + "░" + chkAdmin.IsChecked + "░" + chkMuted.IsChecked);
                    EditingUser = null;
                }
                HideProperties();
            }
        }

        /// <summary>
        /// The same password is sent in a setpassword command for every selected user. Two empty
        /// boxes match and pass all these checks.
        /// </summary>
        private void btnSetPassword_Click(object sender, RoutedEventArgs e)
        {
            UserItem orig = null;
            if (listView1.SelectedItems.Count != 0)
            {
                orig = (UserItem)listView1.SelectedItems[0];
            }
            if (orig == null)
            {
                lblErrorPassword.Visibility = Visibility.Visible;
                lblErrorPassword.Content = "This account no longer exists";
                ToolBox.flash(lblErrorPassword, 2.5, null, true);
            }
            else if (txtPassword1.Password != txtPassword2.Password)
            {
                lblErrorPassword.Visibility = Visibility.Visible;
                lblErrorPassword.Content = "Passwords do not match!";
                ToolBox.flash(lblErrorPassword, 2.5, null, true);
            }
            else if (ToolBox.IllegalChar(txtPassword1.Password))
            {
                lblErrorPassword.Visibility = Visibility.Visible;
                lblErrorPassword.Content = "Illegal character found in password!";
                ToolBox.flash(lblErrorPassword, 2.5, null, true);
            }
            else
            {
                foreach (UserItem i in listView1.SelectedItems)
                {
                    client.SendCmd("♣setpassword♣" + i.Username + "░" + txtPassword1.Password);
                }
                HidePassword();
            }
        }

        private void btnCancelPassword_Click(object sender, RoutedEventArgs e)
        {
            HidePassword();
        }

        /// <summary>
        /// The button is only enabled while something is selected, so index 0 exists. LoadPassword
        /// picks its title from the selection count.
        /// </summary>
        private void btnResetPassword_Click(object sender, RoutedEventArgs e)
        {
            LoadPassword((UserItem)listView1.SelectedItems[0]);
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            HideProperties();
        }

        /// <summary>
        /// Restores the view filter saved when the panel opened, and clears EditingUser so
        /// GenerateUsersList stops comparing. da_Completed collapses the panel once the fade-out
        /// ends.
        /// </summary>
        public void HideProperties()
        {
            // restore the state of the UI
            listView1.IsEnabled = true;
            ControlsLeft.IsEnabled = true;
            ControlsRight.IsEnabled = true;
            SetMask(false);
            cmbViewMode.Visibility = Visibility.Visible;
            cmbViewMode.SelectedIndex = PreviousView;

            // create the animation that fades the panel out
            DoubleAnimation da = new DoubleAnimation();
            da.Completed += da_Completed;
            da.AccelerationRatio = 0.5;
            da.DecelerationRatio = 0.5;
            da.From = 1;
            da.To = 0;
            da.Duration = new Duration(TimeSpan.FromMilliseconds(200));
            Properties.BeginAnimation(UIElement.OpacityProperty, da);
            txtNewUserPassword.Password = String.Empty;
            EditingUser = null;
            btnRefresh.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Shared by the properties and password fade-outs. It collapses both panels, whichever
        /// animation finished.
        /// </summary>
        public void da_Completed(object sender, EventArgs e)
        {
            Properties.Visibility = Visibility.Collapsed;
            ResetPassword.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// A UserItem without a Username opens the new-user form. With refresh true, the mask and
        /// fade-in are skipped and only the fields are reloaded into the panel already on screen.
        /// The new-user form is 22 units taller (309 against 287) to fit the password row.
        /// </summary>
        public void LoadProperties(UserItem user, bool refresh = false)
        {
            EditingUser = user;

            lblErrorProperties.Visibility = Visibility.Hidden;

            PreviousView = cmbViewMode.SelectedIndex;

            // make it visible
            Properties.Visibility = Visibility.Visible;
            cmbViewMode.Visibility = Visibility.Hidden;
            listView1.IsEnabled = false;
            ControlsLeft.IsEnabled = false;
            ControlsRight.IsEnabled = false;

            if (!refresh)
            {
                SetMask(true);
                DoubleAnimation da = new DoubleAnimation();
                da.AccelerationRatio = 0.5;
                da.DecelerationRatio = 0.5;
                da.From = 0;
                da.To = 1;
                da.Duration = new Duration(TimeSpan.FromMilliseconds(200));
                Properties.BeginAnimation(UIElement.OpacityProperty, da);
            }

            if (user.Username != null)
            {
                lblNewUserPassword.Visibility = Visibility.Collapsed;
                txtNewUserPassword.Visibility = Visibility.Collapsed;
                Properties.Height = 287;

                lblUsername.Content = user.Username;
                txtEmailAddress.Text = user.EmailAddress;
                txtUsername.Text = user.Username;
                txtDisplayName.Text = user.DispalyName;
                StatusIcon.Fill = user.StatusIcon.Fill;
                StatusIcon.Visibility = Visibility.Visible;
                StatusIcon.ToolTip = user.StatusIcon.ToolTip;
                chkAdmin.IsChecked = user.Admin;
                chkEnabled.IsChecked = user.Enabled;
                chkMuted.IsChecked = user.Mute;

                cmbViewMode.Text = user.Language;
                 
                // Finds the menu item whose code equals user.Language, then selects the combo
                // entry whose Tag matches that item's header.
                foreach (MenuItem item in chat.btnLanguages.Items)
                {
                    if (item.Name.Replace("btnLanguage", string.Empty) == user.Language)
                    {
                        foreach (ComboBoxItem cboItem in cmbLanguages.Items)
                        {
                            if (cboItem.Tag == item.Header.ToString())
                            {
                                cmbLanguages.SelectedIndex = cmbLanguages.Items.IndexOf(cboItem);
                            }
                        }  
                        cmbLanguages.SelectedItem = item.Header.ToString();
                    }
                }


                // The admin account keeps its username and flags locked. For other users, only the
                // username is locked, and only while they are online.
                if (user.Username.ToUpper() == "ADMIN")
                {
                    txtUsername.IsReadOnly = true;
                    chkAdmin.IsEnabled = false;
                    chkEnabled.IsEnabled = false;
                    chkMuted.IsEnabled = false;
                }
                else
                {
                    txtUsername.IsReadOnly = user.Online;
                    chkAdmin.IsEnabled = true;
                    chkEnabled.IsEnabled = true;
                    chkMuted.IsEnabled = true;
                }
            }
            else
            {
                Properties.Height = 309;

                lblNewUserPassword.Visibility = Visibility.Visible;
                txtNewUserPassword.Visibility = Visibility.Visible;
                lblUsername.Content = "New User";
                StatusIcon.Visibility = Visibility.Collapsed;
                cmbLanguages.SelectedIndex = 0;
                chkEnabled.IsChecked = true;
                chkAdmin.IsChecked = false;
                chkMuted.IsChecked = false;

                txtDisplayName.Text = string.Empty;
                txtUsername.Text = string.Empty;
                txtEmailAddress.Text = string.Empty;
                txtUsername.IsReadOnly = false;
            }
        }

        /// <summary>
        /// The user argument is used only for the single-user title. The actual targets are read
        /// from SelectedItems in btnSetPassword_Click.
        /// </summary>
        public void LoadPassword(UserItem user)
        {
            if (listView1.SelectedItems.Count > 1)
            {
                lblPasswordTitle.Content = "Reset passwords for multiple users";
            }
            else
            {
                lblPasswordTitle.Content = "Reset Password : " + user.Username;
            }

            cmbViewMode.Visibility = Visibility.Hidden;
            PreviousView = cmbViewMode.SelectedIndex;

            lblErrorPassword.Visibility = Visibility.Hidden;

            ResetPassword.Visibility = Visibility.Visible;
            SetMask(true);
            listView1.IsEnabled = false;
            ControlsLeft.IsEnabled = false;
            ControlsRight.IsEnabled = false;

            DoubleAnimation da = new DoubleAnimation();
            da.AccelerationRatio = 0.5;
            da.DecelerationRatio = 0.5;
            da.From = 0; da.To = 1;
            da.Duration = new Duration(TimeSpan.FromMilliseconds(200));
            ResetPassword.BeginAnimation(UIElement.OpacityProperty, da);
        }

        /// <summary>
        /// Clears both password boxes so text doesn't carry over to the next opening. PreviousView
        /// is read from the combo right before being written back, so the filter index stays as it
        /// is.
        /// </summary>
        public void HidePassword()
        {
            PreviousView = cmbViewMode.SelectedIndex;
            txtPassword1.Password = string.Empty;
            txtPassword2.Password = string.Empty;

            // restore the state of the UI
            listView1.IsEnabled = true;
            ControlsLeft.IsEnabled = true;
            ControlsRight.IsEnabled = true;
            SetMask(false);
            cmbViewMode.Visibility = Visibility.Visible;
            cmbViewMode.SelectedIndex = PreviousView;

            // create the animation that fades the panel out
            DoubleAnimation da = new DoubleAnimation();
            da.Completed += da_Completed;
            da.AccelerationRatio = 0.5;
            da.DecelerationRatio = 0.5;
            da.From = 1;
            da.To = 0;
            da.Duration = new Duration(TimeSpan.FromMilliseconds(200));
            ResetPassword.BeginAnimation(UIElement.OpacityProperty, da);
        }

        /// <summary>
        /// Opens the properties panel for the first selected user.
        /// </summary>
        private void button1_Click(object sender, RoutedEventArgs e)
        {
            LoadProperties((UserItem)listView1.SelectedItems[0]);
        }

        /// <summary>
        /// Current blur state. SetMask sets From and To only when the requested state differs from
        /// it.
        /// </summary>
        bool maskon = false;
        /// <summary>
        /// Each call puts a fresh BlurEffect, starting at radius 0, on the list, both control
        /// panels and the toolbar. The effect is registered under a name only long enough for the
        /// Storyboard to resolve its target. Turning the mask on animates the radius from 0 to 7,
        /// and turning it off from 7 to 0, over 0.2 s.
        /// </summary>
        private void SetMask(bool MaskOn)
        {
            Storyboard sb = new Storyboard();
            DoubleAnimation ani = new DoubleAnimation();
            BlurEffect bef = new BlurEffect();

            this.RegisterName("blurEffect", bef);

            bef.Radius = 0;
            listView1.Effect = bef;
            ControlsLeft.Effect = bef;
            ControlsRight.Effect = bef;
            Toolbar.Effect = bef;

            ani.AccelerationRatio = 0.5;
            ani.DecelerationRatio = 0.5;

            if (MaskOn & !maskon)
            {
                ani.From = 0;
                ani.To = 7;
            }
            else if (!MaskOn & maskon)
            {
                ani.From = 7;
                ani.To = 0;
            }

            ani.Duration = new Duration(TimeSpan.FromSeconds(.2));

            Storyboard.SetTargetName(ani, "blurEffect");
            Storyboard.SetTargetProperty(ani, new PropertyPath(BlurEffect.RadiusProperty));
            sb.Children.Add(ani);
            sb.Begin(this);

            this.UnregisterName("blurEffect");

            maskon = MaskOn;

        }

        /// <summary>
        /// Sets each row's visibility from the filter index, 0 to 6. Any other index leaves
        /// visibility unchanged. Collapsed rows stay in Items and can remain selected.
        /// </summary>
        public void RefreshView()
        {
            // All
            if (cmbViewMode.SelectedIndex == 0)
            {
                foreach (UserItem userItem in listView1.Items)
                {
                    userItem.Visibility = Visibility.Visible;
                }
            }

            // Enabled users
            else if (cmbViewMode.SelectedIndex == 1)
            {
                foreach (UserItem userItem in listView1.Items)
                {
                    if (userItem.Enabled)
                    {
                        userItem.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        userItem.Visibility = Visibility.Collapsed;
                    }
                }
            }

            // Disabled user
            else if (cmbViewMode.SelectedIndex == 2)
            {
                foreach (UserItem userItem in listView1.Items)
                {
                    if (!userItem.Enabled)
                    {
                        userItem.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        userItem.Visibility = Visibility.Collapsed;
                    }
                }
            }

            // Online users
            else if (cmbViewMode.SelectedIndex == 3)
            {
                foreach (UserItem userItem in listView1.Items)
                {
                    if (userItem.Online)
                    {
                        userItem.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        userItem.Visibility = Visibility.Collapsed;
                    }
                }
            }

            // Offline users
            else if (cmbViewMode.SelectedIndex == 4)
            {
                foreach (UserItem userItem in listView1.Items)
                {
                    if (!userItem.Online)
                    {
                        userItem.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        userItem.Visibility = Visibility.Collapsed;
                    }
                }
            }

            //  Muted users
            else if (cmbViewMode.SelectedIndex == 5)
            {
                foreach (UserItem userItem in listView1.Items)
                {
                    if (userItem.Mute)
                    {
                        userItem.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        userItem.Visibility = Visibility.Collapsed;
                    }
                }
            }

            // Admin
            else if (cmbViewMode.SelectedIndex == 6)
            {
                foreach (UserItem userItem in listView1.Items)
                {
                    if (userItem.Admin)
                    {
                        userItem.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        userItem.Visibility = Visibility.Collapsed;
                    }
                }
            }
        }

        /// <summary>
        /// Also fires when HideProperties or HidePassword writes PreviousView back to the combo.
        /// </summary>
        private void cmbViewMode_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            RefreshView();
        }

        /// <summary>
        /// Opens the empty new-user form. Clearing the selection afterwards makes btnSave_Click see
        /// no orig and updates the buttons through SelectionChanged. It then picks the first
        /// visible language, replacing index 0, which may be a collapsed entry.
        /// </summary>
        private void button4_Click(object sender, RoutedEventArgs e)
        {
            LoadProperties(new UserItem());
            listView1.SelectedItems.Clear();
            foreach (ComboBoxItem cboLanguageItem in cmbLanguages.Items)
            {
                if (cboLanguageItem.Visibility == Visibility.Visible)
                {
                    cmbLanguages.SelectedItem = cboLanguageItem;
                    break;
                }
            }
        }

        private void txtUsername_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Only letters and digits are accepted, also when one input brings several characters.
            // Space is blocked separately in PreviewKeyDown because a TextBox does not raise
            // PreviewTextInput for it.
            e.Handled = !e.Text.All(char.IsLetterOrDigit);
        }

        /// <summary>
        /// Only Space is blocked here; every other key passes through to PreviewTextInput.
        /// </summary>
        private void txtUsername_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = e.Key == Key.Space;
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Uses the same margins as Window_SizeChanged, so both paths leave the grid alike.
        /// </summary>
        private void btnMaximize_Click(object sender, RoutedEventArgs e)
        {
            if (this.WindowState == System.Windows.WindowState.Normal)
            {
                this.WindowState = System.Windows.WindowState.Maximized;
                griddy.Margin = new Thickness(8);
            }
            else
            {
                this.WindowState = System.Windows.WindowState.Normal;
                griddy.Margin = new Thickness(0);
            }
        }

        private void btnMinimize_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = System.Windows.WindowState.Minimized;
        }

        /// <summary>
        /// A left press on any part of the window that doesn't handle it starts a drag.
        /// </summary>
        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
                this.DragMove();
        }

        /// <summary>
        /// Keeps the grid margin in step with the window state when it changes by a route other
        /// than btnMaximize_Click.
        /// </summary>
        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (WindowState == WindowState.Normal)
            {
                griddy.Margin = new Thickness(0);
            }
            else if (WindowState == WindowState.Maximized)
            {
                griddy.Margin = new Thickness(8);
            }
        }

        /// <summary>
        /// Reloads the open panel from the first selected row with refresh true, so it doesn't fade
        /// in again.
        /// </summary>
        private void btnRefresh_Click(object sender, RoutedEventArgs e)
        {
            btnRefresh.Visibility = Visibility.Collapsed;
            lblErrorProperties.Visibility = Visibility.Collapsed;
            LoadProperties((UserItem)listView1.SelectedItems[0], true);
        }

        /// <summary>
        /// A Height of NaN means automatic height in WPF.
        /// </summary>
        private void cmbLanguages_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            cbiSelectedLanguage = (ComboBoxItem)cmbLanguages.SelectedItem;
            cbiSelectedLanguage.Height = double.NaN;
        }

        /// <summary>
        /// Closes the warning without running its action. The Yes handler stays attached until the
        /// next ShowWarning replaces it.
        /// </summary>
        private void btnNo_Click(object sender, RoutedEventArgs e)
        {
            HideWarning();
        }
    }
}
