/*
 * An emoticon picker that slides in and out at the bottom of a chat window by animating its bottom
 * margin: -40 when open, -250 when hidden and -300 when collapsed. Gaining focus fades the icons
 * to half opacity and opens the panel; losing focus fades them out and hides it, unless a collapse
 * was requested. Hovering brightens an icon and previews it with its Tag text, and clicking
 * appends its EmotionString to chat.txtMsg. Clicks count only once the open slide has finished.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using Client;

namespace JalriRel
{
    /// <summary>
    /// Interaction logic for InsertEmoticon.xaml
    /// </summary>
    public partial class InsertEmoticon : UserControl
    {
        /// <summary>
        /// Chat window whose txtMsg box receives the inserted emoticon text.
        /// </summary>
        public Chat chat;
        /// <summary>
        /// True only after an open slide has finished; MouseIconClick ignores clicks otherwise.
        /// </summary>
        Boolean isup = false;
        /// <summary>
        /// State reached by the last finished move; it picks the starting margin for the next hide
        /// or collapse.
        /// </summary>
        public Visibility currentstate;
        /// <summary>
        /// State requested by the latest move call, set before its animation runs; LostFocus skips
        /// hiding when it is Collapsed.
        /// </summary>
        public Visibility targetstate;

        public InsertEmoticon(Chat _chat)
        {
            InitializeComponent();
            chat = _chat;
            //DropShaddow for TextBlock
            DropShadowEffect dropShaddow = new DropShadowEffect();
            dropShaddow.ShadowDepth = 1;
            dropShaddow.Direction = 330;
            dropShaddow.Color = Colors.Black;
            dropShaddow.Opacity = 0.5;
            dropShaddow.BlurRadius = 2.5;
            txtEmotion.Effect = dropShaddow;
        }

        /// <summary>
        /// Appends the emoticon text with a space on each side, leaving out the leading space when
        /// the message is empty or already ends in a space. For example, "hi" with EmotionString X
        /// becomes "hi X ", and an empty box becomes "X ". The caret then moves to the end and
        /// focus returns to the message box. The event is marked handled even when the click is
        /// ignored.
        /// </summary>
        private void MouseIconClick(object sender, MouseButtonEventArgs e)
        {
            if (isup)
            {
                Emoticon cell = (Emoticon)sender;
                if (chat.txtMsg.Text.Length == 0 || chat.txtMsg.Text[chat.txtMsg.Text.Length - 1].ToString() == " ")
                {
                    chat.txtMsg.Text = chat.txtMsg.Text + cell.EmotionString + " ";
                }
                else
                {
                    chat.txtMsg.Text = chat.txtMsg.Text + " " + cell.EmotionString + " ";
                }
                chat.txtMsg.CaretIndex = chat.txtMsg.Text.Length;
                chat.txtMsg.Focus();
            }
            e.Handled = true;
        }

        public void MouseIconEnter(object sender, MouseEventArgs e)
        {
            // Runs only while the panel itself has focus, which is when GotFocus has started
            // opening it.
            if (this.IsFocused)
            {
                Emoticon cell = (Emoticon)sender;
                DoubleAnimation animation = new DoubleAnimation();
                animation.AccelerationRatio = 0.5;
                animation.DecelerationRatio = 0.5;
                animation.From = 0.5;
                animation.To = 1;
                animation.Duration = new Duration(TimeSpan.FromMilliseconds(250));
                cell.BeginAnimation(OpacityProperty, animation);
                image12.Source = cell.Source;
                // The preview text comes from the icon's Tag, which must be set, otherwise
                // ToString throws.
                txtEmotion.Text = cell.Tag.ToString();
                // Starts from the preview's current opacity, so a fade that is still running
                // continues rather than jumping.
                AnimateMiddle(image12.Opacity, 1, 250);
            }
        }

        public void MouseIconLeave(object sender, MouseEventArgs e)
        {
            if (this.IsFocused)
            {
                DoubleAnimation animation = new DoubleAnimation();
                animation.AccelerationRatio = 0.5;
                animation.DecelerationRatio = 0.5;
                animation.From = 1;
                animation.To = 0.5;
                animation.Duration = new Duration(TimeSpan.FromMilliseconds(500));
                Emoticon cell = (Emoticon)sender;
                cell.BeginAnimation(OpacityProperty, animation);
                // Fades the preview out over 500 ms; the last image and text stay set until the
                // next hover replaces them.
                AnimateMiddle(image12.Opacity, 0, 500);
            }
        }

        /// <summary>
        /// Runs one shared animation on both the preview image and its label, easing in and out
        /// over speed milliseconds.
        /// </summary>
        public void AnimateMiddle(double from, double to, int speed)
        {
            DoubleAnimation animation = new DoubleAnimation();
            animation.AccelerationRatio = 0.5;
            animation.DecelerationRatio = 0.5;
            animation.From = from;
            animation.To = to;
            animation.Duration = new Duration(TimeSpan.FromMilliseconds(speed));
            image12.BeginAnimation(OpacityProperty, animation);
            txtEmotion.BeginAnimation(OpacityProperty, animation);
        }

        private void UserControl_LostFocus(object sender, RoutedEventArgs e)
        {
            // The bottom margin is set to the hidden value at once, while the margin animation
            // started by move takes precedence as it runs. The eleven icons fade from 0.5 to 0.
            // move(Hidden) is skipped when a collapse is pending, so that request is not
            // overridden.
            this.Margin = new Thickness(this.Margin.Left, this.Margin.Top, this.Margin.Left, -250);
            DoubleAnimation animation = new DoubleAnimation();
            animation.AccelerationRatio = 0.5;
            animation.DecelerationRatio = 0.5;
            animation.From = 0.5;
            animation.To = 0;
            animation.Duration = new Duration(TimeSpan.FromMilliseconds(300));
            image1.BeginAnimation(OpacityProperty, animation);
            image2.BeginAnimation(OpacityProperty, animation);
            image3.BeginAnimation(OpacityProperty, animation);
            image4.BeginAnimation(OpacityProperty, animation);
            image5.BeginAnimation(OpacityProperty, animation);
            image6.BeginAnimation(OpacityProperty, animation);
            image7.BeginAnimation(OpacityProperty, animation);
            image8.BeginAnimation(OpacityProperty, animation);
            image9.BeginAnimation(OpacityProperty, animation);
            image10.BeginAnimation(OpacityProperty, animation);
            image11.BeginAnimation(OpacityProperty, animation);

            if (targetstate != Visibility.Collapsed) move(Visibility.Hidden);
        }

        private void UserControl_GotFocus(object sender, RoutedEventArgs e)
        {
            // Opening mirrors LostFocus: the margin is set to the open value, the icons fade from
            // 0 to a resting opacity of 0.5 (hover raises an icon to 1), and the panel slides up.
            this.Margin = new Thickness(this.Margin.Left, this.Margin.Top, this.Margin.Left, -40);
            DoubleAnimation animation = new DoubleAnimation();
            animation.AccelerationRatio = 0.5;
            animation.DecelerationRatio = 0.5;
            animation.From = 0;
            animation.To = 0.5;
            animation.Duration = new Duration(TimeSpan.FromMilliseconds(500));
            image1.BeginAnimation(OpacityProperty, animation);
            image2.BeginAnimation(OpacityProperty, animation);
            image3.BeginAnimation(OpacityProperty, animation);
            image4.BeginAnimation(OpacityProperty, animation);
            image5.BeginAnimation(OpacityProperty, animation);
            image6.BeginAnimation(OpacityProperty, animation);
            image7.BeginAnimation(OpacityProperty, animation);
            image8.BeginAnimation(OpacityProperty, animation);
            image9.BeginAnimation(OpacityProperty, animation);
            image10.BeginAnimation(OpacityProperty, animation);
            image11.BeginAnimation(OpacityProperty, animation);
            move(Visibility.Visible);
        }

        private void UserControl_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Clicking the panel gives it focus, which starts the open animation through GotFocus
            // and enables the hover handlers.
            this.Focus();
        }

        /// <summary>
        /// Slides the panel by animating Margin for 300 ms with an eased start and end, keeping
        /// left and top and setting right to the left value. Trace: with currentstate Visible,
        /// move(Hidden) animates the bottom from -40 to -250, and a later move(Collapsed) goes from
        /// -250 to -300.
        /// </summary>
        public void move(Visibility visible)
        {
            targetstate = visible;
            ThicknessAnimation animation = new ThicknessAnimation();
            animation.AccelerationRatio = 0.5;
            animation.DecelerationRatio = 0.5;
            animation.Duration = new Duration(TimeSpan.FromMilliseconds(300));
            if (visible == Visibility.Visible)
            {
                // When the panel is already up, From stays unset, so the animation starts from the
                // current margin.
                if (!isup)
                {
                    animation.From = new Thickness(this.Margin.Left, this.Margin.Top, this.Margin.Left, -250);
                }
                animation.To = new Thickness(this.Margin.Left, this.Margin.Top, this.Margin.Left, -40);
            }
            else if (visible == Visibility.Hidden)
            {
                if (currentstate == Visibility.Visible)
                {
                    animation.From = new Thickness(this.Margin.Left, this.Margin.Top, this.Margin.Left, -40);
                }
                else if (currentstate == Visibility.Hidden)
                {
                    animation.From = new Thickness(this.Margin.Left, this.Margin.Top, this.Margin.Left, -250);
                }
                else  //Default/Collapsed
                {
                    animation.From = new Thickness(this.Margin.Left, this.Margin.Top, this.Margin.Left, -300);
                }
                animation.To = new Thickness(this.Margin.Left, this.Margin.Top, this.Margin.Left, -250);
                // Cleared at once, so emoticon clicks stop as soon as a hide starts.
                isup = false;
            }
            else if (visible == Visibility.Collapsed)
            {
                if (isup)
                {
                    animation.From = new Thickness(this.Margin.Left, this.Margin.Top, this.Margin.Left, -40);
                }
                else if (currentstate == Visibility.Hidden)
                {
                    animation.From = new Thickness(this.Margin.Left, this.Margin.Top, this.Margin.Left, -250);
                }
                else  //Default
                {
                    animation.From = new Thickness(this.Margin.Left, this.Margin.Top, this.Margin.Left, -300);
                }
                animation.To = new Thickness(this.Margin.Left, this.Margin.Top, this.Margin.Left, -300);
                isup = false;
            }
            // isup and currentstate change only when the slide completes, so they describe the
            // state reached rather than the one requested.
            animation.Completed += delegate(object obj, EventArgs e) { isup = (visible == Visibility.Visible); currentstate = visible; };
            this.BeginAnimation(MarginProperty, animation);
        }
    }
}
