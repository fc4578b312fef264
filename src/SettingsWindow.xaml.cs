using ConConnect.Properties;
using System.Windows;

namespace ConConnect
{
    /// <summary>
    /// Edits the user's settings: the company id sent with the login, and the log level read at
    /// the next start. Cancel closes without saving.
    /// </summary>
    public partial class SettingsWindow : Window
    {
        public SettingsWindow()
        {
            InitializeComponent();
            CompanyIdTextBox.Text = Settings.Default.CompanyId;
            LogLevelTextBox.Text = Settings.Default.LogLevel;
        }

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            Settings.Default.CompanyId = CompanyIdTextBox.Text;
            Settings.Default.LogLevel = LogLevelTextBox.Text;
            Settings.Default.Save();
            Close();
        }
    }
}
