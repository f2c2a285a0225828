/*
 * Shows one chat room in a list. Its property setters write the room name, owner and counts into
 * labels, and the room's owner or an admin sees a close button. Focusing the item highlights it
 * and hides participants in chat.tabItem1 who are not in UserNames (room number 0 shows everyone),
 * and losing focus shows them all again. Double-clicking selects the open Room tab with the same
 * number or, if there is none, asks to invite the current user; dropping a participant sends an
 * invite for that user when ToolBox.CanDropUser allows it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace JalriRel
{
    /// <summary>
    /// Interaction logic for roomItem.xaml
    /// </summary>
    public partial class RoomItem : UserControl
    {
        #region Fields
        /// <summary>
        /// Both arrays are matched with case-sensitive Contains against Participant.Username; null
        /// means no list, and such a check then counts as false.
        /// </summary>
        public string[] UserNames;
        public string[] Invites;

        private string _RoomName;
        private string _Owner;
        private int _ParticipantCount;
        private int _InvitedCount;
        private int _RoomNumber;


        public bool _IsSelected;

        #endregion



        #region Properties
        public String Roomname
        {
            get { return _RoomName; }
            set
            {
                _RoomName = value;
                lblRoomName.Content = value;
            }
        }

        public String Owner
        {
            get { return _Owner; }
            set
            {
                _Owner = value;
                // An owner of "host" is shown as "[host]".
                lblOwner.Content = "[" + value + "]";
                // The username comparison ignores case through ToUpper. The owner styling is only
                // ever applied here and never reset, so setting Owner again to someone else leaves
                // it in place.
                if (chat != null)
                    if (chat.Client.Username.ToUpper() == value.ToUpper())
                    {
                        lblOwner.Foreground = new SolidColorBrush(Colors.SkyBlue);
                        rectangle2.Stroke = new SolidColorBrush(Colors.DarkGoldenrod);
                        // Alpha 98 out of 255 makes this fill roughly 38 percent opaque.
                        rectangle2.Fill = new SolidColorBrush( Color.FromArgb(98,98,98,00));
                        btnClose.Visibility = System.Windows.Visibility.Visible;
                    }
            }
        }
        public int ParticipantsCount
        {
            get { return _ParticipantCount; }
            set
            {
                _ParticipantCount = value;
                lblParticipants.Content = "Particpants: " + value.ToString();
            }
        }
        public int InvitedCount
        {
            get { return _InvitedCount; }
            set
            {
                _InvitedCount = value;
                lblInvited.Content = "Invites: " + value.ToString();
            }
        }
        /// <summary>
        /// Room number 0 is special in the focus handler, and the number is both the match key for
        /// Room tabs and the target passed to SendMsg.
        /// </summary>
        public int RoomNumber
        {
            get { return _RoomNumber; }
            set
            {
                _RoomNumber = value;
            }
        }
        /// <summary>
        /// Set on focus and cleared when focus is lost; the setter changes no visuals.
        /// </summary>
        public bool IsSelected
        {
            get { return _IsSelected; }
            set 
            { 
                _IsSelected = value;
            }
        }
        #endregion


        public Client.Chat chat = null;

        /// <summary>
        /// The Chat must not be null, since its Admin flag is read at once; admins get the close
        /// button on every room.
        /// </summary>
        public RoomItem(Client.Chat c)
        {
            InitializeComponent();
            chat = c;
            if (chat.Admin)
            {
                btnClose.Visibility = System.Windows.Visibility.Visible;
            }
        }


        #region Events
        private void Grid_MouseEnter(object sender, MouseEventArgs e)
        {
            // Skipped while focused, so the hover tint does not overwrite the focus highlight.
            if (!this.IsFocused)
            {
                Rectangle.Fill = new SolidColorBrush(Color.FromArgb(18, 00, 50, 255));
            }
        }
        private void Grid_MouseLeave(object sender, MouseEventArgs e)
        {
            if(!this.IsFocused)
            {
                Rectangle.Fill = new SolidColorBrush(Color.FromArgb(18, 57, 57, 57));
            }
        }

        private void RoomItem_MouseUp(object sender, MouseButtonEventArgs e)
        {
            
        }
        private void roomItem_GotFocus(object sender, RoutedEventArgs e)
        {
            Rectangle.Fill = new SolidColorBrush(Color.FromArgb(50, 00, 50, 200));
            this.IsSelected = true;
            // With UserNames {"a","b"} and participants a, b and c, only c is hidden. This loop
            // only hides participants; making them visible again is left to the LostFocus handler.
            foreach (Participant par in chat.tabItem1.participants)
            {
                // Room 0 shows every participant, whatever UserNames holds.
                if (this.RoomNumber == 0)
                {
                    par.Visibility = System.Windows.Visibility.Visible;
                    continue;
                }
                // With a null UserNames nobody is hidden.
                if(UserNames != null)
                if (!UserNames.Contains(par.Username)) par.Visibility = System.Windows.Visibility.Hidden;
            }
        }
        private void roomItem_LostFocus(object sender, RoutedEventArgs e)
        {
            Rectangle.Fill = new SolidColorBrush(Color.FromArgb(18, 57, 57, 57));
                foreach (Participant par in chat.tabItem1.participants)
                {
                    par.Visibility = System.Windows.Visibility.Visible;
                }
                this.IsSelected = false;
        }
        private void roomItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Stays unhandled unless a matching tab is found. The loop does not stop at the first
            // match, so every Room with this number is selected.
            e.Handled = false;
            bool itemFound = false;
            foreach (Client.Room room in chat.tabControl1.Items)
            {
                if(room.RoomNumber == this.RoomNumber)
                {
                    room.IsSelected = true;
                    room.Focus();
                    itemFound = true;
                    e.Handled = true;
                }
            }
            if (!itemFound)
            {
                // The request names the current user, joined by the ░ character to "true", and
                // goes to this room's number.
                chat.Client.SendMsg("/INVITE " + chat.Client.Username +"░"+"true", this.RoomNumber);
            }
        }
        private void roomItem_Drop(object sender, DragEventArgs e)
        {
            // No DragLeave follows a drop, so the drag highlight is cleared here.
            roomItem_DragLeave(sender, e);
            // Only a participant can be dropped; a file or text is ignored.
            if (!e.Data.GetDataPresent(typeof(Participant))) return;
            // Whether the user is already in the room or invited is passed to ToolBox.CanDropUser,
            // which makes the decision.
            bool is_in_room = false;
            if (UserNames != null)
                is_in_room = UserNames.Contains(((Participant)e.Data.GetData(typeof(Participant))).Username);
            bool is_invited = false;
            if (Invites != null)
                is_invited = Invites.Contains(((Participant)e.Data.GetData(typeof(Participant))).Username);
            if (ToolBox.CanDropUser(this.RoomNumber, this.Owner, is_in_room, is_invited))
            {
                try
                {
                    // A failed cast or a failing SendMsg is swallowed by the catch, and with a
                    // null chat nothing is sent.
                    Participant par = e.Data.GetData(typeof(Participant)) as Participant;
                    if (chat != null)
                    {
                        // Unlike the double-click request, this one names the dropped user and is
                        // marked "auto".
                        chat.Client.SendMsg("/INVITE " + par.Username +"░"+"auto", this.RoomNumber);
                    }
                }
                catch
                {
                    // do nothing
                }
            }
        }
        #endregion

        #region OldCode - 20141211
        private void roomItem_Loaded(object sender, RoutedEventArgs e)
        {

        }
        #endregion

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            // The item leaves the panel straight after the command is sent, without waiting for
            // any reply.
            chat.Client.SendCmd("♣closeroom♣" + this.RoomNumber);
            chat.pnlRoomItems.Children.Remove(this);
        }

        private void roomItem_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Marking the event handled stops it going further up the tree, and Focus raises
            // GotFocus, which does the highlighting and filtering.
            e.Handled = true;
            this.Focus();
        }

        private void roomItem_DragLeave(object sender, DragEventArgs e)
        {
            // The same idle tint that LostFocus and MouseLeave use; Drop calls this too, to clear
            // the drag colour.
            Rectangle.Fill = new SolidColorBrush(Color.FromArgb(18, 57, 57, 57));
        }

        private void roomItem_DragOver(object sender, DragEventArgs e)
        {
            // A file or text is no participant, and shows red like a refused drop.
            bool is_participant = e.Data.GetDataPresent(typeof(Participant));
            bool is_in_room = false;
            if(is_participant && UserNames != null)
                is_in_room = UserNames.Contains(((Participant)e.Data.GetData(typeof(Participant))).Username);
            bool is_invited = false;
            if (is_participant && Invites != null)
                is_invited = Invites.Contains(((Participant)e.Data.GetData(typeof(Participant))).Username);

            // Checking is_participant first keeps anything other than a participant from reaching
            // CanDropUser. Allowed drops tint green and refused ones red, both at alpha 50.
            if (is_participant && ToolBox.CanDropUser(this.RoomNumber, this.Owner, is_in_room, is_invited))
            {
                Rectangle.Fill = new SolidColorBrush(Color.FromArgb(50, 134, 214, 20));
            }
            else
            {
                Rectangle.Fill = new SolidColorBrush(Color.FromArgb(50, 214, 20, 20));
            }
        }



        private void btnEdit_Click(object sender, RoutedEventArgs e)
        {

        }

    }

}
