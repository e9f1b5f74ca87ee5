/*
 * System dialogs for picking a script expression from a seed, and for browsing files; each is set
 * up by InitializeDialog and read through properties.
 */
using PelteMex.Core;
using PelteMex.Interfaces;

namespace PelteMex.Atom
{
	public interface IExpressionPicker : IAtomSystemDialog
	{
		void InitializeDialog(string seed);
		string Script { get; }
	}

	public interface IFileBrowserDialog : IAtomSystemDialog
	{
		void InitializeDialog(FilePickerOperation op, string startDir, FileExtInfo[] filterList, string startFile, string title);
		string[] Current { get; }
		FileExtInfo Filter { get; }
	}
}
