/*
 * Builds drag arguments from the mouse event's X and Y and the given data helper. The current
 * modifier keys become the key state, and DragDropEffects.All is passed for both effect arguments.
 */
using PelteMex.AtlasCore.Base.Input;
using PelteMex.LWData;

namespace PelteMex.Rubicon.Input
{
	public static class DragEventConverter
	{
        #region Public Functions

        public static DragEventArgs ToEventArgs(MouseEvent args, DataObjectHelper doh)
        {
            return new DragEventArgs(doh, (int) global::AtlasCore.Base.RubiconRefactorInterfaces.KeyState.ModifierKeys, args.X, args.Y,
                DragDropEffects.All, DragDropEffects.All);
        }
        #endregion
    }
}
