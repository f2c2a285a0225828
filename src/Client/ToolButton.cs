/*
 * A Button that stores a ContentTop number and an Allowed flag. Setting Allowed to false collapses
 * the button, while setting it true leaves its visibility unchanged.
 */
using System.Windows;
using System.Windows.Controls;

namespace Client
{
    public class ToolButton : Button
    {
        private double _ContentTop;
        private bool _Allowed = false;

        public double ContentTop
        {
            get { return _ContentTop; }
            set { _ContentTop = value; }
        }

        public bool Allowed
        {
            get
            {
                return _Allowed;
            }
            set
            {
                _Allowed = value;
                if (value == false) this.Visibility = Visibility.Collapsed;
            }
        }
    }
}
