/*
 * Top-level window whose layout and bindings are loaded from its XAML when it is constructed.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace Briredex.Updater.HelperCore.Views
{
    public class MainWindowView : Window
    {
        public MainWindowView()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            AvaloniaXamlLoader.Load(this);
        }
    }
}
