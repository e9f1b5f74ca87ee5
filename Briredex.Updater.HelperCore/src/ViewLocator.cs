using System;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Briredex.Updater.HelperCore.ViewModels;

namespace Briredex.Updater.HelperCore
{
    /// <summary>
    /// Shows a view model through the view of the same name in the Views namespace, e.g.
    /// ViewModels.UpdateViewModel through Views.UpdateView.
    /// </summary>
    public class ViewLocator : IDataTemplate
    {
        public Control Build(object data)
        {
            var name = data.GetType().FullName.Replace("ViewModel", "View");
            var type = Type.GetType(name);

            if (type != null)
            {
                return (Control)Activator.CreateInstance(type);
            }

            return new TextBlock { Text = "Not Found: " + name };
        }

        public bool Match(object data)
        {
            return data is ViewModelBase;
        }
    }
}
