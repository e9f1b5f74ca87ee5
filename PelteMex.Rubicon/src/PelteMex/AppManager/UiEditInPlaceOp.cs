using System.Drawing;

namespace PelteMex.AppManager
{
    /// <summary>
    /// The text of one atom edited in place on the page: started by a double click, ended by
    /// DesignMode.CompleteOpenEditInPlace, which keeps or drops the typed text.
    /// </summary>
    public class UiEditInPlaceOp : Op
    {
        private readonly PelteMex.Atom.Atom _atom;
        private readonly Point _point;

        public UiEditInPlaceOp(DesignMode owner, PelteMex.Atom.Atom atom, Point point) : base(owner)
        {
            _atom = atom;
            _point = point;
        }

        public override string Name => "Edit Text";

        public override OpResult Execute()
        {
            return _atom.EditInPlace(PelteMex.Atom.EditInPlaceCmd.Start, _point) != null ? OpResult.Done : OpResult.Not_Done;
        }

        public OpResult Complete(bool keep)
        {
            _atom.EditInPlace(keep ? PelteMex.Atom.EditInPlaceCmd.Finish : PelteMex.Atom.EditInPlaceCmd.Cancel, _point);
            if (!keep)
            {
                return OpResult.Not_Done;
            }
            _atom.PageOf()?.IsDirty = true;
            return OpResult.Done;
        }
    }
}
