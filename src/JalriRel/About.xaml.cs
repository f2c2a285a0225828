/*
 * Code-behind for a small window whose handlers start a mail address or web pages through
 * Process.Start, let a left-button drag move the window, and close it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Diagnostics;
namespace JalriRel
{
    /// <summary>
    /// Interaction logic for About.xaml
    /// </summary>
    public partial class About : Window
    {
        /// <summary>
        /// InitializeComponent loads the XAML and attaches the named handlers, so it has to run
        /// before the window is shown.
        /// </summary>
        public About()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

        }

        private void textBlock4_MouseUp(object sender, MouseButtonEventArgs e)
        {
            Process.Start("mailto:author@mail.example");
        }
        private void button1_Click(object sender, RoutedEventArgs e)
        {
            Process.Start("http://www.social.example/author");
        }
        private void button2_Click(object sender, RoutedEventArgs e)
        {
            Process.Start("http://www.social.example/chatapp");
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {

        }



        private void Grid_KeyDown(object sender, KeyEventArgs e)
        {

        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove may only be called while the left mouse button is down and throws
            // otherwise, so other buttons are filtered out here.
            if (e.ChangedButton == MouseButton.Left)
                this.DragMove();
        }

        private void btnClose_Click_1(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
