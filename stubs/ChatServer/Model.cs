// STAND-IN for the chat server (see Program.cs): what it keeps in memory.
namespace ChatServer;

public class User
{
    public string Username, DisplayName, Email, PasswordHash;
    public string Lang = "EN", Status = "Available";
    public bool Enabled = true, Admin, Muted;
    public bool Topmost, Flash = true, Sound = true, AutoTranslate, ShowOriginal, ShowImages = true;
}

public class ChatRoom
{
    public int Number;
    public string Name, Welcome = string.Empty;
    public User Owner;
    public bool Public, AutoClose;
    public List<User> Members = new List<User>();
    public List<User> Invited = new List<User>();
    public List<User> Banned = new List<User>();
}

public class ChatMessage
{
    public int Room;
    public User Author;
    public string Lang;
    public bool Masked, MaskedByAdmin;
    public List<User> Recipients = new List<User>();
    public HashSet<string> IgnoredLangs = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
}
