/*
 * User control whose visual tree is read from the accompanying XAML file when it is constructed.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace Briredex.Updater.HelperCore.Views
{
    public class UpdatingAppView : UserControl
    {
        public UpdatingAppView()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            AvaloniaXamlLoader.Load(this);
        }
    }
}
