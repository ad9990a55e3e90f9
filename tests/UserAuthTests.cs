/*
 * Checks that a saved line built from the login, '|' and the stored _password, read back by the
 * UserAuth line constructor, gives the same Login and Password, here with a space in the password.
 */
using RFLauncher.controls;
using Xunit;

namespace RFLauncher.Tests
{
    public class UserAuthTests
    {
        [Fact]
        public void SavedLoginLineReadsBackTheSameLoginAndPassword()
        {
            var saved = new UserAuth("player", "secret pass");
            var line = saved.Login + "|" + saved._password;

            var read = new UserAuth(line);

            Assert.Equal("player", read.Login);
            Assert.Equal(saved.Password, read.Password);
        }
    }
}
