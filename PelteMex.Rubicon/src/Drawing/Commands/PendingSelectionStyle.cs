/*
 * Styles passed to PendingSelectionEventHandler alongside the selection percentage.
 */
namespace PelteMex.Rubicon.Drawing.Commands
{
    public enum PendingSelectionStyle { Clock, SmallDot, MediumDot, LargeDot, Invisible, HighlightSingleItem }
}
