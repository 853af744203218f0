/*
 * Carries the application name, the preferred adapter IDs and the icon; TitleBar appends the
 * executing assembly's version to the name.
 */
using System.Drawing;

namespace AdapterTool
{
    public class AppInfoViewModel
    {
        public string Name { get; set; }

        public string TitleBar => $"{Name} {System.Reflection.Assembly.GetExecutingAssembly().GetName().Version}";

        public AppInfoViewModel(string name, List<string> preferredAdapters, Icon icon)
        {
            Name = name;
            PreferredAdapters = preferredAdapters;
            Icon = icon;
        }

        public List<string> PreferredAdapters { get; set; }

        public Icon Icon { get; set; }
    }
}
