namespace PelteMex.Rubicon.Input.Menus
{
    /// <summary>
    /// Represent how different menu item widgets should look and behave.  Use when constructing menu items.
    /// </summary>
    public enum PopupMenuItemType
    {
        /// <summary>
        /// Used to set a menu item to "behave" normally.
        /// </summary>
        Normal = 0,

        /// <summary>
        /// Used to set a menu item to represent a separator
        /// </summary>
        Separator = 1,

        /// <summary>
        /// Used to set a menu item to have a sub menu (one that will expand once tapped)
        /// </summary>
        SubMenu = 2,

        /// <summary>
        /// Used to set a menu item to have a checkbox.  Item will need it's ChecItemChecked set to true
        /// to have the check fill the checkbox in.
        /// </summary>
        Checkbox = 3,

        /// <summary>
        /// Used to set a menu item to have a radio button.  Item will need it's ChecItemChecked set to true
        /// to have the radio circle have a dot.  May not have any use in Atlas.
        /// </summary>
        Radio = 4
    }
}
