using JalriRel;
using Xunit;

namespace JalriRel.Tests
{
    /// <summary>
    /// The rules that registration, login, the profile and the user manager rest on.
    /// </summary>
    public class ToolBoxRulesTests
    {
        [Fact]
        public void EncryptPassword_GivesTheSameHashForTheSamePasswordOnly()
        {
            // Login sends the hash and the server compares it with the stored one.
            string hash = ToolBox.EncryptPassword("secret");

            Assert.Equal(hash, ToolBox.EncryptPassword("secret"));
            Assert.NotEqual(hash, ToolBox.EncryptPassword("Secret"));
            Assert.DoesNotContain("secret", hash);
            Assert.False(ToolBox.IllegalChar(hash));
        }

        [Fact]
        public void IllegalChar_FlagsEverySeparatorOfTheProtocol()
        {
            foreach (string text in new[] { "a¶b", "a♣b", "a░b", "a█b", "a▓b", "a║b", "a◊b", "a▀b", "Smith, John" })
            {
                Assert.True(ToolBox.IllegalChar(text), text);
            }
        }

        [Fact]
        public void IllegalChar_AcceptsNamesAddressesAndPasswords()
        {
            Assert.False(ToolBox.IllegalChar("Anna-Lena O'Neil"));
            Assert.False(ToolBox.IllegalChar("anna.lena+chat@mail.example.org"));
            Assert.False(ToolBox.IllegalChar("p@ss w0rd!#$%"));
            Assert.False(ToolBox.IllegalChar(string.Empty));
        }

        [Fact]
        public void ValidateEmailAddress_AcceptsWholeAddresses()
        {
            Assert.True(ToolBox.ValidateEmailAddress("bob@example.com"));
            Assert.True(ToolBox.ValidateEmailAddress("anna.lena+chat@mail.example.org"));
        }

        [Fact]
        public void ValidateEmailAddress_RejectsWordsThatAreNoAddress()
        {
            // msg calls it on every word of a message, so plain words, links and smileys must fail.
            foreach (string word in new[] { "hello", "@bob", "bob@", "bob@localhost", "bob@@example.com", "bob@example.com,",
                "bob @example.com", "http://example.com", ":-)", string.Empty, null })
            {
                Assert.False(ToolBox.ValidateEmailAddress(word), word);
            }
        }
    }
}
