// STAND-IN for the chat server (see Program.cs): the records of shared/PROTOCOL.md and their work.
// No translation service can be had here: a translation request is answered in the reply format
// with the text unchanged.
using System.Net.Security;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using JalriRel;

namespace ChatServer;

public class Server
{
    private const string Version = "1.4"; // CL.VERSION
    private readonly object gate = new object();
    private readonly Dictionary<string, User> users = new Dictionary<string, User>(StringComparer.OrdinalIgnoreCase);
    private readonly List<Session> sessions = new List<Session>();
    private readonly SortedDictionary<int, ChatRoom> rooms = new SortedDictionary<int, ChatRoom>();
    private readonly Dictionary<int, ChatMessage> messages = new Dictionary<int, ChatMessage>();
    private readonly Dictionary<string, int> pieceIds = new Dictionary<string, int>();
    private readonly Dictionary<string, string> pieceRoutes = new Dictionary<string, string>();
    private int nextRoom = 1, nextMessage = 1;

    // The server settings, in the order of the ServerSettings record.
    private string serverName = "Chat server", port, welcome = "Welcome to the chat.", eula = "Be kind to each other.";
    private string background = string.Empty, translatorKey = string.Empty;
    private bool profanitiesOff, registrationOpen = true;
    private List<string> blockedIPs = new List<string>();
    private string mailServer = string.Empty, mailPort = "25", mailFrom = string.Empty, mailSupport = string.Empty;
    private bool mailSSL;
    private List<string> profanities = new List<string>();
    private bool closeEmptyRooms = true;
    private List<string> languages = "EN IT DE ES FR NL FI SV EL AR RU BG JA SK CA KO SL ZHCHT ZHCHS LV HT LT CS HE TH DA HI TR PL UK HU PT VI ET ID RO".Split(' ').ToList();
    private string maxConnections = "30";
    private bool publish;
    private readonly bool autoLogin;

    public Server(string adminPassword, bool autoLogin, int port)
    {
        this.autoLogin = autoLogin;
        this.port = port.ToString();
        users["admin"] = new User { Username = "admin", DisplayName = "Administrator", Email = "admin@example.com", Admin = true, PasswordHash = ToolBox.EncryptPassword(adminPassword) };
    }

    #region Sessions

    public void Connected(Session s)
    {
        lock (gate) sessions.Add(s);
    }

    public void Disconnected(Session s)
    {
        lock (gate)
        {
            sessions.Remove(s);
            if (s.User == null) return;
            User u = s.User;
            s.User = null;
            foreach (ChatRoom r in rooms.Values.Where(r => r.Members.Contains(u)).ToList())
            {
                r.Members.Remove(u);
                PushParticipants(r.Number);
                CloseIfEmpty(r);
            }
            PushParticipants(0);
            PushRooms();
        }
    }

    private IEnumerable<Session> LoggedIn => sessions.Where(s => s.User != null);

    private Session SessionOf(User u) => sessions.FirstOrDefault(s => s.User == u);

    private User Find(string username) => username != null && users.TryGetValue(username.Trim(), out User u) ? u : null;

    private bool Blocked(Session s) => blockedIPs.Contains(s.IP);

    /// <summary>The account named admin: never deleted, renamed, disabled or stripped of its flag.</summary>
    private static bool IsAdminAccount(User u) => u.Username.Equals("admin", StringComparison.OrdinalIgnoreCase);

    private void SendTo(User u, string line) => SessionOf(u)?.Send(line);

    private void Info(Session s, string text) => s.Send("♣info♣" + text);

    private void Error(Session s, int room, string text) => s.Send(room + "░♣error♣" + text);

    /// <summary>Text pushed to the clients as one field: a separator in it breaks every reader.</summary>
    private bool Refused(Session s, int room, string text, bool roomName = false)
    {
        if (!text.Contains('░') && !text.Contains('♣') && !(roomName && text.Contains(','))) return false;
        Error(s, room, roomName ? "A room name can't hold ░, ♣ or a comma" : "The text can't hold ░ or ♣");
        return true;
    }

    #endregion

    public void Handle(Session s, string record)
    {
        lock (gate)
        {
            try
            {
                Dispatch(s, record);
            }
            catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is ArgumentException)
            {
                Console.Error.WriteLine(s.IP + ": could not handle " + record + ": " + e.Message);
            }
        }
    }

    private void Dispatch(Session s, string record)
    {
        if (record.StartsWith("/LEAVE░"))
        {
            if (s.User != null) Leave(s, int.Parse(record.Split('░')[2]));
            return;
        }
        if (!record.StartsWith("♣")) return;
        int end = record.IndexOf('♣', 1);
        string command = record.Substring(1, end - 1);
        string body = record.Substring(end + 1);
        switch (command)
        {
            case "ConfigRequest": Config(s); return;
            case "Auth": Auth(s, body.Split('░')); return;
            case "Register": Register(s, body.Split('░')); return;
            case "ResetPassword": ResetPassword(s, body); return;
        }
        if (s.User == null) return;
        User u = s.User;
        string[] f = body.Split('░');
        switch (command)
        {
            case "Msg": Msg(s, f); break;
            case "settings":
                u.Topmost = bool.Parse(f[1]); u.Flash = bool.Parse(f[2]); u.Sound = bool.Parse(f[3]);
                u.Lang = f[4]; u.Status = f[5];
                u.AutoTranslate = bool.Parse(f[6]); u.ShowOriginal = bool.Parse(f[7]); u.ShowImages = bool.Parse(f[8]);
                PushParticipantsOf(u);
                break;
            case "newroom": NewRoom(s, f); break;
            case "closeroom":
                ChatRoom closing = OwnedRoom(s, int.Parse(body));
                if (closing != null) CloseRoom(closing);
                break;
            case "roomsettings":
                ChatRoom changed = OwnedRoom(s, int.Parse(f[1]));
                if (changed == null) break;
                changed.Public = bool.Parse(f[0]);
                changed.AutoClose = bool.Parse(f[2]);
                PushRooms();
                break;
            case "getprofile": s.Send("♣profile♣" + u.DisplayName + "░" + u.Email + "░" + u.Lang + "░" + u.Status); break;
            case "updateprofile": UpdateProfile(s, f); break;
            case "setmypassword":
                bool right = string.Equals(u.PasswordHash, f[f.Length - 1], StringComparison.OrdinalIgnoreCase);
                if (right) u.PasswordHash = ToolBox.EncryptPassword(string.Join("░", f, 0, f.Length - 1));
                s.Send("♣PasswordResult♣" + right);
                break;
            case "mask": Mask(s, f); break;
            case "translate": Translate(s, f); break;
            case "translateignore":
                if (messages.TryGetValue(int.Parse(f[2]), out ChatMessage ignored)) ignored.IgnoredLangs.Add(f[1]);
                break;
            default:
                if (u.Admin) AdminCommand(s, command, body, f);
                break;
        }
    }

    #region Before login

    private void Config(Session s)
    {
        if (Blocked(s))
        {
            s.Reply("♣Config♣BlackListed");
            return;
        }
        s.Reply("♣Config♣" + string.Join("░", autoLogin, registrationOpen, serverName, background, 1000, true, true,
            string.Join("║", languages), eula.ReplaceLineEndings("▓"), Version));
    }

    private void Auth(Session s, string[] f)
    {
        User u = Find(f[0]);
        int max = int.TryParse(maxConnections, out int m) ? m : int.MaxValue;
        if (Blocked(s)) s.Reply("♣Auth♣BlackListed");
        else if (u == null || !string.Equals(u.PasswordHash, f[1], StringComparison.OrdinalIgnoreCase)) s.Reply("♣Auth♣Access Denied");
        else if (!u.Enabled) s.Reply("♣Auth♣This account is disabled");
        else if (SessionOf(u) != null) s.Reply("♣Auth♣This user is already logged in");
        else if (LoggedIn.Count() >= max) s.Reply("♣Auth♣The server is full");
        else
        {
            s.User = u;
            s.Reply("♣Auth♣" + (u.Admin ? "Admin" : "OK") + "░" + string.Join("░", u.Topmost, u.Flash, u.Sound, u.DisplayName, u.Lang,
                u.AutoTranslate, u.ShowOriginal, u.ShowImages));
            // The client starts listening only once its chat window is built.
            Task.Delay(1000).ContinueWith(_ =>
            {
                lock (gate)
                {
                    if (s.User != u) return;
                    s.Ready = true;
                    PushParticipants(0);
                    s.Send(RoomsLine());
                    s.Send("0░♣WelcomeMSG♣" + welcome.ReplaceLineEndings("▓"));
                }
            });
        }
    }

    private void Register(Session s, string[] f)
    {
        if (!registrationOpen) s.Reply("♣Register♣♣RegisterFail♣Registration is closed");
        else if (f.Any(ToolBox.IllegalChar)) s.Reply("♣Register♣♣RegisterFail♣Illegal character found");
        else if (Find(f[1]) != null) s.Reply("♣Register♣♣RegisterFail♣The username already exists");
        else
        {
            // name░username░EncryptPassword(password)░email
            users[f[1]] = new User { DisplayName = f[0], Username = f[1], PasswordHash = f[2], Email = f[3] };
            s.Reply("♣Register♣Registration complete");
        }
    }

    private void ResetPassword(Session s, string username)
    {
        User u = Find(username);
        if (u == null || !ToolBox.ValidateEmailAddress(u.Email))
        {
            s.Reply("♣ResetPassword♣No account with an e-mail address has that username");
            return;
        }
        string password = Convert.ToHexString(Guid.NewGuid().ToByteArray()).Substring(0, 10);
        u.PasswordHash = ToolBox.EncryptPassword(password);
        // The stand-in sends no mail: it writes the mail to its console.
        Console.WriteLine("MAIL to " + u.Email + " from " + mailFrom + ": " + serverName + " password reset for " + u.Username + ". New password: " + password);
        s.Reply("♣ResetPassword♣A new password has been mailed to you");
    }

    #endregion

    #region Messages and chat commands

    private static string ChatText(string text) => text.ReplaceLineEndings("█");

    private static string OneLine(string text) => text.ReplaceLineEndings(" ");

    private string Filter(string text)
    {
        if (profanitiesOff) return text;
        foreach (string word in profanities.Where(p => p.Length > 0))
        {
            text = Regex.Replace(text, @"(?<!\w)" + Regex.Escape(word) + @"(?!\w)", new string('*', word.Length), RegexOptions.IgnoreCase);
        }
        return text;
    }

    private List<User> MembersOf(int room) =>
        room == 0 ? LoggedIn.Select(x => x.User).ToList() : rooms.TryGetValue(room, out ChatRoom r) ? r.Members : new List<User>();

    private void Msg(Session s, string[] f)
    {
        User u = s.User;
        if (f.Length >= 4 && f[1].StartsWith("/INVITE ", StringComparison.OrdinalIgnoreCase))
        {
            Invite(s, f[1].Substring(8).Trim(), f[2], int.Parse(f[3]));
            return;
        }
        // username░text░N, or username░piece░N░clientId for the pieces of a long message: the
        // client sends pieces when ¶♣Msg♣username░text░N is over Session.PieceSize characters,
        // so the first piece is that long without its clientId, and the others come under a
        // clientId seen.
        string clientId = null;
        string key = u.Username + "░" + f[f.Length - 1];
        int room;
        string text;
        if (f.Length >= 4 && int.TryParse(f[f.Length - 2], out room)
            && (pieceRoutes.ContainsKey(key) || ("¶♣Msg♣" + string.Join("░", f, 0, f.Length - 1)).Length > Session.PieceSize))
        {
            clientId = f[f.Length - 1];
            text = string.Join("░", f, 1, f.Length - 3);
        }
        else
        {
            room = int.Parse(f[f.Length - 1]);
            text = string.Join("░", f, 1, f.Length - 2);
        }
        if (room > 0 && !(rooms.TryGetValue(room, out ChatRoom r) && r.Members.Contains(u)))
        {
            Error(s, room, "You are not in this room");
            return;
        }
        // Only the first piece starts with its command: the others are routed as the first was.
        bool more = clientId != null && pieceRoutes.ContainsKey(key);
        string route = more ? pieceRoutes[key]
            : text.StartsWith("/PM ", StringComparison.OrdinalIgnoreCase) ? "/PM " + text.Substring(4).TrimStart().Split(' ')[0] + " "
            : text.StartsWith("/") ? text.Split(' ')[0] + " " : string.Empty;
        if (clientId != null) pieceRoutes[key] = route;
        if (more) text = route + text;
        if (route.StartsWith("/") && !route.StartsWith("/PM ", StringComparison.OrdinalIgnoreCase))
        {
            Command(s, text, room, more);
            return;
        }
        if (u.Muted)
        {
            Error(s, room, "You are muted");
            return;
        }
        if (room < 0 || Refused(s, room, text)) return;

        int id;
        if (clientId == null || !pieceIds.TryGetValue(key, out id))
        {
            id = nextMessage++;
            if (clientId != null) pieceIds[key] = id;
        }
        ChatMessage message = messages.TryGetValue(id, out ChatMessage existing) ? existing : new ChatMessage { Room = room, Author = u, Lang = u.Lang };
        messages[id] = message;

        if (route.Length > 0)
        {
            string[] parts = text.Substring(4).TrimStart().Split(' ', 2);
            User to = Find(parts[0]);
            if (to == null || SessionOf(to) == null)
            {
                Error(s, room, parts[0] + " is not online");
                return;
            }
            string line = "♣PM♣" + u.Username + "░" + u.DisplayName + "░" + ChatText(Filter(parts.Length > 1 ? parts[1] : string.Empty)) + "░" + room + "░" + id;
            message.Recipients = new List<User> { u, to }.Distinct().ToList();
            message.Recipients.ForEach(x => SendTo(x, line));
            return;
        }
        message.Recipients = MembersOf(room).ToList();
        string msgLine = "♣msg♣" + u.Username + "░" + u.DisplayName + "░" + ChatText(Filter(text)) + "░" + room + "░" + id;
        message.Recipients.ForEach(x => SendTo(x, msgLine));
    }

    private const string Help = "Commands: /PM user text (private) | @user text (addressed) | /KICK user, /BAN user (room owner or admin) | "
        + "/MUTE user, /SETADMIN user, /ADMINMSG text (admin) | /welcomemsg text, /roomname name (room owner or admin) | /cls (clears your view) | /help";

    /// <summary>more: text is a later piece of a long command, the rest of the first piece's text.</summary>
    private void Command(Session s, string text, int room, bool more)
    {
        User u = s.User;
        string[] parts = text.Split(' ', 2);
        string arg = parts.Length > 1 ? parts[1] : string.Empty;
        string name = arg.Trim();
        ChatRoom r = room > 0 && rooms.TryGetValue(room, out ChatRoom found) ? found : null;
        bool owner = u.Admin || (r != null && r.Owner == u);
        switch (parts[0].ToUpperInvariant())
        {
            case "/HELP":
                s.Send("♣help♣" + Help);
                return;
            case "/KICK":
            case "/BAN":
                bool ban = parts[0].ToUpperInvariant() == "/BAN";
                User target = Find(name);
                if (target == null) Error(s, room, "No user is named " + name);
                else if (room == 0 && u.Admin)
                {
                    if (ban) target.Enabled = false;
                    SessionOf(target)?.Close();
                    Info(s, target.Username + (ban ? " is banned from the server" : " is kicked from the server"));
                }
                else if (r == null || !owner) Error(s, room, "Only the room's owner or an admin can do that");
                else
                {
                    if (ban && !r.Banned.Contains(target)) r.Banned.Add(target);
                    r.Invited.Remove(target);
                    if (r.Members.Remove(target))
                    {
                        SendTo(target, room + "░♣roomkick♣");
                        PushParticipants(room);
                        CloseIfEmpty(r);
                    }
                    PushRooms();
                    Info(s, target.Username + (ban ? " is banned from " : " is kicked from ") + r.Name);
                }
                return;
            case "/MUTE":
            case "/SETADMIN":
                User who = Find(name);
                if (!u.Admin) Error(s, room, "Only an admin can do that");
                else if (who == null) Error(s, room, "No user is named " + name);
                else if (parts[0].ToUpperInvariant() == "/MUTE")
                {
                    who.Muted = !who.Muted;
                    PushParticipantsOf(who);
                    Info(s, who.Username + (who.Muted ? " is muted" : " is no longer muted"));
                }
                else if (IsAdminAccount(who)) Error(s, room, "The admin account stays an admin");
                else
                {
                    who.Admin = !who.Admin;
                    SendTo(who, "♣admin♣");
                    PushParticipantsOf(who);
                    Info(s, who.Username + (who.Admin ? " is an admin" : " is no longer an admin"));
                }
                return;
            case "/WELCOMEMSG":
                if (Refused(s, room, arg)) return;
                if (room == 0 && u.Admin) welcome = (more ? welcome : string.Empty) + arg;
                else if (r != null && owner) r.Welcome = (more ? r.Welcome : string.Empty) + arg;
                else
                {
                    Error(s, room, "Only the room's owner or an admin can do that");
                    return;
                }
                Info(s, "The welcome message is changed");
                return;
            case "/ROOMNAME":
                if (r == null || !owner || name.Length == 0)
                {
                    Error(s, room, "Only the room's owner or an admin can rename a room");
                    return;
                }
                if (Refused(s, room, name, true)) return;
                r.Name = more ? r.Name + arg : name;
                r.Members.ForEach(x => SendTo(x, room + "░♣roomname♣" + r.Name + "░" + room));
                PushRooms();
                return;
            case "/ADMINMSG":
                if (!u.Admin)
                {
                    Error(s, room, "Only an admin can do that");
                    return;
                }
                if (Refused(s, room, arg)) return;
                foreach (Session x in LoggedIn) x.Send("-1░♣adminmsg♣[Admin] " + OneLine(arg));
                return;
            default:
                Error(s, room, "Unknown command " + parts[0] + ". Type /help for the list");
                return;
        }
    }

    private void Mask(Session s, string[] f)
    {
        User u = s.User;
        if (!messages.TryGetValue(int.Parse(f[4]), out ChatMessage m)) return;
        bool author = m.Author == u;
        if (!author && !u.Admin) return;
        if (m.Masked)
        {
            if (m.MaskedByAdmin && !u.Admin)
            {
                Error(s, m.Room, "An admin masked this message");
                return;
            }
            m.Masked = m.MaskedByAdmin = false;
        }
        else
        {
            m.Masked = true;
            m.MaskedByAdmin = u.Admin && !author;
        }
        m.Recipients.ForEach(x => SendTo(x, "♣mask♣" + m.Room + "░" + f[4] + "░" + m.MaskedByAdmin));
    }

    private void Translate(Session s, string[] f)
    {
        // ░lang░messageId░N░text; the text is sent back unchanged, there being no translator.
        if (!messages.TryGetValue(int.Parse(f[2]), out ChatMessage m)) return;
        if (m.IgnoredLangs.Contains(f[1]) || string.Equals(m.Lang, f[1], StringComparison.OrdinalIgnoreCase)) return;
        s.Send("♣translate♣░" + f[2] + "░" + f[3] + "░" + m.Lang + "░" + OneLine(string.Join("░", f, 4, f.Length - 4)));
    }

    #endregion

    #region Rooms

    private string RoomsLine() => "♣Rooms♣" + string.Join(",", rooms.Values.Select(r => string.Join("░", r.Name, r.Owner.Username,
        r.Members.Count, r.Invited.Count, r.Number, r.Public, string.Join("█", r.Members.Select(x => x.Username)), string.Join("█", r.Invited.Select(x => x.Username)))));

    private void PushRooms()
    {
        string line = RoomsLine();
        foreach (Session x in LoggedIn) x.Send(line);
    }

    private void PushParticipants(int room)
    {
        List<User> members = MembersOf(room);
        if (members.Count == 0) return;
        string line = "♣Participats♣" + room + "," + string.Join(",", members.Select(x => string.Join("░", x.Username, x.DisplayName, x.Admin, x.Muted, x.Lang, x.Status)));
        members.ForEach(x => SendTo(x, line));
    }

    private void PushParticipantsOf(User u)
    {
        PushParticipants(0);
        foreach (ChatRoom r in rooms.Values.Where(r => r.Members.Contains(u))) PushParticipants(r.Number);
    }

    private string RoomInvite(ChatRoom r, bool focus) => "♣roominvite♣" + string.Join("░", r.Name, r.Number, r.Owner.Username, r.Public, focus,
        r.Welcome.ReplaceLineEndings("█"), r.AutoClose);

    /// <summary>The room, when the sender owns it or is an admin.</summary>
    private ChatRoom OwnedRoom(Session s, int number)
    {
        if (rooms.TryGetValue(number, out ChatRoom r) && (r.Owner == s.User || s.User.Admin)) return r;
        Error(s, number, "Only the room's owner or an admin can do that");
        return null;
    }

    private void Join(User u, ChatRoom r, bool focus)
    {
        r.Invited.Remove(u);
        if (!r.Members.Contains(u)) r.Members.Add(u);
        SendTo(u, RoomInvite(r, focus));
        if (r.Welcome.Length > 0) SendTo(u, r.Number + "░♣WelcomeMSG♣" + r.Welcome.ReplaceLineEndings("▓"));
        PushParticipants(r.Number);
    }

    private void Invite(Session s, string name, string flag, int number)
    {
        User u = s.User;
        if (!rooms.TryGetValue(number, out ChatRoom r))
        {
            Error(s, number, "This room no longer exists");
            return;
        }
        if (flag == "true")
        {
            if (r.Members.Contains(u)) return;
            if (r.Banned.Contains(u) && !u.Admin) Error(s, number, "You are banned from " + r.Name);
            else if (!r.Public && !r.Invited.Contains(u) && !u.Admin) Error(s, number, r.Name + " is private");
            else Join(u, r, true);
        }
        else
        {
            User target = Find(name);
            if (r.Owner != u && !u.Admin) Error(s, number, "Only the room's owner or an admin can invite");
            else if (target == null) Error(s, number, "No user is named " + name);
            else
            {
                r.Banned.Remove(target);
                if (SessionOf(target) != null) Join(target, r, false);
                else if (!r.Invited.Contains(target)) r.Invited.Add(target);
            }
        }
        PushRooms();
    }

    private void NewRoom(Session s, string[] f)
    {
        // displayName░user,user…░owner: the sender owns the room.
        ChatRoom r = new ChatRoom { Number = nextRoom++, Name = f[0], Owner = s.User };
        rooms[r.Number] = r;
        foreach (User guest in f[1].Split(',').Select(Find).Where(x => x != null).Distinct())
        {
            if (SessionOf(guest) != null) r.Members.Add(guest);
            else r.Invited.Add(guest);
        }
        if (!r.Members.Contains(s.User)) r.Members.Insert(0, s.User);
        r.Members.ForEach(x => SendTo(x, RoomInvite(r, x == s.User)));
        PushParticipants(r.Number);
        PushRooms();
    }

    private void Leave(Session s, int number)
    {
        if (!rooms.TryGetValue(number, out ChatRoom r)) return;
        r.Members.Remove(s.User);
        s.Send(number + "░♣leaveroom♣");
        PushParticipants(number);
        CloseIfEmpty(r);
        PushRooms();
    }

    private void CloseIfEmpty(ChatRoom r)
    {
        if (r.Members.Count == 0 && (r.AutoClose || closeEmptyRooms)) rooms.Remove(r.Number);
    }

    private void CloseRoom(ChatRoom r)
    {
        r.Members.ForEach(x => SendTo(x, r.Number + "░♣leaveroom♣"));
        rooms.Remove(r.Number);
        PushRooms();
    }

    #endregion

    #region Profile

    private void UpdateProfile(Session s, string[] f)
    {
        // username░displayName░email░lang░status
        User u = s.User;
        User other = Find(f[0]);
        bool ok = (other == null || other == u) && !f.Any(ToolBox.IllegalChar) && f[0].Length > 0;
        if (ok)
        {
            Rename(u, f[0]);
            u.DisplayName = f[1];
            u.Email = f[2];
            if (f[3].Length > 0) u.Lang = f[3];
            u.Status = f[4];
        }
        s.Send("♣ProfileResult♣" + ok);
        if (ok)
        {
            PushParticipantsOf(u);
            PushRooms();
        }
    }

    private void Rename(User u, string username)
    {
        users.Remove(u.Username);
        u.Username = username;
        users[username] = u;
    }

    #endregion

    #region Admin

    private string UsersLine() => "♣users♣" + string.Join("░", users.Values.Select(x => string.Join("█", x.DisplayName, x.Username, x.Email,
        x.Muted, x.Enabled, x.Admin, x.Lang, x.Status, SessionOf(x) != null, SessionOf(x)?.IP ?? string.Empty)));

    private string SettingsLine() => "♣ServerSettings♣" + string.Join("█", serverName, port, welcome.ReplaceLineEndings("▓"), eula.ReplaceLineEndings("▓"),
        background, translatorKey, profanitiesOff, registrationOpen, string.Join("░", blockedIPs), mailServer, mailPort, mailFrom, mailSupport,
        mailSSL, string.Join("░", profanities), closeEmptyRooms, string.Join("░", languages), maxConnections, publish);

    private void AdminCommand(Session s, string command, string body, string[] f)
    {
        switch (command)
        {
            case "users":
                break;
            case "newuser":
                // username░displayName░email░lang░enabled░admin░muted░passwordHash
                if (Find(f[0]) != null || f.Take(7).Any(ToolBox.IllegalChar)) Info(s, "The user " + f[0] + " could not be added");
                else users[f[0]] = new User { Username = f[0], DisplayName = f[1], Email = f[2], Lang = f[3], Enabled = bool.Parse(f[4]),
                    Admin = bool.Parse(f[5]), Muted = bool.Parse(f[6]), PasswordHash = f[7] };
                break;
            case "updateuser":
                UpdateUser(s, f);
                break;
            case "setpassword":
                User withPassword = Find(f[0]);
                if (withPassword != null) withPassword.PasswordHash = ToolBox.EncryptPassword(string.Join("░", f, 1, f.Length - 1));
                break;
            case "deleteuser":
                User deleted = Find(body);
                if (deleted == null || IsAdminAccount(deleted)) break;
                users.Remove(deleted.Username);
                SessionOf(deleted)?.Close();
                foreach (ChatRoom r in rooms.Values)
                {
                    r.Invited.Remove(deleted);
                    r.Banned.Remove(deleted);
                }
                break;
            case "ServerSettings":
                s.Send(SettingsLine());
                return;
            case "UpdateServerSettings":
                UpdateSettings(body.Split('█'));
                return;
            case "EmailTest":
                string[] mail = body.Split('█');
                Task.Run(() => s.Send("♣EmailTestResult♣" + string.Join("░", EmailTest(mail[0], mail[1], bool.Parse(mail[2])))));
                return;
            default:
                return;
        }
        s.Send(UsersLine());
    }

    private void UpdateUser(Session s, string[] f)
    {
        // oldUsername░username░displayName░email░lang░enabled░admin░muted
        User u = Find(f[0]);
        if (u == null) return;
        User other = Find(f[1]);
        if ((other != null && other != u) || f.Any(ToolBox.IllegalChar))
        {
            Info(s, "The user " + f[0] + " could not be changed");
            return;
        }
        bool isAdminAccount = IsAdminAccount(u);
        if (!isAdminAccount) Rename(u, f[1]);
        u.DisplayName = f[2];
        u.Email = f[3];
        u.Lang = f[4];
        bool admin = isAdminAccount || bool.Parse(f[6]);
        if (admin != u.Admin) SendTo(u, "♣admin♣");
        u.Admin = admin;
        u.Enabled = isAdminAccount || bool.Parse(f[5]);
        u.Muted = !isAdminAccount && bool.Parse(f[7]);
        if (!u.Enabled) SessionOf(u)?.Close();
        PushParticipantsOf(u);
        PushRooms();
    }

    private void UpdateSettings(string[] f)
    {
        static List<string> List(string field) => field.Split('░').Where(x => x.Length > 0).ToList();
        serverName = f[0]; port = f[1]; welcome = f[2]; eula = f[3]; background = f[4]; translatorKey = f[5];
        profanitiesOff = bool.Parse(f[6]); registrationOpen = bool.Parse(f[7]); blockedIPs = List(f[8]);
        mailServer = f[9]; mailPort = f[10]; mailFrom = f[11]; mailSupport = f[12]; mailSSL = bool.Parse(f[13]);
        profanities = List(f[14]); closeEmptyRooms = bool.Parse(f[15]); languages = List(f[16].ToUpperInvariant());
        maxConnections = f[17]; publish = bool.Parse(f[18]);
        string line = "♣RefreshConfig♣" + string.Join("█", serverName, background, registrationOpen, true, string.Join("░", languages));
        foreach (Session x in LoggedIn) x.Send(line);
    }

    /// <summary>Connects to the mail server and reports what it answered, or why it could not.</summary>
    private static List<string> EmailTest(string host, string mailPort, bool ssl)
    {
        List<string> result = new List<string>();
        try
        {
            using TcpClient client = new TcpClient();
            if (!client.ConnectAsync(host, int.Parse(mailPort)).Wait(5000)) throw new TimeoutException("no answer within 5 seconds");
            Stream stream = client.GetStream();
            stream.ReadTimeout = 5000;
            if (ssl)
            {
                SslStream secure = new SslStream(stream);
                secure.AuthenticateAsClient(host);
                stream = secure;
            }
            StreamReader reader = new StreamReader(stream);
            StreamWriter writer = new StreamWriter(stream) { NewLine = "\r\n", AutoFlush = true };
            result.Add("Connected to " + host + ":" + mailPort);
            result.Add(reader.ReadLine() ?? "(the server closed the connection)");
            writer.WriteLine("QUIT");
            result.Add(reader.ReadLine() ?? "(the server closed the connection)");
        }
        catch (Exception e)
        {
            result.Add("Could not reach " + host + ":" + mailPort);
            result.Add((e.InnerException ?? e).Message);
        }
        return result.Select(OneLine).ToList();
    }

    #endregion
}
