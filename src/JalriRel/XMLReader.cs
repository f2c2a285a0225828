using System;
using System.IO;
using System.Windows.Media;
using System.Xml;
using Client;

namespace JalriRel
{
    /// <summary>
    /// Opens a conversation saved by XMLWriter in a new read-only tab.
    /// </summary>
    public static class XMLReader
    {
        public static void OpenConversation(Chat chat, string FileName)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(FileName);

            // Below -3 (a kicked room), so no server room and no AddMessage target has it.
            int number = -4;
            while (chat.GetRoomFromRoomNumber(number) != chat.tabItem1) number--;

            Room room = new Room();
            room.chat = chat;
            room.OpenedFromFile = true;
            room.FileName = FileName;
            room.RoomNumber = number;
            room.DisplayName = Path.GetFileNameWithoutExtension(FileName);
            chat.tabControl1.Items.Add(room);
            chat.tabControl1.SelectedItem = room;

            foreach (XmlElement m in doc.DocumentElement.SelectNodes("Message"))
            {
                // Message id 0: the saved messages never merge with live ones.
                chat.AddMessage(m.GetAttribute("Username"), m.GetAttribute("DisplayName"), m.InnerText, number, 0,
                    bool.Parse(m.GetAttribute("ServerMsg")), bool.Parse(m.GetAttribute("ShowTime")), bool.Parse(m.GetAttribute("ShowName")),
                    (Color)ColorConverter.ConvertFromString(m.GetAttribute("BackColour")), (Color)ColorConverter.ConvertFromString(m.GetAttribute("ForeColour")));
                ((msg)room.MsgStack.Children[room.MsgStack.Children.Count - 1]).lblTimeStamp.Content = m.GetAttribute("Time");
            }
        }
    }
}
