/*
 * Shows and animates the scan menu. Items are looked up by ScanAction, shown at a position,
 * zoomed, highlighted or marked as partly selected, and choices come back through OnScanAction.
 */
namespace PelteMex.Atom;

using System.Collections.Generic;
using System.Drawing;
using static InputMethodScanning;

public interface IScanningHelper
{
    ScanMenuItem GetMenuItem(ScanAction scanAction);
    void ShowMenu(List<ScanMenuItem> itemsToShow, int xPos, int yPos);
    void ZoomMenuItem(ScanMenuItem item, bool zoomEnabled);
    void HighlightMenuItem(ScanMenuItem item, bool highlightEnabled, HighlightStyle highlightStyle, Color highlightColor, bool isZoomed);
    void PartiallySelectMenuItem(ScanMenuItem item, int percentageSelected);
    event System.Action<ScanAction>? OnScanAction;
}
