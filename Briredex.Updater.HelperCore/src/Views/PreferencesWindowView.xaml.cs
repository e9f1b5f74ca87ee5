/*
 * User control whose content is loaded from its matching XAML markup as soon as it is constructed.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace Briredex.Updater.HelperCore.Views
{
    public class PreferencesWindowView : UserControl
    {
        public PreferencesWindowView()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            AvaloniaXamlLoader.Load(this);
        }
    }
}
