/*
 * Runs the launcher window: button handlers pass account actions to the SirinAPI instance, and
 * that API's static events come back through the dispatcher to change which panel is visible. Show
 * makes the login, account and two-factor panels exclusive. The two-factor panel records which of
 * the other two was open so Cancel can return there. Warnings and status text are written to the
 * message field.
 */
using System;
using System.Windows;
using RFLauncher.controls;
using RFLauncher.utility;

namespace RFLauncher
{
    /// <summary>
    /// Логика взаимодействия для MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Set by the constructor to the most recently created window, so other code can reach it
        /// without a reference.
        /// </summary>
        public static MainWindow Instance;
        internal r3EngineConfig r3Config;
        internal SirinAPI zoneserver;
        public UpdateSync Sync;
        /// <summary>
        /// Target for Cancel2FA; it is set only when the two-factor panel opens from a hidden
        /// state, and stays null until then.
        /// </summary>
        private FrameworkElement returnFromTwoFactor;

        public MainWindow()
        {
            Instance = this;
            r3Config = new r3EngineConfig();
            zoneserver = new SirinAPI();
            InitializeComponent();
            // The updater control exists only after InitializeComponent, so Sync must be assigned
            // after that call.
            Sync = updater;

            // Each handler wraps its UI changes in OnUI, so they run on the window's dispatcher
            // whatever thread raises the event.
            SirinAPI.OnMessageFired += DrawMessageWarning;
            SirinAPI.OnRegistrationSuccessful += () => OnUI(() =>
            {
                registration.Visibility = Visibility.Hidden;
                login.Visibility = Visibility.Visible;
            });
            SirinAPI.OnLoggedIn += () => OnUI(() =>
            {
                // Remember-me is saved only on a successful login, using the checkbox state at
                // that moment; an indeterminate checkbox counts as false.
                r3Config.writeRememberMePreferencesToConfig(UserData.Instance.Username, login.cbxRememberMe.IsChecked == true);
                Show(account);
            });
            SirinAPI.OnLoggedOut += () => OnUI(() => Show(loginPanel));
            // The pending argument is ignored; passing null keeps any secret text already on the
            // panel.
            SirinAPI.On2FAInputTriggered += pending => OnUI(() => ShowTwoFactor(null));
            SirinAPI.OnSetup2FATriggered += key => OnUI(() => ShowTwoFactor("Put this secret into your authenticator app: " + key));
            SirinAPI.On2FAEnabled += () => OnUI(() => Show(account));
            SirinAPI.OnPasswordChanged += () => OnUI(() => oldPassword.Password = newPassword.Password = "");
            SirinAPI.OnResetPasswordSuccess += () => OnUI(() => Show(loginPanel));
            UserData.Instance.On2FAStateChanged += () => OnUI(() =>
                toggle2FA.Content = UserData.Instance._2FAStatus ? "Disable two-factor" : "Enable two-factor");
            registration.OnPasswordsNotEqual += () => DrawMessageWarning("The passwords do not match.");
        }

        public void DrawMessageWarning(string text)
        {
            OnUI(() => message.Text = text);
        }

        /// <summary>
        /// BeginInvoke queues the action and returns at once, so changes apply later, in the order
        /// they were queued.
        /// </summary>
        private void OnUI(Action action)
        {
            Dispatcher.BeginInvoke(action);
        }

        private void Show(FrameworkElement panel)
        {
            loginPanel.Visibility = account.Visibility = twoFactor.Visibility = Visibility.Hidden;
            panel.Visibility = Visibility.Visible;
        }

        private void ShowTwoFactor(string text)
        {
            // Only on first entry does this record the return panel and clear old text; a repeat
            // call while the panel is open keeps both.
            if (twoFactor.Visibility != Visibility.Visible)
            {
                returnFromTwoFactor = account.Visibility == Visibility.Visible ? account : loginPanel;
                secret.Text = "";
            }
            if (text != null)
                secret.Text = text;
            Show(twoFactor);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            updater.Startup();
        }

        private void Settings_Click(object sender, RoutedEventArgs e)
        {
            settings.Visibility = Visibility.Visible;
        }

        private void ResetPassword_Click(object sender, RoutedEventArgs e)
        {
            zoneserver.resetPassword(resetLogin.Text, resetNewPassword.Password);
        }

        private async void StartGame_Click(object sender, RoutedEventArgs e)
        {
            // Launch runs only after the client check finishes and returns true.
            if (await login.CheckMD5Client())
                zoneserver.launch();
        }

        private void Logout_Click(object sender, RoutedEventArgs e)
        {
            zoneserver.logout();
        }

        private void ChangePassword_Click(object sender, RoutedEventArgs e)
        {
            zoneserver.changePassword(oldPassword.Password, newPassword.Password);
        }

        private void Toggle2FA_Click(object sender, RoutedEventArgs e)
        {
            zoneserver.manage2FA(!UserData.Instance._2FAStatus);
        }

        private void UntrustThisPC_Click(object sender, RoutedEventArgs e)
        {
            zoneserver.untrust2FADevice();
        }

        private void UntrustAllPCs_Click(object sender, RoutedEventArgs e)
        {
            zoneserver.untrustAll2FADevices();
        }

        private void Confirm2FA_Click(object sender, RoutedEventArgs e)
        {
            // Empty, non-numeric, negative or out-of-range input fails, e.g. "12 34" is rejected
            // while " 123456 " trims to 123456.
            if (!uint.TryParse(code.Text.Trim(), out uint value))
            {
                DrawMessageWarning("The two-factor code must be a number.");
                return;
            }

            zoneserver._2FAConfirm(value, trustThisPC.IsChecked == true, false);
            code.Text = "";
        }

        private void Cancel2FA_Click(object sender, RoutedEventArgs e)
        {
            zoneserver._2FACancel("", false, true);
            code.Text = "";
            // Returns to the panel recorded when the two-factor panel was opened.
            Show(returnFromTwoFactor);
        }
    }
}
