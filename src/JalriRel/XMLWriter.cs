/*
 * Writes a tab's messages under a Conversation root element, one Message element for each msg,
 * with its names, time label, flags and colours as attributes and its text as content. This is the
 * layout that XMLReader.OpenConversation reads back into a new tab.
 */
using System.Windows.Controls;
using System.Xml;
using Client;

namespace JalriRel
{
    /// <summary>
    /// Saves a tab's conversation to an XML file that XMLReader opens again.
    /// </summary>
    public static class XMLWriter
    {
        public static void SaveConversation(Room room, string FileName)
        {
            // The main chat's messages stand in the chat window's own MsgStack.
            StackPanel messages = room.RoomNumber == 0 ? room.chat.MsgStack : room.MsgStack;
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            using (XmlWriter writer = XmlWriter.Create(FileName, settings))
            {
                writer.WriteStartElement("Conversation");
                writer.WriteAttributeString("Room", room.DisplayName);
                foreach (msg m in messages.Children)
                {
                    writer.WriteStartElement("Message");
                    writer.WriteAttributeString("Username", m.Username);
                    writer.WriteAttributeString("DisplayName", m.DispalyName);
                    // The cast needs the time label to hold a string. XMLReader puts the saved
                    // string back into the same label.
                    writer.WriteAttributeString("Time", (string)m.lblTimeStamp.Content);
                    // bool.ToString gives True or False, which bool.Parse in XMLReader reads back.
                    writer.WriteAttributeString("ServerMsg", m.ServerMsg.ToString());
                    writer.WriteAttributeString("ShowTime", m.ShowTime.ToString());
                    writer.WriteAttributeString("ShowName", m.ShowName.ToString());
                    // The colour text must be a form that ColorConverter.ConvertFromString in
                    // XMLReader accepts.
                    writer.WriteAttributeString("BackColour", m.BackColour.ToString());
                    writer.WriteAttributeString("ForeColour", m.ForeColour.ToString());
                    writer.WriteString(m.Message);
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            }
        }
    }
}
