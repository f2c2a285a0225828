namespace Client
{
    using System.Net.Sockets;
    using System.Windows;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    using System.Windows.Forms;
    using System.Windows.Controls;
    using System.ComponentModel;

    using JalriRel;


    /// <summary>
    /// Main window of the chat client.
    /// </summary>
    public partial class MainWindow: Window
    {
        public CL client;
        public MainWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// On Window Load.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Wired to the window's Closing event in MainWindow.xaml.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Clearing Cancel lets the window close every time, even if an earlier Closing handler
            // asked to keep it open.
            e.Cancel = false;
        }

        private void bnSend_Click(object sender, RoutedEventArgs e)
        {
        }

        private void button1_Click(object sender, RoutedEventArgs e)
        {
        }

        private void richTextBox1_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
        }

        private void button1_Click_1(object sender, RoutedEventArgs e)
        {
        }

        public void AddMessage(string From, string Message, bool Private, bool ServerMsg)
        {
            // The sender name goes into DispalyName and the server-message flag passes through
            // unchanged; a private message gets the green of the chat's private messages. The
            // entry is built here and no reference to it is kept.
            new msg{Message = Message, DispalyName = From, ServerMsg = ServerMsg, BackColour = Private ? Color.FromArgb(30, 0, 255, 40) : default(Color)}.Build();
        }
    }
}
