using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Microsoft.Win32;
using Client;

namespace JalriRel
{
    /// <summary>
    /// Helpers shared by the chat windows.
    /// </summary>
    public static partial class ToolBox
    {
        /// <summary>
        /// The URL scheme of the desktop shortcuts that Chat.appShortcutToDesktop writes.
        /// </summary>
        private const string UrlScheme = "TorvoraChat";

        /// <summary>
        /// The chat window, set by Login.MakeNewChat.
        /// </summary>
        public static Chat chat;

        /// <summary>
        /// Fades the element's opacity in or out over the given seconds, then runs completed.
        /// </summary>
        public static void flash(UIElement Element, double Seconds, Action Completed, bool FadeIn)
        {
            DoubleAnimation da = new DoubleAnimation();
            da.From = FadeIn ? 0 : 1;
            da.To = FadeIn ? 1 : 0;
            da.Duration = new Duration(TimeSpan.FromSeconds(Seconds));
            if (Completed != null) da.Completed += (s, e) => Completed();
            Element.BeginAnimation(UIElement.OpacityProperty, da);
        }

        /// <summary>
        /// The chat's btnLanguageXX menu item for a language code in any case; English when no
        /// item has that code.
        /// </summary>
        public static MenuItem GetMenuItemFromLangCode(string LangCode)
        {
            foreach (MenuItem item in chat.btnLanguages.Items)
            {
                if (item.Name.Replace("btnLanguage", string.Empty).ToUpper() == (LangCode ?? string.Empty).ToUpper())
                {
                    return item;
                }
            }
            return chat.btnLanguageEN;
        }

        /// <summary>
        /// The main chat's participant with that username in any case, or null.
        /// </summary>
        public static Participant GetParticipantFromUsername(string Username)
        {
            foreach (Participant p in chat.tabItem1.participants)
            {
                if (p.Username.ToUpper() == Username.ToUpper()) return p;
            }
            return null;
        }

        public static void CenterWindowOnScreen(Window window)
        {
            Rect area = SystemParameters.WorkArea;
            window.Left = area.Left + (area.Width - window.Width) / 2;
            window.Top = area.Top + (area.Height - window.Height) / 2;
        }

        /// <summary>
        /// Registers the shortcut URL scheme for the current user, so that such a shortcut starts
        /// this program with the URL as its argument.
        /// </summary>
        public static void RegisterUrlProtocol()
        {
            try
            {
                string exe = System.Reflection.Assembly.GetExecutingAssembly().Location;
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\Classes\" + UrlScheme))
                {
                    key.SetValue(string.Empty, "URL:" + UrlScheme);
                    key.SetValue("URL Protocol", string.Empty);
                    using (RegistryKey command = key.CreateSubKey(@"shell\open\command"))
                    {
                        command.SetValue(string.Empty, "\"" + exe + "\" \"%1\"");
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Reads a shortcut URL such as "Scheme:Server?id=host;Port?id=1986" from the command line
        /// into the client's address and port. False when the command line holds none.
        /// </summary>
        public static bool CheckForProtocolMessage(CL client)
        {
            string[] args = Environment.GetCommandLineArgs();
            if (args.Length < 2 || !args[1].StartsWith(UrlScheme + ":", StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }
            foreach (string part in args[1].Substring(UrlScheme.Length + 1).TrimEnd('/').Split(';'))
            {
                string[] pair = part.Split(new string[] { "?id=" }, StringSplitOptions.None);
                if (pair.Length != 2) continue;
                if (pair[0].Equals("Server", StringComparison.OrdinalIgnoreCase))
                {
                    client.IPAddress = pair[1];
                }
                else if (pair[0].Equals("Port", StringComparison.OrdinalIgnoreCase))
                {
                    int port;
                    if (int.TryParse(pair[1], out port)) client.Port = port;
                }
            }
            return true;
        }

        /// <summary>
        /// True when a participant may be dropped on a room tile: not the main chat, the user
        /// neither in the room nor invited, and the signed-in user the room's owner or an admin.
        /// </summary>
        public static bool CanDropUser(int RoomNumber, string Owner, bool IsInRoom, bool IsInvited)
        {
            return RoomNumber != 0 && !IsInRoom && !IsInvited
                && (chat.Admin || chat.Client.Username.ToUpper() == (Owner ?? string.Empty).ToUpper());
        }
    }
}
