using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using RFLauncher.Properties;

namespace RFLauncher.controls
{
    public partial class LoginControl
    {
        /// <summary>
        /// Per-instance list of remembered accounts, rebuilt from the file by Load.
        /// </summary>
        private List<UserAuth> Items = new List<UserAuth>();
        /// <summary>
        /// Static, and set before validation, so it holds the typed login even when the check
        /// fails.
        /// </summary>
        public static string CurrentLogin;

        public LoginControl()
        {
            InitializeComponent();
            Load();
        }

        void Load()
        {
            Items.Clear();

            // Each line is parsed by UserAuth(string); a missing file leaves the list empty.
            if (File.Exists(@"Launcher\users.lst"))
                Items.AddRange(File.ReadAllLines(@"Launcher\users.lst", Encoding.UTF8).Select(s => new UserAuth(s)));

            login.ItemsSource = null;
            login.ItemsSource = Items;
            cbxRememberMe.IsChecked = Settings.Default.SaveUserInList;
        }

        void Save()
        {
            // Writes each account as login|encoded password, using the stored encoded value
            // directly so the file never holds the plain password; UserAuth(string) reverses this.
            File.WriteAllLines(@"Launcher\users.lst", Items.Select(s => s.Login + "|" + s._password), Encoding.UTF8);
        }

        private async void button_MouseDown(object sender, MouseButtonEventArgs e)
        {
            CurrentLogin = login.Text;

            // Returns without remembering anything when validation fails.
            if (await CheckUserAuth() == false)
                return;

            if (cbxRememberMe.IsChecked == true)
            {
                // Skips the add when an identical login and password pair is already remembered,
                // but the file is rewritten either way.
                if (Items.FirstOrDefault(u => u.Login == login.Text && u.Password == password.Password) == null)
                {
                    Items.Add(new UserAuth(login.Text, password.Password));
                }

                Save();
            }

            button.Dispatcher.Invoke(() =>
            {
                button.IsEnabled = false;
            });
            button.Dispatcher.Invoke(() =>
            {
                button.IsEnabled = true;
            });
        }

        private void Label_MouseEnter(object sender, MouseEventArgs e)
        {
            ((DropShadowEffect) ((Label) sender).Effect).ShadowDepth = 5;
            ((Label) sender).Foreground = Brushes.White;
        }

        private void Label_MouseLeave(object sender, MouseEventArgs e)
        {
            ((DropShadowEffect) ((Label) sender).Effect).ShadowDepth = 0;
            ((Label) sender).Foreground = Brushes.Silver;
        }

        private async Task<bool> CheckUserAuth()
        {
            // The short awaited delay makes the method yield before validating.
            await Task.Delay(20);

            // Both fields need at least three characters, and only then are the credentials sent;
            // true means only that they were sent, not that the server accepted them.
            if (login.Text?.Length < 3)
            {
                MessageBox.Show("Login is incorrect");
                return false;
            }

            if (password.Password?.Length < 3)
            {
                MessageBox.Show("Passport is incorrect");
                return false;
            }

            MainWindow.Instance.zoneserver.login(login.Text, password.Password);
            return true;
        }

        internal async Task<bool> CheckMD5Client()
        {
            // Whatever the check returns, the updater's title label is cleared and its progress
            // bar hidden on the UI thread.
            bool b = await MainWindow.Instance.updater.CheckMD5();

            MainWindow.Instance.updater.lTitle.Dispatcher.Invoke(() =>
            {
                MainWindow.Instance.updater.lTitle.Content = "";
                MainWindow.Instance.updater.bar.Visibility = Visibility.Hidden;
            });

            // On a failed check, two status titles are shown with pauses of 2000 ms and 700 ms.
            // Then the login button is disabled and an update starts through the updater's own
            // click handler, called with null sender and arguments.
            if (b == false)
            {
                MainWindow.Instance.updater.Title = @"Обнаружено нарушение целостности файлов ...";
                await Task.Delay(2000);

                MainWindow.Instance.updater.Title = @"Производиться принудительное обновление до последней версии ...";
                await Task.Delay(700);
                button.Dispatcher.Invoke(() =>
                {
                    button.IsEnabled = false;
                });
                MainWindow.Instance.updater.updateNow_Click(null, null);
            }

            return b;
        }

        private void login_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Choosing a remembered account fills the password box with its decoded password; a
            // null selection leaves it unchanged.
            var user = (UserAuth) login.SelectedItem;

            if (user == null)
                return;

            password.Password = user.Password;
        }

        private void cbxRememberMe_Click(object sender, RoutedEventArgs e)
        {
            // The checkbox state is saved at once, so the next Load restores it.
            Settings.Default.SaveUserInList = cbxRememberMe.IsChecked.Value;
            Settings.Default.Save();
        }

        private void reg(object sender, MouseButtonEventArgs e)
        {
            Visibility = Visibility.Hidden;

            MainWindow.Instance.registration.Clear();
            MainWindow.Instance.registration.Visibility = Visibility.Visible;

            // Removing before adding keeps exactly one subscription of each handler, however many
            // times the registration panel is opened.
            MainWindow.Instance.registration.OnClose -= RegistrationOnOnClose;
            MainWindow.Instance.registration.OnRegisterClicked -= RegistrationOnOnRegisterClicked;
            MainWindow.Instance.registration.OnClose += RegistrationOnOnClose;
            MainWindow.Instance.registration.OnRegisterClicked += RegistrationOnOnRegisterClicked;
        }

        private void RegistrationOnOnRegisterClicked(LoginData data)
        {
            MainWindow.Instance.zoneserver.register(data.username, data.password);
        }

        private void RegistrationOnOnClose()
        {
            MainWindow.Instance.registration.Visibility = Visibility.Hidden;
            Visibility = Visibility.Visible;

            login.Text = password.Password = "";
        }

        private void config_MouseDown(object sender, MouseButtonEventArgs e)
        {
            var window = new WindowEditLogin
            {
                Owner = MainWindow.Instance
            };
            // ShowDialog blocks until the edit window closes; Load then re-reads users.lst so the
            // combo box matches the file.
            window.ShowDialog();
            Load();
        }
    }

    public class UserAuth
    {
        string _login;
        internal string _password;

        public string Login
        {
            get => _login;
            set => _login = value;
        }

        public string Password
        {
            // Decoding returns the padded string, and every space is then removed, which strips
            // the padding added by _encode.
            get => _decode(_password).Replace(" ", null);
            set => _password = _encode(value);
        }

        public bool IsSelected { get; set; }

        public UserAuth()
        {
        }

        public UserAuth(string login, string password)
        {
            Login = login;
            Password = password;
        }

        /// <summary>
        /// The stored field is decoded and then re-encoded by the Password setter. The decoded text
        /// is already padded to 30 characters, so no more padding is added and _password matches
        /// the stored value.
        /// </summary>
        public UserAuth(string line)
        {
            var parts = line.Split('|');
            if (parts.Length > 0)
                Login = parts[0];

            if (parts.Length > 1)
                Password = _decode(parts[1]);
        }

        public override string ToString()
        {
            return _login ?? "";
        }

        string _encode(string str)
        {
            var s = str;
            // Pads to at least 30 characters with spaces, writes each character as two hex digits
            // of 255 minus its code, then Base64-encodes the text; for example "a" (97) becomes
            // "9E", followed by 29 copies of "DF" for the spaces (255 - 32 = 223).
            s += new string(' ', Math.Max(0, 30 - s.Length));
            string res = null;
            foreach (char c in s)
                res += (255 - c).ToString("X2");

            return ToBase64Encode(res);
        }

        string _decode(string str)
        {
            str = ToBase64Decode(str);
            string res = null;
            // Reads the hex text two digits at a time and undoes the 255 subtraction; an empty
            // input skips the loop and returns null.
            for (int i = 0; i < str.Length; i += 2)
                res += ((char) (255 - Convert.ToInt32(str.Substring(i, 2), 16))).ToString();

            return res;
        }

        /// <summary>
        /// Encodes a string of text to Base64
        /// </summary>
        /// <param name="text"></param>
        /// <returns>Base64 encoded string of the text</returns>
        public static string ToBase64Encode(string text)
        {
            // Null or empty text is returned as is rather than encoded.
            if (string.IsNullOrEmpty(text))
                return text;

            byte[] bytes = Encoding.UTF8.GetBytes(text);
            var textBase64 = Convert.ToBase64String(bytes);
            return textBase64;
        }

        /// <summary>
        /// De-codes a string of text into clear text. The string must be base64
        /// encoded or this will fail.
        /// </summary>
        /// <param name="base64EncodedText"></param>
        /// <returns>Decoded text</returns>
        public static string ToBase64Decode(string base64EncodedText)
        {
            // Null or empty input is passed back unchanged before any conversion is tried.
            if (string.IsNullOrEmpty(base64EncodedText))
                return base64EncodedText;

            var bytes = Convert.FromBase64String(base64EncodedText);
            string str = Encoding.UTF8.GetString(bytes);

            return str;
        }
    }
}
