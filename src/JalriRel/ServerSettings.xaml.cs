/*
 * Lets a user view and edit server settings, which travel as one delimited string. Refresh splits
 * an incoming settings string on '█' into nineteen fields and fills the text boxes, check boxes
 * and the IP and profanity lists, whose entries are joined by '░'. btnOK_Click rebuilds a string
 * with the same field order and sends it through client.SendCmd. The client is read from the chat
 * passed to the constructor only when the window loads, so commands can be sent only after
 * Window_Loaded has run. Closing the window only hides it, so one instance keeps its controls and
 * is refilled by later Refresh calls.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.DirectoryServices;
using Microsoft.Win32;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Client;
using System.Linq;
using JalriRel;

namespace JalriRel
{
    /// <summary>
    /// Interaction logic for ServerSettings.xaml
    /// </summary>
    public partial class ServerSettings : Window
    {
        /// <summary>
        /// Set from chat.Client in Window_Loaded, not in the constructor, so it stays null until
        /// the window has loaded; btnOK_Click and btnEmailTest_Click send through it.
        /// </summary>
        public Client.CL client;
        /// <summary>
        /// Supplied by the constructor; Refresh also writes the parsed language codes into its
        /// AvailableLanguages.
        /// </summary>
        public Client.Chat chat;

        public ServerSettings(Chat _Chat)
        {
            InitializeComponent();
            chat = _Chat;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            client = chat.Client;

            // On a major OS version of 5 or lower the icon is left unset and the window keeps
            // whatever icon it already has.
            if (Environment.OSVersion.Version.Major > 5) //is windows aero capable
            {
                Uri iconUri = new Uri("pack://application:,,,/Icon.ico");
                this.Icon = BitmapFrame.Create(iconUri);
            }
        }

        private void tabControl1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        private void btnRemIP_Click(object sender, RoutedEventArgs e)
        {
            // The selection is copied into a separate list first, because removing items from
            // lstIPs changes SelectedItems, which would still be enumerated otherwise.
            List<ListBoxItem> itemList = new List<ListBoxItem>();
            if (this.lstIPs.SelectedItems.Count > 0)
            {
                foreach (ListBoxItem item in this.lstIPs.SelectedItems)
                {
                    itemList.Add(item);
                }

                foreach (ListBoxItem item in itemList)
                {
                    this.lstIPs.Items.Remove(item);
                }
            }
        }

        private void AddIP()
        {
            // Only empty text is rejected; text of spaces, or a value already in the list, is
            // added as typed.
            if (this.txtIP.Text.Length > 0)
            {
                ListBoxItem newItem = new ListBoxItem();

                newItem.Content = this.txtIP.Text;
                this.lstIPs.Items.Add(newItem);
                // Clearing the box means a second Return press has nothing to add, so it cannot
                // add the same entry twice.
                this.txtIP.Text = string.Empty;
            }
        }

        private void btnAddIP_Click(object sender, RoutedEventArgs e)
        {
            AddIP();
        }

        private void txtProfanity_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // This reads the live keyboard state rather than e.Key, so a key pressed while Return
            // is held down also triggers an add.
            if (Keyboard.IsKeyDown(Key.Return)) AddProfanity();
        }

        private void btnRemProfanitiy_Click(object sender, RoutedEventArgs e)
        {
            // The same copy-then-remove pattern as btnRemIP_Click, for the same reason.
            List<ListBoxItem> itemList = new List<ListBoxItem>();
            if (this.lstProfanities.SelectedItems.Count > 0)
            {
                foreach (ListBoxItem item in this.lstProfanities.SelectedItems)
                {
                    itemList.Add(item);
                }

                foreach (ListBoxItem item in itemList)
                {
                    this.lstProfanities.Items.Remove(item);
                }
            }
        }

        private void AddProfanity()
        {
            if (this.txtProfanity.Text.Length > 0)
            {
                ListBoxItem newItem = new ListBoxItem();

                newItem.Content = this.txtProfanity.Text;
                this.lstProfanities.Items.Add(newItem);
                this.txtProfanity.Text = string.Empty;
            }
        }

        private void btnAddProfanity_Click(object sender, RoutedEventArgs e)
        {
            AddProfanity();
        }

        private void txtIP_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.Return)) AddIP();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Cancelling keeps the window object alive so it can be shown again, and
            // btnClose_Click ends up here too. Resetting the email test label and button means the
            // next showing starts without old result text.
            e.Cancel = true;
            this.Visibility = System.Windows.Visibility.Hidden;
            lblEmailTestResult.Text = "";
            btnEmailTest.IsEnabled = true;
        }

        public void Refresh(string SettingsString)
        {
            //remove all children from the list
            this.lstIPs.Items.Clear();
            this.lstProfanities.Items.Clear();

            // The array needs at least nineteen entries; with fewer, indexing throws part way,
            // after the lists above have already been cleared.
            string[] cmdArray = SettingsString.Split('█');
            this.txtServerName.Text = cmdArray[0];
            this.txtPort.Text = cmdArray[1];
            // '▓' stands for a line break inside a field; btnOK_Click turns "\r\n" back into '▓'
            // when sending.
            this.txtWelcomeMsg.Text = cmdArray[2].Replace("▓", "\r\n");
            this.txtEULA.Text = cmdArray[3].Replace("▓", "\r\n");
            this.txtBackground.Text = cmdArray[4];
            this.txtTranslatorAccountKey.Text = cmdArray[5];
            // Field 6 holds the inverse of the check box, and btnOK_Click negates it again.
            // bool.Parse accepts "True" or "False" in any case and throws FormatException on other
            // text.
            this.chkProfanities.IsChecked = !bool.Parse(cmdArray[6]);
            this.chkRegistration.IsChecked = bool.Parse(cmdArray[7]);
            // Empty entries are skipped, so an empty field yields an empty list, and "a░░b" yields
            // just the two items "a" and "b".
            string[] ips = cmdArray[8].Split('░');
            foreach (var s in ips)
            {
                if (s.Length == 0) continue ;
                ListBoxItem item = new ListBoxItem();
                item.Content = s ;
                this.lstIPs.Items.Add(item);
            }


            this.txtEmailServer.Text = cmdArray[9];
            this.txtEmailPort.Text = cmdArray[10];
            this.txtEmailFrom.Text = cmdArray[11];
            this.txtEmailSupport.Text = cmdArray[12];
            this.chkEmailSSL.IsChecked = bool.Parse(cmdArray[13]); 

            string[] profanities = cmdArray[14].Split('░');
            foreach (var s in profanities)
            {
                if (s.Length == 0) continue;
                ListBoxItem item = new ListBoxItem();
                item.Content = s;
                this.lstProfanities.Items.Add(item);
            }

            this.chkAutoCloseRooms.IsChecked = bool.Parse(cmdArray[15]);
            // Codes are uppercased here, but the language list boxes are left alone; only
            // AddLanguage, RemoveLanguage and the language buttons move their items.
            this.chat.AvailableLanguages = cmdArray[16].ToUpper().Split('░') ;

            this.txtMaxConnections.Text = cmdArray[17];
            this.chkPublish.IsChecked = bool.Parse(cmdArray[18]);
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // The window is hidden before the string is built and sent, so it disappears whatever
            // the outcome of the send.
            this.Visibility = System.Windows.Visibility.Hidden;
            string strIP = string.Empty;
            foreach (ListBoxItem item in this.lstIPs.Items)
            {
                // Each entry is prefixed with '░'. For example, entries "a" and "b" give "░a░b",
                // and the next step cuts the leading '░' to leave "a░b". No entries leave the
                // empty string.
                strIP += "░" + item.Content;
            }

            if (strIP.Length > 1) strIP = strIP.Remove(0, 1);

            string strProfanities = string.Empty;
            foreach (ListBoxItem item in this.lstProfanities.Items)
            {
                strProfanities += "░" + item.Content;
            }

            // The same trimming as for the IP list.
            if (strProfanities.Length > 1) strProfanities = strProfanities.Remove(0, 1);

            string strAvailableLanguages = string.Empty;
            foreach (ListBoxItem item in this.lstAvailableLang.Items)
            {
                // The Tag, not the visible Content, is sent, so the same codes are written that
                // RemoveLanguage and AddLanguage compare against.
                strAvailableLanguages += "░" + item.Tag;
            }

            if (strAvailableLanguages.Length > 1) strAvailableLanguages = strAvailableLanguages.Remove(0, 1);

            // A bool? ToString gives "True" or "False", which bool.Parse in Refresh accepts. The
            // line breaks of the welcome text and the EULA go out as '▓', as Refresh reads them;
            // the other free-text fields are sent as typed, so a '█' or '░' inside them would shift
            // or split the fields.
            string ret = "♣UpdateServerSettings♣" + this.txtServerName.Text + "█" +
                this.txtPort.Text + "█" + this.txtWelcomeMsg.Text.Replace("\r\n", "▓") + "█" + this.txtEULA.Text.Replace("\r\n", "▓") + "█" +
                this.txtBackground.Text + "█" + this.txtTranslatorAccountKey.Text + "█" + (!this.chkProfanities.IsChecked).ToString() + "█" + 
                this.chkRegistration.IsChecked.ToString() + "█" + strIP + "█" + this.txtEmailServer.Text + "█" + this.txtEmailPort.Text + "█" +
                this.txtEmailFrom.Text + "█" + this.txtEmailSupport.Text + "█" + this.chkEmailSSL.IsChecked.ToString() + "█" + strProfanities +
                "█" + this.chkAutoCloseRooms.IsChecked.ToString() + "█" + strAvailableLanguages + "█" + this.txtMaxConnections.Text + "█" +
                this.chkPublish.IsChecked.ToString();

           // 0 = server name
           // 1 = port
           // 2 = welcome message
           // 3 = EULA
           // 4 = background
           // 5 = translator key
           // 6 = Profanities off
           // 7 = email registration

           // 8 = IPs
           // 9 = email server
           // 10 = email port
           // 11 = email from
           // 12 = email support
           // 13 = email SSL
           // 14 = Pofanities
           // 15 = auto close rooms
           // 16 = availablelangs
           // 17 = max connections
           // 18 = publish

            client.SendCmd(ret);
        }

        /// <summary>
        /// Only hides the window. Edits stay in the controls until the next Refresh overwrites
        /// them.
        /// </summary>
        private void bntCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Visibility = System.Windows.Visibility.Hidden;
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            // Close raises Window_Closing, which cancels the close and hides the window instead.
            this.Close();
        }

        private void btnMaximize_Click(object sender, RoutedEventArgs e)
        {
            if (this.WindowState == System.Windows.WindowState.Normal)
            {
                this.WindowState = System.Windows.WindowState.Maximized;
                // An 8-unit margin is applied while maximized and removed in the normal state;
                // Window_SizeChanged keeps the same rule.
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

        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only the left button starts DragMove, which lets the window be moved by dragging the
            // grid.
            if (e.ChangedButton == MouseButton.Left) this.DragMove();
        }

        private void griddy_SizeChanged(object sender, SizeChangedEventArgs e)
        {
           
        }

        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Repeats the margin rule of btnMaximize_Click, so state changes made without that
            // button still get the right margin.
            if (this.WindowState == System.Windows.WindowState.Normal)
            {
                griddy.Margin = new Thickness(0);
            }
            else if (this.WindowState == System.Windows.WindowState.Maximized)
            {
                griddy.Margin = new Thickness(8);
            }
        }

        private void btnEmailTest_Click(object sender, RoutedEventArgs e)
        {
            // Only the mail server, port, SSL flag and sender address are sent, joined by '█' in
            // that order; the support address is not included.
            client.SendCmd("♣EmailTest♣" + this.txtEmailServer.Text + "█" +
                this.txtEmailPort.Text + "█" + this.chkEmailSSL.IsChecked.ToString() + "█" + this.txtEmailFrom.Text);

            // The button stays disabled until Window_Closing enables it again, so a second test
            // cannot be started from this showing.
            btnEmailTest.IsEnabled = false;
            lblEmailTestResult.Text = "Please wait...";
        }

        public void RemoveLanguage(string LangCode)
        {
            ListBoxItem itemToRemove = null;
            // The loop does not stop at a match, so with duplicate tags the last matching item is
            // the one moved; at most one item moves per call.
            foreach (ListBoxItem item in this.lstAvailableLang.Items)
            {
                if (item.Tag.ToString() == LangCode)
                {
                    itemToRemove = item;
                }
            }
            if (itemToRemove != null)
            {
                // The same ListBoxItem object moves between lists, so its Tag and Content go with
                // it. An unknown code changes nothing.
                this.lstAvailableLang.Items.Remove(itemToRemove);
                this.lstUnAvailableLang.Items.Add(itemToRemove);
            }
        }
        
        public void AddLanguage(string LangCode)
        {
            ListBoxItem itemToRemove = null;
            // The mirror of RemoveLanguage, moving a tagged item from the unavailable list to the
            // available one.
            foreach (ListBoxItem item in this.lstUnAvailableLang.Items)
            {
                if (item.Tag.ToString() == LangCode)
                {
                    itemToRemove = item;
                }
            }
            if (itemToRemove != null)
            {
                this.lstUnAvailableLang.Items.Remove(itemToRemove);
                this.lstAvailableLang.Items.Add(itemToRemove);
            }
        }

        private void btnAddLang_Click(object sender, RoutedEventArgs e)
        {
            // The selected items are copied before moving them, since removing them from
            // lstUnAvailableLang alters SelectedItems.
            List<ListBoxItem> itemList = new List<ListBoxItem>();
            if (this.lstUnAvailableLang.SelectedItems.Count > 0)
            {
                foreach (ListBoxItem item in this.lstUnAvailableLang.SelectedItems)
                {
                    itemList.Add(item);
                }

                foreach (ListBoxItem item in itemList)
                {
                    this.lstUnAvailableLang.Items.Remove(item);
                    this.lstAvailableLang.Items.Add(item);

                }
            }
        }

        private void btnRemoveLang_Click(object sender, RoutedEventArgs e)
        {
            // The same copy-then-move pattern, in the opposite direction.
            List<ListBoxItem> itemList = new List<ListBoxItem>();
            if (this.lstAvailableLang.SelectedItems.Count > 0)
            {
                foreach (ListBoxItem item in this.lstAvailableLang.SelectedItems)
                {
                    itemList.Add(item);
                }

                foreach (ListBoxItem item in itemList)
                {
                    this.lstAvailableLang.Items.Remove(item);
                    this.lstUnAvailableLang.Items.Add(item);
                }
            }
        }

        private void btnAddAllLang_Click(object sender, RoutedEventArgs e)
        {
            // Every item is copied first, because removing from Items while enumerating it would
            // invalidate the loop.
            List<ListBoxItem> itemList = new List<ListBoxItem>();
            if (this.lstUnAvailableLang.Items.Count > 0)
            {
                foreach (ListBoxItem item in this.lstUnAvailableLang.Items)
                {
                    itemList.Add(item);
                }

                foreach (ListBoxItem item in itemList)
                {
                    this.lstUnAvailableLang.Items.Remove(item);
                    this.lstAvailableLang.Items.Add(item);

                }
            }
        }

        private void btnRemAllLang_Click(object sender, RoutedEventArgs e)
        {
            // Moves every available language back to the unavailable list, again working from a
            // copy of Items.
            List<ListBoxItem> itemList = new List<ListBoxItem>();
            if (this.lstAvailableLang.Items.Count > 0)
            {
                foreach (ListBoxItem item in this.lstAvailableLang.Items)
                {
                    itemList.Add(item);
                }

                foreach (ListBoxItem item in itemList)
                {
                    this.lstAvailableLang.Items.Remove(item);
                    this.lstUnAvailableLang.Items.Add(item);

                }
            }
        }

        /// <summary>
        /// This lets only digit characters into the numeric boxes, also when one input brings
        /// several. Pasted text does not raise this event.
        /// </summary>
        private void txtNumber_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // The check covers the whole composed text, so a composition with any non-digit is
            // dropped entirely.
            if (!e.Text.All(Char.IsDigit))
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Caps the value when focus leaves the box: a port stops at 65535, the highest TCP port,
        /// and the max connections box at 30; so do digits too many for an int. Non-numeric and
        /// empty text are left as they are.
        /// </summary>
        private void txtNumber_LostFocus(object sender, RoutedEventArgs e)
        {
            int value;
            string text = ((TextBox)sender).Text;
            if (((TextBox)sender).Name == "txtMaxConnections")
            {
                // For example, "45" parses and exceeds 30, so it becomes "30", while "12" stays.
                // "99999999999" fails to parse but is all digits, so it also becomes "30".
                if (int.TryParse(text, out value) ? value > 30 : text.Length > 0 && text.All(Char.IsDigit))
                {
                    ((TextBox)sender).Text = "30";
                }
            }
            else
            {
                // For example, "70000" becomes "65535", and "8080" is kept. "12a" fails to parse
                // and is not all digits, so it is left unchanged.
                if (int.TryParse(text, out value) ? value > 65535 : text.Length > 0 && text.All(Char.IsDigit))
                {
                    ((TextBox)sender).Text = "65535";
                }
            }
        }

    }
}
