/*
 * Drives the account registration window: it checks the name, username, email, passwords and terms
 * box in a fixed order and shows the first problem in an error panel. When every check passes, it
 * sends the data through client.Register. The panel is faded in by fade, which also animates a
 * blur over the form through SetMask. Dismissing the panel runs the reverse, and
 * storyboard_Completed collapses the panel once a fade-out ends. On success the login window
 * receives the username and password and logs in, and finished stops Window_Closing from showing
 * that window again.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.IO;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using JalriRel;

namespace Client
{
    /// <summary>
    /// Interaction logic for Register.xaml
    /// </summary>
    public partial class Register : Window
    {
        /// <summary>
        /// Never assigned in this class, so it must be set from outside before Register is clicked;
        /// it is only used to send the registration request.
        /// </summary>
        public CL client;
        /// <summary>
        /// Must be set before the window loads: Window_Loaded reads its VideoBackground, closing
        /// shows it again, and a successful registration fills its fields and calls DoLogin.
        /// </summary>
        public Login loginfrm;

        /// <summary>
        /// Set only after a successful registration, so that closing this window does not show the
        /// login window again.
        /// </summary>
        public Boolean finished = false;
        /// <summary>
        /// Direction of the most recent fade; storyboard_Completed reads it to decide whether to
        /// collapse the error panel.
        /// </summary>
        private bool fadein;
        /// <summary>
        /// Whether the blur is currently on, so that SetMask only sets From and To when the
        /// requested state differs.
        /// </summary>
        private bool maskon;
        //DropShadowEffect
        DropShadowEffect dropShaddow = new DropShadowEffect();

        public Register()
        {
            InitializeComponent();         
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            //Load Icon
            Uri iconUri;
            // Windows versions with a major number above 5 get the .ico icon; older ones get a
            // PNG, and the grid margin is set to zero.
            if (Environment.OSVersion.Version.Major > 5)
            {
                iconUri = new Uri("pack://application:,,,/Icon.ico", UriKind.RelativeOrAbsolute);
                this.Icon = BitmapFrame.Create(iconUri);
            }
            else
            {
                iconUri = new Uri("pack://application:,,,/Images/TorvoraChatIcon.png", UriKind.RelativeOrAbsolute);
                this.Icon = BitmapFrame.Create(iconUri);
                // Fix for TitleBar
                this.grid.Margin = new Thickness(0);
            }

            // With a video background, one shared DropShadowEffect instance is applied to all
            // seven labels and the terms box.
            if (loginfrm.VideoBackground)
            {
                dropShaddow.ShadowDepth = 1;
                dropShaddow.Direction = 330;
                dropShaddow.Color = Colors.Black;
                dropShaddow.Opacity = 0.5;
                dropShaddow.BlurRadius = 2.5;

                label1.Effect = dropShaddow;
                label2.Effect = dropShaddow;
                label3.Effect = dropShaddow;
                label4.Effect = dropShaddow;
                label5.Effect = dropShaddow;
                label6.Effect = dropShaddow;
                label7.Effect = dropShaddow;
                chkTerms.Effect = dropShaddow;
            }


        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Runs on every close, including Cancel and the title-bar close button; unless
        /// registration finished, the login window is shown again.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (!finished) loginfrm.Show();
        }

        /// <summary>
        /// Puts the message in the error panel, makes the panel visible and fades it in with the
        /// form blurred; it stays until button1_Click_1 fades it out.
        /// </summary>
        public void ShowMessage(string Message)
        {
            CanvasErr.Visibility = Visibility.Visible;
            txtErr.Text = Message;
            fade(true, true);
        }

        private void fade(bool IN, bool blur = true)
        {
            // Stored before the animation starts, so that the Completed handler sees the direction
            // of this fade.
            fadein = IN;
            if (blur) SetMask(IN);

            // Create a DoubleAnimation to fade the error panel
            Storyboard storyboard = new Storyboard();
            TimeSpan duration = new TimeSpan(0, 0, 0, 0, 150);
            DoubleAnimation animation = new DoubleAnimation();

            storyboard.Completed += new EventHandler(storyboard_Completed);

            if (IN)
            {
                animation.From = 0.0;
                animation.To = 1.0;
            }
            else
            {
                animation.From = 1.0;
                animation.To = 0.0;
            }
            animation.Duration = new Duration(duration);

            // Configure the animation to target the property Opacity
            Storyboard.SetTargetName(animation, CanvasErr.Name);
            // Opacity of CanvasErr goes from 0 to 1 on fade-in and from 1 to 0 on fade-out over
            // 150 ms; Begin(this) resolves the target by name within this window's name scope.
            Storyboard.SetTargetProperty(animation, new PropertyPath(UIElement.OpacityProperty));

            // Add the animation to the storyboard
            storyboard.Children.Add(animation);
            storyboard.Begin(this);
        }

        /// <summary>
        /// Creates a fresh BlurEffect, gives it to the form controls and the video, and animates
        /// its radius between 0 and 5 over 0.2 seconds. The effect is registered as blurEffect only
        /// while the storyboard starts, because the storyboard finds its target by name.
        /// Unregistering it afterwards lets the next call register the same name again without a
        /// duplicate-name error.
        /// </summary>
        private void SetMask(Boolean MaskOn)
        {
            Storyboard storyboard = new Storyboard();
            DoubleAnimation animation = new DoubleAnimation();
            storyboard.Completed += new EventHandler(storyboard_Completed);

            BlurEffect blurEffect = new BlurEffect();
            this.RegisterName("blurEffect", blurEffect);
            blurEffect.Radius = 0;

            // Assigning this effect replaces any earlier one on each control, including the drop
            // shadow set on the labels and terms box in Window_Loaded.
            btnRegister.Effect = blurEffect;
            btnCancel.Effect = blurEffect;
            txtPassword.Effect = blurEffect;
            txtUsername.Effect = blurEffect;

            label1.Effect = blurEffect;
            label2.Effect = blurEffect;
            label3.Effect = blurEffect;
            label4.Effect = blurEffect;
            label5.Effect = blurEffect;
            label6.Effect = blurEffect;
            label7.Effect = blurEffect;

            chkTerms.Effect = blurEffect;

            mediaElement1.Effect = blurEffect;

            txtEmail.Effect = blurEffect;
            txtEULA.Effect = blurEffect;

            txtName.Effect = blurEffect;
            txtPassword.Effect = blurEffect;
            txtPassword2.Effect = blurEffect;
            txtUsername.Effect = blurEffect;

                // Only a change of state sets the range: off to on animates the radius from 0 to
                // 5, and on to off animates it from 5 to 0.
                if (MaskOn & !maskon)
                {
                    animation.From = 0.0;
                    animation.To = 5.0;
                }
                else if (!MaskOn & maskon)
                {
                    animation.From = 5.0;
                    animation.To = 0.0;
                }

                animation.Duration = new Duration(TimeSpan.FromSeconds(0.2));

                // Configure the animation to target the property Radius
                Storyboard.SetTargetName(animation, "blurEffect");
                Storyboard.SetTargetProperty(animation, new PropertyPath(BlurEffect.RadiusProperty ));

                // Add the animation to the storyboard
                storyboard.Children.Add(animation);
                storyboard.Begin(this);
                this.UnregisterName("blurEffect");
                // Recorded after the animation starts, so the next call compares against the state
                // just requested.
                maskon = MaskOn;

        }


        /// <summary>
        /// Handles completion of both the fade storyboard and the blur storyboard. The panel is
        /// collapsed only when the last fade was a fade-out, so it stops taking up layout and input
        /// once it is invisible.
        /// </summary>
        void storyboard_Completed(object sender, EventArgs e)
        {
            if (!fadein)
            {
                CanvasErr.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Checks the fields in order, reports only the first failure and moves focus to the field
        /// at fault. For example, if both password boxes are empty, it shows "Please enter a
        /// password."; if only the second is empty, the match check fails instead. The length
        /// checks need at least 3 characters, so a two-letter name is rejected.
        /// </summary>
        private void btnRegister_Click(object sender, RoutedEventArgs e)
        {
            if (txtName.Text == string.Empty)
            {
                ShowMessage("Please enter your name.");
                txtName.Focus();
            }
            else if (ToolBox.IllegalChar(txtName.Text))
            {
                ShowMessage("Illegal character found in name.");
                txtName.Focus();
            }
            else if (txtName.Text.Length < 3)
            {
                ShowMessage("Name is too short.");
                txtName.Focus();
            }
            else if (txtUsername.Text == string.Empty)
            {
                ShowMessage("Please enter a userame.");
                txtUsername.Focus();
            }
            else if (ToolBox.IllegalChar(txtUsername.Text))
            {
                ShowMessage("Illegal character found in username.");
                txtUsername.Focus();
            }
            else if (txtUsername.Text.Length < 3)
            {
                ShowMessage("Username is too short.");
                txtUsername.Focus();
            }
            else if (txtEmail.Text == string.Empty)
            {
                ShowMessage("Please enter your email address.");
                txtEmail.Focus();
            }
            else if (ToolBox.IllegalChar(txtEmail.Text))
            {
                ShowMessage("Illegal character found in Email.");
                txtEmail.Focus();
            }
            else if (!ToolBox.ValidateEmailAddress(txtEmail.Text))
            {
                ShowMessage("Email address is invalid.");
                txtEmail.Focus();
            }
            else if (txtPassword.Password == string.Empty & txtPassword2.Password == string.Empty)
            {
                ShowMessage("Please enter a password.");
                txtPassword.Focus();
            }
            else if (txtPassword.Password != txtPassword2.Password)
            {
                ShowMessage("Passwords do not match.");
                txtPassword2.Focus();
            }
            else if (txtPassword.Password.Length < 3)
            {
                ShowMessage("Password is too short.");
                txtPassword.Focus();
            }
            else if (ToolBox.IllegalChar(txtPassword.Password))
            {
                ShowMessage("Illegal character found in Password.");
                txtPassword.Focus();
            }

            else if (chkTerms.IsChecked == false)
            {
                ShowMessage("To register you must agree to the terms and conditions.");
                chkTerms.Focus();
            }
            else
            {
                // The call returns the reply text directly. A reply containing the failure marker
                // is shown with the marker removed; any other reply counts as success.
                string RetMsg = client.Register(txtName.Text, txtUsername.Text, txtPassword.Password, txtEmail.Text);

                if (RetMsg.Contains("♣RegisterFail♣"))
                {
                    RetMsg = RetMsg.Replace("♣RegisterFail♣", string.Empty);
                    ShowMessage(RetMsg);
                }
                else
                {
                    // On success the reply is shown, the login form receives the new credentials
                    // and logs in, and finished is set before Close so Window_Closing does not
                    // show the login form.
                    ShowMessage(RetMsg);
                    loginfrm.txtUsername.Text = txtUsername.Text;
                    loginfrm.txtPassword.Password = txtPassword.Password;
                    loginfrm.DoLogin();
                    finished = true;
                    this.Close();
                }

            }
        }

        /// <summary>
        /// Dismisses the error panel by fading it out and removing the blur; storyboard_Completed
        /// then collapses it.
        /// </summary>
        private void button1_Click_1(object sender, RoutedEventArgs e)
        {
            fade(false, true);
        }

        /// <summary>
        /// Rewinds the background video to the start and plays it again, so it loops.
        /// </summary>
        private void mediaElement1_MediaEnded(object sender, RoutedEventArgs e)
        {
            mediaElement1.Position = TimeSpan.Zero;
            mediaElement1.Play();
        }

        private void txtUsername_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Marks Space as handled before the box processes it, so a space cannot be typed into
            // the username.
            e.Handled = e.Key == Key.Space;
        }

        private void txtUsername_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            
        }

        private void txtUsername_TextChanged(object sender, TextChangedEventArgs e)
        {

        }

        #region TitleBar
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void btnMinimize_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = System.Windows.WindowState.Minimized;
        }

        /// <summary>
        /// Lets the window be dragged by any mouse-down that reaches it; DragMove is called only
        /// for the left button, which it requires.
        /// </summary>
        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
                this.DragMove();
        }

        #endregion

    }
}
