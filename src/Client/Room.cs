using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using JalriRel;

namespace Client
{
    /// <summary>
    /// One tab of the chat window: the main chat, the room list, a server room or a conversation
    /// opened from file. Tabs made in code show their own MsgStack; tabs declared in XAML keep
    /// their XAML content, and the main chat's MsgStack and Scroll are the chat window's own.
    /// </summary>
    public class Room : TabItem, IDisposable
    {
        public Chat chat;
        public int RoomNumber;
        public string Owner;
        public bool Public;
        public bool AutoClose;
        public string WelcomeMsg;
        public List<Participant> participants = new List<Participant>();
        public StackPanel MsgStack = new StackPanel();
        public ScrollViewer Scroll = new ScrollViewer();
        public bool AutoScroll = true;
        public bool NewMessage;
        public bool OpenedFromFile;
        public string FileName;
        public Participant SelectedParticipant;

        public Room()
        {
            Scroll.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            // The chat window's participant panel stands over the right 180 of the tab.
            Scroll.Margin = new Thickness(0, 0, 180, 0);
            Scroll.Content = MsgStack;
            Content = Scroll;
        }

        /// <summary>
        /// The tab header.
        /// </summary>
        public string DisplayName
        {
            get { return Header as string; }
            set { Header = value; }
        }

        /// <summary>
        /// Live server rooms, which get a copy of the messages sent to every room.
        /// </summary>
        public bool CanReceiveMessages
        {
            get { return RoomNumber > 0 && !OpenedFromFile; }
        }

        public void ScrollRefresh()
        {
            if (AutoScroll) Scroll.ScrollToEnd();
        }

        /// <summary>
        /// Marks the header of a tab that is not selected: orange for a new message, bold alone for
        /// a new room. Selecting the tab clears the mark.
        /// </summary>
        public void Flash(bool NewMsg)
        {
            if (IsSelected) return;
            FontWeight = FontWeights.Bold;
            if (NewMsg) Foreground = new SolidColorBrush(Colors.Orange);
        }

        protected override void OnSelected(RoutedEventArgs e)
        {
            base.OnSelected(e);
            ClearValue(FontWeightProperty);
            ClearValue(ForegroundProperty);
            NewMessage = false;
        }

        public void Dispose()
        {
            foreach (msg m in MsgStack.Children)
            {
                m.Dispose();
            }
        }
    }
}
