using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

using System.IO;
using RFLauncher.controls;

namespace RFLauncher
{
    /// <summary>
    /// Логика взаимодействия для WindowEditLogin.xaml
    /// </summary>
    public partial class WindowEditLogin : Window
    {
        List<UserAuth> Items = new List<UserAuth>();

        public WindowEditLogin()
        {
            InitializeComponent();
            Load();
        }

        private void Load()
        {
            Items.Clear();

            // Relative path, resolved against the current working directory rather than the
            // BaseDirectory that App uses when creating the Launcher folder.
            if (File.Exists("Launcher\\users.lst"))
                Items.AddRange(File.ReadAllLines("Launcher\\users.lst", Encoding.UTF8).Select(s => new UserAuth(s)));

            login.ItemsSource = Items;
        }

        private void Save()
        {
            File.WriteAllLines("Launcher\\users.lst", Items.Select(s => s.Login + "|" + s._password), Encoding.UTF8);
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            int count = Items.Count(i => i.IsSelected);
            Items = Items.Where(i => !i.IsSelected).ToList();
            Save();
            MessageBox.Show($"Delete {count} item`s!");
            this.Close();
        }
    }
}
