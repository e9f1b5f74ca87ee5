/*
 * User control that builds its layout from its XAML markup as part of construction, before
 * display.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace Briredex.Updater.HelperCore.Views
{
    public class UpdatingAppsListView : UserControl
    {
        public UpdatingAppsListView()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            AvaloniaXamlLoader.Load(this);
        }
    }
}
