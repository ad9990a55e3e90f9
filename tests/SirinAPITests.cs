/*
 * Drives SirinAPI's account flows (registration, login, two-factor setup and confirmation,
 * password change and reset, trusted devices, launch and logout) and checks the ordered events and
 * messages each call raises. SirinFixture subscribes once to SirinAPI's static events and records
 * them. The xUnit collection creates one fixture, and so one SirinAPI, for every test in the
 * class. Accounts made in one test therefore remain for the others, which is why each test
 * registers login names that no other test uses.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using RFLauncher.utility;
using Xunit;

namespace RFLauncher.Tests
{
    public class SirinFixture
    {
        /// <summary>
        /// This single instance serves the whole collection; tests reach it through
        /// SirinAPITests.Api.
        /// </summary>
        internal readonly SirinAPI Api = new SirinAPI();
        public readonly List<string> Events = new List<string>();
        /// <summary>
        /// Set by the Setup2FA event, and its text is also used directly as the numeric
        /// confirmation code.
        /// </summary>
        public string Secret;

        public SirinFixture()
        {
            // The static events are subscribed only here, so handlers are added once rather than
            // once per test.
            SirinAPI.OnMessageFired += m => Events.Add(m);
            SirinAPI.OnLoggedIn += () => Events.Add("LoggedIn");
            SirinAPI.OnLoggedOut += () => Events.Add("LoggedOut");
            SirinAPI.OnSetup2FATriggered += s => { Secret = s; Events.Add("Setup2FA"); };
            SirinAPI.On2FAInputTriggered += pending => Events.Add("2FAInput:" + pending);
            SirinAPI.OnRegistrationSuccessful += () => Events.Add("Registered");
            SirinAPI.OnPasswordChanged += () => Events.Add("PasswordChanged");
            SirinAPI.OnResetPasswordSuccess += () => Events.Add("ResetPassword");
            SirinAPI.On2FAEnabled += () => Events.Add("2FAEnabled");
        }

        public List<string> Run(Action action)
        {
            Events.Clear();
            action();
            // Returns a copy, so the next Run clearing Events does not change a list that a test
            // is still asserting on.
            return new List<string>(Events);
        }

        /// <summary>
        /// Leaves the account registered, logged in and with two-factor confirmed, and returns the
        /// code, which later calls can reuse.
        /// </summary>
        public uint Enable2FA(string login, string password)
        {
            Api.register(login, password);
            Api.login(login, password);
            Api.manage2FA(true);
            // _2FAConfirm takes the code as a number, so the secret is parsed as a uint; a
            // non-numeric secret would make uint.Parse throw.
            uint code = uint.Parse(Secret);
            Api._2FAConfirm(code, false, false);
            return code;
        }
    }

    /// <summary>
    /// xUnit creates the fixture once for all classes marked [Collection("Sirin")], and tests in
    /// one collection do not run in parallel.
    /// </summary>
    [CollectionDefinition("Sirin")]
    public class SirinCollection : ICollectionFixture<SirinFixture>
    {
    }

    [Collection("Sirin")]
    public class SirinAPITests
    {
        private readonly SirinFixture sirin;
        private SirinAPI Api => sirin.Api;

        public SirinAPITests(SirinFixture sirin)
        {
            this.sirin = sirin;
        }

        [Fact]
        public void RegisterSucceedsOnceThenReportsTheDuplicate()
        {
            // On success the message comes before the Registered event. A second registration of
            // the same login raises only the failure message.
            Assert.Equal(new[] { "Registration Successful!", "Registered" }, sirin.Run(() => Api.register("alice", "alice1")));
            Assert.Equal(new[] { "Registration failed, duplicate username." }, sirin.Run(() => Api.register("alice", "other")));
        }

        [Fact]
        public void LoginChecksThePasswordAndTakesTheAccountState()
        {
            Api.register("bob", "bob123");
            // Set beforehand so the assertion below shows that login overwrites it with the
            // account's state, which is false for an account without two-factor.
            UserData.Instance._2FAStatus = true;

            Assert.Equal(new[] { "Login fail! Wrong login and/or password." }, sirin.Run(() => Api.login("bob", "wrong")));
            Assert.Equal(new[] { "LoggedIn" }, sirin.Run(() => Api.login("bob", "bob123")));
            Assert.Equal("bob", UserData.Instance.Username);
            Assert.False(UserData.Instance._2FAStatus);
        }

        [Fact]
        public void TwoFactorIsEnabledWithTheSecretsCodeAndThenAskedAtLogin()
        {
            Api.register("carol", "carol1");
            Api.login("carol", "carol1");

            Assert.Equal(new[] { "Setup2FA" }, sirin.Run(() => Api.manage2FA(true)));
            uint code = uint.Parse(sirin.Secret);
            // A wrong code (code + 1) reports the failure and raises 2FAInput with false, asking
            // for the code again. The right code then enables two-factor.
            Assert.Equal(new[] { "2FA code incorrect", "2FAInput:False" }, sirin.Run(() => Api._2FAConfirm(code + 1, false, false)));
            Assert.Equal(new[] { "2FAEnabled", "2FA Enabled" }, sirin.Run(() => Api._2FAConfirm(code, false, false)));
            Assert.True(UserData.Instance._2FAStatus);
            Assert.Equal(new[] { "2FA is already enabled on this account" }, sirin.Run(() => Api.manage2FA(true)));

            // With two-factor on, the correct password no longer logs in directly: it raises
            // 2FAInput with true and sets b2FAAuthConfirmPending. Confirming with true as the
            // second argument completes the login and clears the flag.
            Assert.Equal(new[] { "2FAInput:True" }, sirin.Run(() => Api.login("carol", "carol1")));
            Assert.True(SirinAPI.b2FAAuthConfirmPending);
            Assert.Equal(new[] { "LoggedIn" }, sirin.Run(() => Api._2FAConfirm(code, true, false)));
            Assert.False(SirinAPI.b2FAAuthConfirmPending);

            // Disabling also removes the trusted devices and resets the status in UserData.
            Assert.Equal(new[] { "2FA Disabled, all trusted devices removed" }, sirin.Run(() => Api.manage2FA(false)));
            Assert.False(UserData.Instance._2FAStatus);
        }

        [Fact]
        public void ChangePasswordNeedsTheOldPassword()
        {
            Api.register("dave", "dave12");
            Api.login("dave", "dave12");

            Assert.Equal(new[] { "Incorrect current password." }, sirin.Run(() => Api.changePassword("wrong", "dave34")));
            Assert.Equal(new[] { "Password update successful", "PasswordChanged" }, sirin.Run(() => Api.changePassword("dave12", "dave34")));
            // The new password logs in at once, because dave has no two-factor.
            Assert.Equal(new[] { "LoggedIn" }, sirin.Run(() => Api.login("dave", "dave34")));
        }

        [Fact]
        public void ResetPasswordNeedsTwoFactorAndItsCode()
        {
            Api.register("erin", "erin12");
            // An unknown login and an account without two-factor both fail before any code is
            // asked for.
            Assert.Equal(new[] { "Password reset failed: Could not find login" }, sirin.Run(() => Api.resetPassword("nobody", "new123")));
            Assert.Equal(new[] { "Password reset failed: 2FA not enabled on account." }, sirin.Run(() => Api.resetPassword("erin", "new123")));

            uint code = sirin.Enable2FA("frank", "frank1");
            // The reset below runs after logout, with no one logged in.
            Api.logout();
            Assert.Equal(new[] { "2FAInput:False" }, sirin.Run(() => Api.resetPassword("frank", "frank2")));
            // Confirming with the code is what applies the new password. The login that follows
            // asks for two-factor, which shows frank2 was accepted.
            Assert.Equal(new[] { "ResetPassword", "Password reset successful" }, sirin.Run(() => Api._2FAConfirm(code, false, false)));
            Assert.Equal(new[] { "2FAInput:True" }, sirin.Run(() => Api.login("frank", "frank2")));
        }

        [Fact]
        public void UntrustEnterWorldAndLogout()
        {
            Api.logout();
            // With no one logged in, launch is refused with a message.
            Assert.Equal(new[] { "Authentication required!" }, sirin.Run(() => Api.launch()));

            Api.register("gina", "gina12");
            Api.login("gina", "gina12");
            // gina has no two-factor, so removing the trusted device fails.
            Assert.Equal(new[] { "Could not remove trusted device, 2FA may not be enabled" }, sirin.Run(() => Api.untrust2FADevice()));

            // Leaves hank logged in with two-factor enabled, and the next call succeeds in that
            // state.
            sirin.Enable2FA("hank", "hank12");
            Assert.Equal(new[] { "Trusted device/s removed successfully." }, sirin.Run(() => Api.untrustAll2FADevices()));
            Assert.Equal(new[] { "LoggedOut" }, sirin.Run(() => Api.logout()));
        }

        [Fact]
        public void ServerTextsAreShownAsText()
        {
            // The strings are placed in unmanaged memory: message 254 carries an ANSI pointer and
            // 255 a UTF-16 one, and both must come out unchanged.
            var ascii = Marshal.StringToHGlobalAnsi("Server maintenance");
            var unicode = Marshal.StringToHGlobalUni("Технические работы");
            try
            {
                Assert.Equal(new[] { "Server maintenance" }, sirin.Run(() => SirinAPI.callbackHandler(0, 0, 254, ascii)));
                Assert.Equal(new[] { "Технические работы" }, sirin.Run(() => SirinAPI.callbackHandler(0, 0, 255, unicode)));
            }
            finally
            {
                // Freed in finally so that a failed assertion does not leak the buffers.
                Marshal.FreeHGlobal(ascii);
                Marshal.FreeHGlobal(unicode);
            }
        }
    }
}
