/*
 * User control whose visual tree is built from its XAML file inside the constructor, before any
 * use.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace Briredex.Updater.HelperCore.Views
{
    public class RegisteredAppListView : UserControl
    {
        public RegisteredAppListView()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            AvaloniaXamlLoader.Load(this);
        }
    }
}
