using System.IO;

namespace JalriRel.Properties
{
    /// <summary>
    /// The program's sounds, embedded from Resources/ (silent placeholders). Each read gives a
    /// new stream for a SoundPlayer.
    /// </summary>
    internal static class Resources
    {
        internal static Stream AdminMsg
        {
            get { return Get("AdminMsg"); }
        }

        internal static Stream sound
        {
            get { return Get("sound"); }
        }

        internal static Stream NewRoom
        {
            get { return Get("NewRoom"); }
        }

        private static Stream Get(string Name)
        {
            return typeof(Resources).Assembly.GetManifestResourceStream("JalriRel.Resources." + Name + ".wav");
        }
    }
}
