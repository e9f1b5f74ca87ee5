using PelteMex.AseCore.Engine;

namespace PelteMex.AseAtom
{
	/// <summary>
	/// A screen object as scripts see it: a reference to one atom. Its string form is the atom's name.
	/// </summary>
	public class AtomRef : AseType
	{
		public PelteMex.Atom.Atom _atom;

		public AtomRef(PelteMex.Atom.Atom atom)
		{
			_atom = atom;
		}

		public override string ToString()
		{
			return _atom?.Name;
		}

		[PelteMex.AseActionCommon.ActionAttr]
		public static string GetText(AtomContext context, AtomRef atomRef)
		{
			return atomRef?._atom?.GetText(PelteMex.Atom.GetTextType.Plain, false, false, false);
		}

		[PelteMex.AseActionCommon.ActionAttr]
		public static string GetName(AtomContext context, AtomRef atomRef)
		{
			return atomRef?._atom?.Name;
		}

		/// <summary>
		/// The identifier of a button's symbol, or of the object's background symbol.
		/// </summary>
		[PelteMex.AseActionCommon.ActionAttr]
		public static string GetSymbol(AtomContext context, AtomRef atomRef)
		{
			return (atomRef?._atom as PelteMex.Atom.Button)?.SymbolRef?.Identifier ?? atomRef?._atom?.PropertySymbol;
		}

		/// <summary>
		/// The object named name: the current page itself, or an atom on it, or else one in the main
		/// window; null when there is none.
		/// </summary>
		public static AtomRef GetScreenObject(AtomContext context, string name)
		{
			PelteMex.Atom.MainWindow mainWindow = context.MainWindow;
			if (mainWindow == null || string.IsNullOrEmpty(name))
			{
				return null;
			}
			PelteMex.Atom.Page page = mainWindow.CurrentPage;
			PelteMex.Atom.Atom atom = null;
			if (page != null)
			{
				atom = string.Equals(page.Name, name, System.StringComparison.OrdinalIgnoreCase)
					? page
					: page.ChildFind(name, typeof(PelteMex.Atom.Atom), true, false);
			}
			atom = atom ?? mainWindow.ChildFind(name, typeof(PelteMex.Atom.Atom), true, false);
			return AtomContext.AtomWrapper(atom);
		}
	}
}
