using System;
using System.Drawing;
using PelteMex.AtlasCore.Base.Input;
using PelteMex.AtlasCore.Base.RubiconRefactorInterfaces;
using PelteMex.Atom;
using PelteMex.Core;
using PelteMex.Interfaces;

namespace PelteMex.AppManager
{
	/// <summary>
	/// The window that shows a MainWindow: it owns the input method, the cursor and mouse capture,
	/// and repaints what the atoms invalidate. The host creates it.
	/// </summary>
	public interface IMainWindowHost : IDisposable
	{
		MainWindow MainWindow { get; }
		ApplicationMode Mode { get; }
		InputMethodType InputType { get; set; }
		MainWindowDialogRetrievalMode DialogMode { get; set; }
		bool IsPrint { get; }
		bool Capture { get; set; }
		AtomCursor Cursor { get; set; }
		bool Focus();
		void Update();
		Rectangle GetInvalidateRect();
		void Invalidate(Rectangle rect);
		Point PointToClient(Point p);
		Point PointToScreen(Point p);
		void ResetInputMethod();
		void SuspendInputMethod();
		void ResumeInputMethod(bool rebuild);
		void ReloadInputMethod();
		void OnPrePageEdit(Page page, string name);
		void OnPostPageEdit(Page page, string name);
		void OnChildTransformChanged(Atom.Atom child, AtomTransformType type);
		void OnAtomTransFormTypeSizeChanged(IAtomDC atomDC);
		void UpdateMousePosition(MouseEventArgs e);
		void SetDialogReturn(DialogReturn dialogReturn);
		void CompleteOpenEditInPlace(bool canEdit);
		void CancelLastDragDrop();
	}
}
