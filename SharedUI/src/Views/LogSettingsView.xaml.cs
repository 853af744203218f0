/*
 * A log settings panel whose buttons and text box forward to a view model it creates itself, which
 * validates, saves and reports the settings.
 */
using Pelroria.RP1210.Communication;
using Service.Logging;
using Service.Properties;
using Shared.Logging;
using SharedUI.Helpers;
using System.Windows;
using System.Windows.Controls;

namespace SharedUI.Views
{
    public partial class LogSettingsView : UserControl
    {
        public LogSettingsViewModel LogSettingsViewModel { get; set; }

        public LogSettingsView()
        {
            InitializeComponent();
            LogSettingsViewModel = new LogSettingsViewModel();
            // The view model becomes the DataContext so the XAML bindings resolve against this
            // same instance.
            DataContext = LogSettingsViewModel;
        }

        private void BrowseButton_Click(object sender, RoutedEventArgs e)
        {
            FileBrowserHelper.OpenFileBrowser(
                LogFileTextBox);
        }

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                LogSettingsViewModel.SaveLogSettings();
                MessageBox.Show(Service.Properties.Resources.SettingsSaved);
            }
            catch (RP1210CommunicationSystemException rp1210Exception)
            {
                // Only RP1210 system errors are caught; the error code becomes message text using
                // the view model's DebugFile. Other exceptions propagate.
                MessageBox.Show(rp1210Exception.ErrorCode.FromRP1210SystemExceptionError(
                    LogSettingsViewModel.DebugFile), string.Empty, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void LogFileTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Save is re-enabled or disabled on every keystroke from the view model's current
            // validity.
            LogSettingsViewModel.CanSave = LogSettingsViewModel.IsValid;
        }
    }
}
