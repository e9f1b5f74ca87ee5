/*
 * Identifies a cursor only by a name fixed at construction.
 */
namespace PelteMex.AtlasCore.Base.RubiconRefactorInterfaces
{
	public class AtomCursor
	{
		public string Name { get; }

		public AtomCursor(string name) => Name = name;
	}
}
