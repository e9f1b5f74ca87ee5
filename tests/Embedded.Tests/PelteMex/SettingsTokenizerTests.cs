/*
 * Checks that settings saved as text through one Tokenizer read back through a second Tokenizer
 * over the same text. Each setting comes back as a name atom, an equals token and a value atom,
 * and Load then takes the value from the reader.
 */
using System.IO;
using PelteMex.LWData;
using Xunit;

namespace Embedded.Tests.PelteMex
{
    public class SettingsTokenizerTests
    {
        [Fact]
        public void SettingsWrittenAsTextReadBack()
        {
            StringWriter text = new StringWriter();
            Tokenizer writer = new Tokenizer(text);
            // The path holds backslashes and double quotes, so reading it back equal covers
            // characters the text format has to quote.
            new StringSetting("Folder") { SettingValue = "C:\\My \"Pages\"" }.Save(writer);
            new BooleanSetting("Sound") { SettingValue = true }.Save(writer);

            Tokenizer reader = new Tokenizer(new StringReader(text.ToString()));
            StringSetting folder = new StringSetting("Folder");
            BooleanSetting sound = new BooleanSetting("Sound");
            foreach (UserSetting setting in new UserSetting[] { folder, sound })
            {
                Assert.Equal(TokenType.Atom, reader.GetToken());
                Assert.Equal(setting.Name, reader.Token);
                Assert.Equal(TokenType.Equals, reader.GetToken());
                Assert.Equal(TokenType.Atom, reader.GetToken());
                // Load is called only after the value atom has been read, so it works from the
                // token already current in the reader.
                Assert.True(setting.Load(reader));
            }

            Assert.Equal("C:\\My \"Pages\"", folder.SettingValue);
            Assert.True(sound.SettingValue);
            // The two settings use up the whole text, so nothing follows the second value.
            Assert.Equal(TokenType.EndOfFile, reader.GetToken());
        }
    }
}
