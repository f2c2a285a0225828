// STAND-IN for the chat server (see Program.cs): one client connection, its framing and its writes.
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace ChatServer;

public class Session
{
    public const int PieceSize = 1000; // CL.msgsize: every piece but the last holds this many chars
    private static readonly UTF8Encoding Utf8 = new UTF8Encoding(false);
    private readonly Server server;
    private readonly TcpClient client;
    private readonly NetworkStream stream;
    private readonly object writeLock = new object();
    private readonly List<string> pieces = new List<string>();

    public readonly string IP;
    public User User;
    /// <summary>Set a second after login: pushes wait for the client's listening reader.</summary>
    public bool Ready;

    public Session(Server server, TcpClient client)
    {
        this.server = server;
        this.client = client;
        stream = client.GetStream();
        IP = ((IPEndPoint)client.Client.RemoteEndPoint).Address.ToString();
    }

    public void Run()
    {
        Decoder decoder = Utf8.GetDecoder();
        byte[] bytes = new byte[8192];
        char[] chars = new char[8192];
        StringBuilder pending = new StringBuilder();
        try
        {
            while (true)
            {
                int read = stream.Read(bytes, 0, bytes.Length);
                if (read == 0) break;
                int count = decoder.GetChars(bytes, 0, read, chars, 0);
                pending.Append(chars, 0, count);
                // A record may hold line breaks, so it ends where the client's write ended: with
                // the line break of WriteLine and nothing more waiting.
                if (!stream.DataAvailable && pending.Length > 0 && pending[pending.Length - 1] == '\n')
                {
                    string text = pending.ToString();
                    pending.Clear();
                    try
                    {
                        Frame(text);
                    }
                    catch (Exception e) when (e is FormatException || e is ArgumentException)
                    {
                        Console.Error.WriteLine(IP + ": unreadable data: " + e.Message);
                    }
                }
            }
        }
        catch (IOException) { }
        catch (ObjectDisposedException) { }
        finally
        {
            client.Close();
            server.Disconnected(this);
        }
    }

    private static bool StartsRecord(string text, int at)
    {
        return string.CompareOrdinal(text, at, "¶", 0, 1) == 0 || string.CompareOrdinal(text, at, "▀", 0, 1) == 0
            || string.CompareOrdinal(text, at, "alive◊", 0, 6) == 0;
    }

    /// <summary>The end of the record that starts at from: the next line that starts one, or the end.</summary>
    private static int RecordEnd(string text, int from)
    {
        int at = from;
        while ((at = text.IndexOf('\n', at)) >= 0)
        {
            at++;
            if (at >= text.Length || StartsRecord(text, at)) return at;
        }
        return text.Length;
    }

    private static string DropLineBreak(string text)
    {
        if (text.EndsWith("\r\n")) return text.Substring(0, text.Length - 2);
        if (text.EndsWith("\n")) return text.Substring(0, text.Length - 1);
        return text;
    }

    private void Frame(string text)
    {
        int at = 0;
        while (at < text.Length)
        {
            if (text[at] == '¶')
            {
                int end = RecordEnd(text, at);
                server.Handle(this, DropLineBreak(text.Substring(at + 1, end - at - 1)));
                at = end;
            }
            else if (text[at] == '▀')
            {
                // ▀i▀n▀piece: pieces 1..n joined give ¶ and the command.
                string[] head = text.Substring(at + 1).Split('▀', 3);
                int index = int.Parse(head[0]), total = int.Parse(head[1]);
                int start = at + head[0].Length + head[1].Length + 3;
                int end = index < total ? start + PieceSize : RecordEnd(text, start);
                if (index == 1) pieces.Clear();
                pieces.Add(text.Substring(start, end - start));
                at = index < total ? RecordEnd(text, end) : end;
                if (index == total)
                {
                    string joined = DropLineBreak(string.Concat(pieces));
                    pieces.Clear();
                    if (joined.StartsWith('¶')) server.Handle(this, joined.Substring(1));
                }
            }
            else
            {
                // alive◊ keep-alives, and anything that is not a record, up to the next record.
                at = RecordEnd(text, at);
            }
        }
    }

    /// <summary>Writes one line now: the replies that the client reads before it logs in.</summary>
    public void Reply(string line)
    {
        byte[] data = Utf8.GetBytes(line + "\r\n");
        lock (writeLock)
        {
            try
            {
                stream.Write(data, 0, data.Length);
                stream.Flush();
            }
            catch (Exception) { client.Close(); }
        }
    }

    /// <summary>A push after login; dropped until the client listens, which the login push makes up for.</summary>
    public void Send(string line)
    {
        if (Ready) Reply(line);
    }

    public void Close()
    {
        client.Close();
    }
}
