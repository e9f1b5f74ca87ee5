/*
 * Builds the theme for the app's own pages. It has a fixed id and a four colour palette, and
 * generates no property sets. The pages, buttons, text boxes and check boxes get system page
 * classes; the rest take shared Atlas or default-theme classes. UserAccessible returns false, so
 * this theme is flagged as not for users.
 */
using System;
using System.Drawing;
using PelteMex.Rubicon.Themes;
using PelteMex.Themes;

namespace PelteMex.Rubicon.RubiconThemes
{
    /// <summary>
    /// The theme of the app's own pages and controls (toolbars, dialogs, the video controls): the
    /// system page, button, text box and toggle classes, and the default ones for the rest. It is
    /// not offered to users.
    /// </summary>
    public class SystemPagesTheme : Theme
    {
        public override string FriendlyName
        {
            get { return "System Pages Theme"; }
        }

        public override bool UserAccessible
        {
            get { return false; }
        }

        public SystemPagesTheme(Theme parentTheme) : base(parentTheme)
        {
            // Set directly, with no virtual hook as in BmsDfltTheme, so derived classes cannot
            // change it.
            _uniqueID = new Guid("C2FDA14E-EECC-4C68-B0A1-D8FBC625ED14");

            // Only the two background and text pairs, with no accents, and no GeneratePropertySet
            // call, so this style set has no button setups.
            _styleSetList.Add(new ThemeStyleSet(this, "Default", new ThemeColor[] {
                new ThemeColor(AtlasThemeColor.Background1.ToString(), Color.White),
                new ThemeColor(AtlasThemeColor.Text1.ToString(), Color.Black),
                new ThemeColor(AtlasThemeColor.Background2.ToString(), Color.FromArgb(255, 64, 64, 64)),
                new ThemeColor(AtlasThemeColor.Text2.ToString(), Color.White)
            }));
            FinalizeSubClasses();
            CurStyleSet = 0;

            // Window, button, edit and state control use the system page classes. Group box, line
            // and tab use the shared Atlas classes, and combo box and scroll bar reuse the default
            // theme's classes.
            _classArray[(int)ThemeClassType.Window] = new SystemPagesWindowClass(this);
            _classArray[(int)ThemeClassType.Button] = new SystemPagesButtonClass(this);
            _classArray[(int)ThemeClassType.Edit] = new SystemPagesEditClass(this);
            _classArray[(int)ThemeClassType.Groupbox] = new AtlasGroupboxClass(this);
            _classArray[(int)ThemeClassType.Line] = new AtlasLineClass(this);
            _classArray[(int)ThemeClassType.Tab] = new AtlasTabControlClass(this);
            _classArray[(int)ThemeClassType.StateControl] = new SystemPagesStateControlClass(this);
            _classArray[(int)ThemeClassType.ComboBox] = new BmsDfltComboBoxClass(this);
            _classArray[(int)ThemeClassType.ScrollBar] = new BmsDfltScrollBarClass(this);
        }
    }
}
