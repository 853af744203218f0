/*
 * Runs at application startup: calls the helper's Synchronize step, reads the comma-separated
 * PreferredAdapters app setting into a trimmed list (" a, b,,c" gives a, b, c; a missing setting
 * gives an empty list), loads the window icon from a pack URI, and shows a MainWindow built on
 * those values.
 */
using AdapterTool.Helpers;
using System.Configuration;
using System.Windows;

namespace AdapterTool
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            AppStartupHelper.Synchronize();

            // The adapters listed first, from the PreferredAdapters setting of the app.config.
            List<string> preferredAdapters = (ConfigurationManager.AppSettings["PreferredAdapters"] ?? string.Empty)
                .Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(id => id.Trim()).ToList();
            var icon = AppStartupHelper.GetIcon("pack://application:,,,/AdapterTool;component/AdapterTool/Resources/AdapterTool.ico");
            var appInfo = new AppInfoViewModel(Service.Properties.Resources.AdapterTool, preferredAdapters, icon);

            new MainWindow(appInfo).Show();
        }
    }
}
