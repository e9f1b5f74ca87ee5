/*
 * Folds each MouseEvent passed to Update into a current Position and the pressed MouseButtons.
 */
using PelteMex.AtlasCore.Base.RubiconRefactorInterfaces;
using System.Drawing;

namespace PelteMex.Rubicon.Input
{
    public interface IMouseStateTracker
    {
        void Update(MouseEvent mouseEvent);

        Point Position { get; }

        MouseButtons MouseButtons { get; }
    }
}
