using System.Collections.Generic;

namespace CommonRefactor.Base.WinControls
{
    /// <summary>
    /// An object whose properties a property pane lists.
    /// </summary>
    public interface IPropertyPaneEditable
    {
        IEnumerable<PropertyPaneProperty> GetPropertyEnumerator();
    }
}
