using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using PelteMex.Atom;
using static PelteMex.Atom.InputMethodScanning;

namespace PelteMex.Rubicon.Input
{
    /// <summary>
    /// The scan menu as the front end shows it: each menu entry is the item the front end
    /// registered with the input manager for that action, showing and hiding the menu goes out
    /// through the input manager's ShowScanMenu, and the entry the user picks comes back through
    /// its OnScanMenuAction.
    /// </summary>
    public class ScanningHelper : IScanningHelper
    {
        private readonly InputManager _inputManager;

        public event Action<ScanAction> OnScanAction;

        public ScanningHelper(InputManager inputManager)
        {
            _inputManager = inputManager;
            _inputManager.OnScanMenuAction += action => OnScanAction?.Invoke(action);
        }

        public ScanMenuItem GetMenuItem(ScanAction scanAction)
        {
            VirtualScreenModelItem item = _inputManager.GetScanMenuItem(scanAction);
            return new ScanMenuItem(scanAction, item?.AudioCue ?? scanAction.ToString());
        }

        /// <summary>
        /// An empty list hides the menu.
        /// </summary>
        public void ShowMenu(List<ScanMenuItem> itemsToShow, int xPos, int yPos)
        {
            bool Has(ScanAction action) => itemsToShow != null && itemsToShow.Any(i => i != null && i.Action == action);
            _inputManager.ToggleScanMenu(Has(ScanAction.Up), Has(ScanAction.Reset), Has(ScanAction.Cancel), xPos, yPos);
        }

        public void ZoomMenuItem(ScanMenuItem item, bool zoomEnabled)
        {
            VirtualScreenModelItem menuItem = Find(item);
            if (menuItem != null)
            {
                menuItem.Zoomed = zoomEnabled;
            }
        }

        public void HighlightMenuItem(ScanMenuItem item, bool highlightEnabled, HighlightStyle highlightStyle, Color highlightColor, bool isZoomed)
        {
            VirtualScreenModelItem menuItem = Find(item);
            if (menuItem != null)
            {
                menuItem.HighlightStyle = highlightStyle;
                menuItem.HighlightColor = highlightColor;
                menuItem.Zoomed = isZoomed;
                menuItem.Highlighted = highlightEnabled;
            }
        }

        public void PartiallySelectMenuItem(ScanMenuItem item, int percentageSelected)
        {
            VirtualScreenModelItem menuItem = Find(item);
            if (menuItem != null)
            {
                menuItem.PendingSelectionPercentage = percentageSelected;
            }
        }

        private VirtualScreenModelItem Find(ScanMenuItem item)
        {
            return item == null ? null : _inputManager.GetScanMenuItem(item.Action);
        }
    }
}
