using System;
using System.Collections.Generic;
using System.Drawing;
using PelteMex.Core;
using PelteMex.Atom;

namespace PelteMex.AppManager
{
	/// <summary>
	/// The undo frames of one page, each the page as it was at an undo point. Undo and redo step to
	/// the frame behind or ahead and put the page back as it was there.
	/// Undo history keeps at most 20 frames.
	/// </summary>
	public class UndoRedoStack : HistoryStack
	{
		public UndoRedoStack()
			: base(20)
		{
		}

		public event Action PreNavigate;
		public event Action PostNavigate;
		public event Action StackChanged;

		public new void Add(HistoryStackItem item)
		{
			base.Add(item);
			StackChanged?.Invoke();
		}

		public bool Undo()
		{
			return Navigate(CanGoBack(), Back);
		}

		public bool Redo()
		{
			return Navigate(CanGoForward(), Forward);
		}

		private bool Navigate(bool can, Action step)
		{
			if (!can)
			{
				return false;
			}
			PreNavigate?.Invoke();
			step();
			CurrentItem.Restore();
			PostNavigate?.Invoke();
			StackChanged?.Invoke();
			return true;
		}
	}

	/// <summary>
	/// Snapshot of an atom taken when created; restoring copies it back over the live atom.
	/// </summary>
	public class UndoItem : IDisposable
	{
		#region Construction
		private UndoItem()
			: base()
		{
		}

		public UndoItem(Atom.Atom atom)
		{
			_atom = atom;
			// The copy is taken now, so the item records the state before the change that follows.
			_atomCopy = _atom.NewCopy();
		}
		#endregion

		#region Undo/Redo Methods
		public void RestorePage(bool bDisplay)
		{
			// save settings for restore
			bool isEnabled = _atom.Enabled;
			PointF scale = _atom.Scale;
			Point location = _atom.Offset;

			// copy the cached version of the page to current
			_atom.Copy(_atomCopy);

			// restore the settings
			_atom.SetTransform(location,scale);
			_atom.Enabled = isEnabled;

			// if caller wants to see the page refresh
			if (bDisplay)
			{
				// Activate then invalidate so the restored page is shown.
				_atom.OnActivate(true);
				_atom.Invalidate();
			}
		}
		#endregion

		#region IDisposable Members

		public void Dispose()
		{
			// Only the snapshot is disposed; the live atom belongs to the page.
			if (_atomCopy != null)
			{
				_atomCopy.Dispose();
				_atomCopy = null;
			}
		}

		#endregion

		#region Memeber Variables
		private Atom.Atom _atom;
		private Atom.Atom _atomCopy;
		#endregion
	}

	/// <summary>
	/// One undo step that can hold several atom snapshots, restored in the order they were added.
	/// </summary>
	public class UndoFrame : HistoryStackItem
	{
		#region Construction
		public UndoFrame()
			: this(null)
		{
		}

		public UndoFrame(string name)
			: base(name)
		{
			// Add must be called before the frame is disposed; afterwards the list is null.
			_undoList = new List<UndoItem>();
		}
		#endregion

		#region Undo/Redo
		public void Add(Atom.Atom atom)
		{
			_undoList.Add(new UndoItem(atom));
		}

		public override void Restore()
		{
			for (int i = 0; i < _undoList.Count; i++)
			{
				_undoList[i].RestorePage(true);
			}
		}
		#endregion

		public override void Dispose()
		{
			if (_undoList != null)
			{
				for (int i = 0; i < _undoList.Count; i++)
				{
					_undoList[i].Dispose();
				}
				_undoList.Clear();
				_undoList = null;
			}
		}

		#region Memeber Variables
		private List<UndoItem> _undoList;
		#endregion
	}
}
