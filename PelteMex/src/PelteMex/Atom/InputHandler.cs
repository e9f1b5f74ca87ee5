using System;
using PelteMex.AtlasCore.Base.Input;

namespace PelteMex.Atom
{
	/// <summary>
	/// One link in the chain that input passes along on its way to the atoms: every event goes on
	/// to the target handler unchanged, and a subclass overrides the events it handles itself.
	/// With no target set, events stop here.
	/// </summary>
	public class InputHandler : IInputHandler
	{
		protected IInputHandler _inputHandler;
		protected Atom _targetAtom;

		public IInputHandler Target => _inputHandler;

		public Atom TargetAtom => _targetAtom;

		public virtual void SetTarget(IInputHandler inputHandler, Atom atom)
		{
			_inputHandler = inputHandler;
			_targetAtom = atom;
		}

		public virtual void OnMouseDown(MouseEventArgs e) => _inputHandler?.OnMouseDown(e);
		public virtual void OnMouseMove(MouseEventArgs e) => _inputHandler?.OnMouseMove(e);
		public virtual void OnMouseUp(MouseEventArgs e) => _inputHandler?.OnMouseUp(e);
		public virtual void OnMouseDoubleClick(MouseEventArgs e) => _inputHandler?.OnMouseDoubleClick(e);
		public virtual void OnMouseWheel(MouseEventArgs e) => _inputHandler?.OnMouseWheel(e);
		public virtual void OnSelect(OnSelectType type, Atom selected, int id, MouseEventArgs e) => _inputHandler?.OnSelect(type, selected, id, e);
		public virtual void OnKeyDown(KeyEventArgs e) => _inputHandler?.OnKeyDown(e);
		public virtual void OnKeyUp(KeyEventArgs e) => _inputHandler?.OnKeyUp(e);
		public virtual void OnKeyPress(KeyPressEventArgs e) => _inputHandler?.OnKeyPress(e);
		public virtual void OnDragEnter(DragEventArgs e) => _inputHandler?.OnDragEnter(e);
		public virtual void OnDragOver(DragEventArgs e) => _inputHandler?.OnDragOver(e);
		public virtual void OnDragDrop(DragEventArgs e) => _inputHandler?.OnDragDrop(e);
		public virtual void OnDragLeave(EventArgs e) => _inputHandler?.OnDragLeave(e);
		public virtual void OnSysButtonDown(SysButton eBtn) => _inputHandler?.OnSysButtonDown(eBtn);
		public virtual void OnSysButtonUp(SysButton eBtn) => _inputHandler?.OnSysButtonUp(eBtn);
	}
}
