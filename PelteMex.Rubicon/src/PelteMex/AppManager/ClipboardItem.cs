/*
 * Records one copied atom together with the window it came from, a flag for hit testing against
 * its parent, and a paste offset multiplier.
 */
namespace PelteMex.AppManager
{
    using PelteMex.Atom;

    public class ClipboardItem
    {
        public MainWindow MainWindow;

        public Atom Atom
        {
            get;
        }

        public bool HitTestForParent
        {
            get;
        }

        public int OffsetMultiplier
        {
            get;
            set;
        }

        /// <summary>
        /// Read live from the window each time, so it follows whatever page that window currently
        /// shows rather than the page at copy time.
        /// </summary>
        public Page ContainingPage => MainWindow.CurrentPage;

        public ClipboardItem(Atom atom, MainWindow mainWindow, bool hitForParent)
        {
            Atom = atom;
            MainWindow = mainWindow;
            HitTestForParent = hitForParent;
            OffsetMultiplier = 1;
        }
    }
}
