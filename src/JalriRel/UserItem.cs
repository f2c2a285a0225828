/*
 * A list row that shows one chat user account: display name, bracketed username, email, IP,
 * enabled state, admin or mute colouring, a language flag and an online status dot. The
 * constructor only fills backing fields and takes the template, user view, client and chat from
 * the UserManager. OnApplyTemplate then finds the named template parts and replays each stored
 * value through its setter to paint them. Later setter calls repaint at once, so setters that
 * touch template parts must not run before the template is applied. Selection state is kept in
 * step with the checkbox and the grid background.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using Client;

namespace JalriRel
{
    public class UserItem : ListViewItem
    {
        private CL Client;
        private Chat chat;
        private ControlTemplate template;
        private Label lblUsername;
        private Label lblDisplayName;
        private Label lblEmail;
        private Label lblIP;
        private Label lblEnabled;
        public CheckBox chkSelector;
        private Rectangle rectangle1;
        private Image imgLanguage;
        public Ellipse StatusIcon;
        public Grid grid;
        private UserView userView;
        private Border Properties;
        private string _DispalyName, _EmailAddress, _IPAddress, _Username;
        private bool _Online, _Admin, _Enabled, _Mute;
        private string _Language;
        private CL.UserStatus _Status;
        bool AutoSelected;

        public string DispalyName
        {
            get
            {
                return _DispalyName;
            }
            set
            {
                _DispalyName = value;
                lblDisplayName.Content = value;
            }
        }
        public string EmailAddress
        {
            get
            {
                return _EmailAddress;
            }
            set
            {
                _EmailAddress = value;
                lblEmail.Content = value;
            }
        }
        public string IPAddress
        {
            get
            {
                return _IPAddress;
            }
            set
            {
                _IPAddress = value;
                lblIP.Content = value;
            }
        }
        public string Username
        {
            get
            {
                return _Username;
            }
            set
            {
                _Username = value;
                lblUsername.Content = "[" + value + "]";
                // The comparison is case-insensitive through ToUpper, so "bob" and "BOB" both
                // match. Only the client's own account gets the sky-blue name. Nothing here sets
                // the colour back.
                if (Client != null)
                    if (Client.Username.ToUpper() == value.ToUpper()) lblDisplayName.Foreground = new SolidColorBrush(Colors.SkyBlue);
            }
        }
        public bool Online
        {
            get
            {
                return _Online;
            }
            set
            {
                _Online = value;
            }
        }
        public bool Admin
        {
            get
            {
                return _Admin;
            }
            set
            {
                _Admin = value;
                if (value)
                {
                    // The admin look is a blue outline over a translucent dark blue fill. The else
                    // branch below gives the black outline and grey fill used by every non-admin.
                    rectangle1.Stroke = new SolidColorBrush(Color.FromArgb(240, 46, 102, 178));
                    rectangle1.Fill = new SolidColorBrush(Color.FromArgb(130, 17, 50, 100));
                }
                else if (!value)
                {
                    rectangle1.Stroke = new SolidColorBrush(Colors.Black);
                    rectangle1.Fill = new SolidColorBrush(Color.FromArgb(98, 98, 98, 98));
                }
            }
        }
        public bool Enabled
        {
            get
            {
                return _Enabled;
            }
            set
            {
                _Enabled = value;

                if (value == true)
                {
                    lblEnabled.Foreground = new SolidColorBrush(Colors.LimeGreen);
                    lblEnabled.Content = "Enabled";
                }
                else
                    if (value == false)
                    {
                        lblEnabled.Foreground = new SolidColorBrush(Colors.Red);
                        lblEnabled.Content = "Disabled";
                    }
            }
        }
        public bool Mute
        {
            get
            {
                return _Mute;
            }
            set
            {
                // Storing _Mute before painting matters because a false value calls Admin, which
                // repaints from _Admin.
                _Mute = value;
                // A true value paints the muted look; a false value puts back the admin or default
                // look.
                if (value)
                {
                    rectangle1.Stroke = new SolidColorBrush(Color.FromArgb(255, 150, 0, 0));
                    rectangle1.Fill = new SolidColorBrush(Color.FromArgb(98, 98, 0, 0));
                }
                else
                {
                    Admin = _Admin;
                }
            }
        }
        public string Language
        {
            get
            {
                return _Language;
            }
            set
            {
                _Language = value;
                // Any exception from building the flag image is swallowed. An unknown language
                // code therefore keeps the earlier image, and the tooltip loop below still runs.
                try
                {
                    imgLanguage.Source = new BitmapImage(new Uri("pack://application:,,,/JalriRel;component/Images/Flags/" + value + ".png"));
                }
                catch { }
                // The tooltip comes from the chat's language menu item whose Name is "btnLanguage"
                // followed by the code. For example, the code "de" matches an item named
                // "btnLanguagede". If no item matches, the tooltip is left as it was.
                foreach (MenuItem item in chat.btnLanguages.Items)
                {
                    if (item.Name == "btnLanguage" + value)
                    {
                        imgLanguage.ToolTip = item.Header;
                    }
                }
            }
        }
        public CL.UserStatus Status
        {
            get
            {
                return _Status;
            }
            set
            {
                _Status = value;
                // The dot depends on Online as it stands when Status is set. The Online setter
                // only stores its value, so a change in Online shows only after Status is assigned
                // again. Status values other than the four listed leave the dot unchanged.
                if (Online)
                {
                    if (value == CL.UserStatus.Available)
                    {
                        StatusIcon.Fill = new SolidColorBrush(Colors.YellowGreen);
                        StatusIcon.ToolTip = "Available";
                    }
                    else
                        if (value == CL.UserStatus.BRB)
                        {
                            StatusIcon.Fill = new SolidColorBrush(Colors.DarkOrange);
                            StatusIcon.ToolTip = "Be Right Back";
                        }
                        else
                            if (value == CL.UserStatus.Away)
                            {
                                StatusIcon.Fill = new SolidColorBrush(Colors.Red);
                                StatusIcon.ToolTip = "Away";
                            }
                            else
                                if (value == CL.UserStatus.Busy)
                                {
                                    StatusIcon.Fill = new SolidColorBrush(Colors.DarkOrange);
                                    StatusIcon.ToolTip = "Busy";
                                }
                }
                else
                {
                    StatusIcon.Fill = new SolidColorBrush(Colors.Black);
                    StatusIcon.ToolTip = "Offline";
                }
            }
        }

        /// <summary>
        /// The view, client, chat and properties border all come from mngr. The languageCode must
        /// match a flag image name and a language menu item for the flag and tooltip to appear.
        /// Setting selected makes the row select itself once its template is applied.
        /// </summary>
        public UserItem(UserManager mngr, string displayName, string username, string Email, bool mute, bool enabled, bool admin, string languageCode, CL.UserStatus status, bool Loggedin, string iPaddress, bool selected = false)
        {
            // The template comes from the manager's resources and is kept in the template field
            // because OnApplyTemplate looks up the named parts through it; the manager must define
            // a "UserItem" resource or the cast yields a null template.
            template = (ControlTemplate)mngr.Resources["UserItem"];
            this.Template = template;
            this.Focusable = true;
            userView = mngr.listView1;
            this.Client = mngr.client;
            chat = mngr.chat;
            Properties = mngr.Properties;
            // Online can be set here, before the template exists, because its setter touches no
            // template part. It must hold its value before OnApplyTemplate replays Status.
            Online = Loggedin;

            _DispalyName = displayName;
            _Username = username;
            _Admin = admin;
            _Mute = mute;
            _Status = status;
            _Language = languageCode;
            _EmailAddress = Email;
            _IPAddress = iPaddress;
            _Enabled = enabled;
            AutoSelected = selected;

            // NaN width lets the row size itself to its content and container instead of using a
            // fixed width.
            Width = double.NaN;
        }

        /// <summary>
        /// UserView uses this constructor for containers it makes itself. It sets no template,
        /// manager references or user data.
        /// </summary>
        public UserItem()
        {
        }

        /// <summary>
        /// This shows the selected look straight away, with the alpha 100 background and the box
        /// checked, without waiting for the Selected handler.
        /// </summary>
        public void Select()
        {
            grid.Background = new SolidColorBrush(Color.FromArgb(100, 0, 0, 0));
            IsSelected = true;
            chkSelector.IsChecked = true;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // FindName resolves names within the template as applied to this row. Each name must
            // exist in the "UserItem" template with the matching element type, or the cast throws.
            chkSelector = (CheckBox)template.FindName("Selector", this);
            lblUsername = (Label)template.FindName("lblUsername", this);
            lblEmail = (Label)template.FindName("lblEmail", this);
            lblIP = (Label)template.FindName("lblIP", this);
            lblEnabled = (Label)template.FindName("lblEnabled", this);
            lblDisplayName = (Label)template.FindName("lblDisplayName", this);
            rectangle1 = (Rectangle)template.FindName("rectangle1", this);
            imgLanguage = (Image)template.FindName("imgLanguage", this);
            StatusIcon = (Ellipse)template.FindName("StatusIcon", this);
            grid = (Grid)template.FindName("grid", this);
            DispalyName = _DispalyName;
            Username = _Username;
            EmailAddress = _EmailAddress;
            IPAddress = _IPAddress;
            // Admin runs before Mute so that a muted user's red styling overrides the admin or
            // default styling.
            Admin = _Admin;
            Mute = _Mute;
            Enabled = _Enabled;
            Status = _Status;
            Language = _Language;
            lblEmail.Cursor = Cursors.Hand;
            lblEmail.MouseDoubleClick += ((c, e) =>
            {
                System.Diagnostics.Process.Start("mailto:" + EmailAddress);
            });
            // A checkbox click flips selection. Deselecting then runs the Unselected handler,
            // which also clears the box.
            chkSelector.Click += ((c, e) =>
            {
                IsSelected = !IsSelected;
            }); 
            // Background alpha marks the row's state: 100 when selected, 50 on hover, 0 when idle.
            this.Selected += ((c, e) =>
            {
                grid.Background = new SolidColorBrush(Color.FromArgb(100, 0, 0, 0));
            });
            this.Unselected += ((c, e) =>
            {
                chkSelector.IsChecked = false;
                grid.Background = new SolidColorBrush(Color.FromArgb(0, 0, 0, 0));
            });
            this.MouseEnter += ((c, e) =>
            {
                // Hover shading is skipped on a selected row, so the darker selected shade is not
                // lightened.
                if (!IsSelected)
                    grid.Background = new SolidColorBrush(Color.FromArgb(50, 0, 0, 0));
            });
            this.MouseLeave += ((c, e) =>
            {
                if (IsSelected)
                {
                    grid.Background = new SolidColorBrush(Color.FromArgb(100, 0, 0, 0));
                }
                else
                {
                    grid.Background = new SolidColorBrush(Color.FromArgb(0, 0, 0, 0));
                }
            });
            // A mouse release gives single selection by hand. This row is selected and every other
            // row in userView is deselected. The foreach casts each item to UserItem, so the view
            // is expected to hold only these rows.
            this.MouseUp += ((c, e) =>
            {
                IsSelected = true;
                chkSelector.IsChecked = true;

                foreach (UserItem item in userView.Items)
                {
                    if (item != this)
                        item.IsSelected = false;
                }
            });
            this.MouseDoubleClick += ((c, e) =>
            {
                // A double-click opens this user's details through the chat's user manager,
                // passing false as the second argument.
                chat.userManager.LoadProperties(this, false);
            });
            // This runs last, after all handlers are attached, so selecting the row also fires the
            // Selected handler for its background.
            if (AutoSelected == true)
            {
                Select();
            }
        }
    }

    /// <summary>
    /// A ListView that uses UserItem as its container for items that are not already containers.
    /// Rows built this way come from the parameterless constructor.
    /// </summary>
    public class UserView : ListView
    {
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new UserItem();
        }
    }
}
