/*
 * Carries CreateGadget's inputs: the destination path, which must not exist yet, the Atom to
 * store, the properties copied onto the root project, and an optional thumbnail file path.
 */
using System.Runtime.InteropServices;
using PelteMex.Atom;
using DataManager;
using PelteMex.Atom.Render;

namespace ProjectSys
{
	public class NewGadgetData
	{
		// Required to create a page atom
		public string		DestFilename	{ get; set; }
		public Atom			Atom			{ get; set; }
		public ContentPropertyList Properties { get; set; }

		// Optional
		public string		OverrideThumb	{ get; set; }
	}
}
