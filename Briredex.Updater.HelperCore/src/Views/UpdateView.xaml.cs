/*
 * User control whose content comes from its XAML markup, loaded during construction of each
 * instance.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace Briredex.Updater.HelperCore.Views
{
    public class UpdateView : UserControl
    {
        public UpdateView()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            AvaloniaXamlLoader.Load(this);
        }
    }
}
