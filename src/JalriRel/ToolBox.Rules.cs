using System;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace JalriRel
{
    /// <summary>
    /// The text rules of the chat. This file names no WPF type, so that the tests and the server
    /// stand-in can compile it alone.
    /// </summary>
    public static partial class ToolBox
    {
        /// <summary>
        /// The characters that the line protocol uses to start records and to separate fields and
        /// lists.
        /// </summary>
        private static readonly char[] Separators = { '¶', '♣', '░', '█', '▓', '║', '◊', '▀', ',' };

        private static readonly Regex EmailPattern = new Regex(@"^[A-Za-z0-9._%+\-]+@[A-Za-z0-9\-]+(\.[A-Za-z0-9\-]+)*\.[A-Za-z]{2,}$");

        /// <summary>
        /// A one-way hash of the password: the hex SHA-256 of its UTF-8 bytes.
        /// </summary>
        public static string EncryptPassword(string Password)
        {
            using (SHA256 sha = SHA256.Create())
            {
                byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(Password));
                return BitConverter.ToString(hash).Replace("-", string.Empty);
            }
        }

        /// <summary>
        /// True when the text holds a character that the protocol uses as a separator.
        /// </summary>
        public static bool IllegalChar(string Text)
        {
            return Text.IndexOfAny(Separators) >= 0;
        }

        /// <summary>
        /// True only for a whole e-mail address such as "name@host.org".
        /// </summary>
        public static bool ValidateEmailAddress(string Email)
        {
            return Email != null && EmailPattern.IsMatch(Email);
        }
    }
}
