/*
 * Collects a new username and password, checks that the two password boxes agree, and reports the
 * outcome through events. A mismatch raises OnPasswordsNotEqual, while a match raises
 * OnRegisterClicked with the entered credentials.
 */
using System.Windows;
using System.Windows.Controls;

namespace RFLauncher.controls
{
    /// <summary>
    /// Логика взаимодействия для Registration.xaml
    /// </summary>
    public partial class Registration : UserControl
    {
        public event NullEventHandler OnPasswordsNotEqual;
        public event NullEventHandler OnClose;
        public event OnRegisterClickedEvent OnRegisterClicked;

        public Registration()
        {
            InitializeComponent();
        }

        public void Clear()
        {
            txtNewUsername.Text = txtNewPassword.Password = txtConfirmPassword.Password = "";
        }

        private void reg_Click(object sender, RoutedEventArgs e)
        {
            // A mismatch stops here after the mismatch event fires, so OnRegisterClicked is never
            // raised for differing passwords.
            if (!checkPasswordsMatch())
                return;

            LoginData data = new LoginData
            {
                username = txtNewUsername.Text,
                password = txtNewPassword.Password
            };

            OnRegisterClicked?.Invoke(data);
        }

        private bool checkPasswordsMatch()
        {
            if (txtNewPassword.Password != txtConfirmPassword.Password)
            {
                OnPasswordsNotEqual?.Invoke();
                return false;
            }

            return true;
        }

        private void Escape(object sender, RoutedEventArgs e)
        {
            // Hides itself before raising OnClose, so handlers see the control already hidden.
            Visibility = Visibility.Hidden;
            OnClose?.Invoke();
        }
    }
}
