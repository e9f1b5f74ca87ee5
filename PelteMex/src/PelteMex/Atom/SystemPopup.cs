/*
 * A page for system popups: it turns caching off, positions itself by SetPosition alone and closes
 * either through an atom host or through the base page. ShowPopup throws when the main window's
 * host is an ISysPopupHost or the page is in design mode, and otherwise defers to the base page.
 */
using System;
using PelteMex.Core;
using PelteMex.AppManager;
using PelteMex.Interfaces;
using System.Drawing;
using PelteMex.Themes;

namespace PelteMex.Atom
{
    public class SystemPopup : Page
    {
        protected ISysPopupHost _atomHost;

        public virtual string Title
        {
            get
            {
                // Falls back to the page's Name; subclasses may override it.
                return Name;
            }

        }

        // overridden because this class doesn't use _cache 
        public override bool UseCaching
        {
            get
            {
                return false;
            }
        }

        public SystemPopup(MainWindow mainWindow) : base(mainWindow) { }

        public override bool ShowPopup(bool bModal, Color overlayColor, Point offset, HorizontalJust hJust, VerticalJust vJust)
        {
            // In either of these cases the method throws instead of showing the popup.
            if ((_mainWindow.MainWindowHost is ISysPopupHost) || Mode == ApplicationMode.Design)
            {
                // then this page is hosted like the Atom Properties or Start menu and things work differently
                throw new Exception("The ISysPopupHostFactory from the rubicon refactor needs to be implemented");
            }
            return base.ShowPopup(bModal, overlayColor, offset, hJust, vJust);
        }

        public override void PositionPageInMainWindow(Point offset, HorizontalJust hJust, VerticalJust vJust)
        {
            // Positions the page with SetPosition using the given offset and justification only.
            SetPosition(offset, hJust, vJust);
        }

        public override void Close()
        {
            // Drawing stays suspended for the whole close and resumes when the returned object is
            // disposed at the end of the using block.
            using (_mainWindow.DoSuspendDrawing(true))
            {
                if (_atomHost != null)
                {
                    // Set before closing the host, so a close through the host is reported as a
                    // cancel.
                    DialogReturn = DialogReturn.Cancel;
                    _atomHost.Close();
                }
                else
                {
                    base.Close();
                }
            }
        }
    }
}
