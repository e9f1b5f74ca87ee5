using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace Briredex.Updater.HelperCore.Views
{
    /// <summary>
    /// Code-behind for the language choice shown over the main window.
    /// </summary>
    public class LocalizationWindowView : UserControl
    {
        public LocalizationWindowView()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            AvaloniaXamlLoader.Load(this);
        }
    }
}
