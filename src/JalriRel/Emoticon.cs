/*
 * An Image that also carries two strings: EmotionString, which InsertEmoticon appends to the chat
 * message on a click, and Shortcut, a plain stored value with no logic in its accessors.
 */
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Controls;

namespace JalriRel
{
    public class Emoticon : System.Windows.Controls.Image
    {

        private string _Emotion;
        private string _Shortcut;

        public string EmotionString
        {
            get
            {
                return _Emotion;
            }
            set
            {
                _Emotion = value;
            }
        }

        public string Shortcut
        {
            get
            {
                return _Shortcut;
            }
            set
            {
                _Shortcut = value;
            }
        }
     
    }
}
