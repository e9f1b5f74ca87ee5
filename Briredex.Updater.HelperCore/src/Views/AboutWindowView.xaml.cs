using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace Briredex.Updater.HelperCore.Views
{
    /// <summary>
    /// Code-behind for the About dialog, which the main window's view model opens.
    /// </summary>
    public class AboutWindowView : Window
    {
        public AboutWindowView()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            AvaloniaXamlLoader.Load(this);
        }
    }
}
