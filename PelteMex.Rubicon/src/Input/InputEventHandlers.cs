/*
 * Declares three input callbacks: one for an interface change, one for pending-selection progress
 * given as a percentage with a style, and one for showing the scan menu with flags and
 * coordinates.
 */
using PelteMex.Rubicon.Drawing.Commands;

namespace PelteMex.Rubicon.Input
{
    public delegate void InputInterfaceChangedHandler();

    public delegate void PendingSelectionEventHandler(int percentSelected, PendingSelectionStyle pendingSelectionStyle);

    public delegate void ShowScanMenuHandler(bool showBack, bool showReset, bool showCancel, int xPos, int yPos);
}
