/*
 * Builds the script engine for the atom layer: the base built-ins go in first, then each
 * script-visible class is registered with FunctionTable and every step is logged to the console.
 * Most classes get an AseTypeInfo that gives them a script type name, such as AtomButtonRef as
 * "Button". AseType, AtomSystem, AudioVideoActions and AtomPerfEvent are registered with null
 * instead.
 */
using System;
using PelteMex.AseCore.Base;
using PelteMex.AseCore.Engine;

namespace PelteMex.AseAtom
{
	public class AseAtomEngine : AseEngine
	{
		/// <summary>
		/// The macro store is only passed on to the base engine; this class keeps no reference to
		/// it.
		/// </summary>
		public AseAtomEngine( IAseMacroStore macroStore )
			: base( macroStore )
		{
			// Built-ins are added before any class, so the class sequence below comes after them
			// in the table.
			AddBuiltIns();

			// The order is very important since more than one function may have the exactly the sam parameter
			// types if the first type is derived class but the rest is not.
			Console.WriteLine( "Adding AseType" );
			// AseType is registered as the most general class, ahead of AtomSystem and all the Ref
			// types.
			FunctionTable.Add( typeof( AseType ), true, null );
			Console.WriteLine( "Adding AtomSystem" );
			FunctionTable.Add( typeof( AtomSystem ), true, null );		// added class in the order of general to specific

			Console.WriteLine( "Adding AtomRef" );
			// AtomRef is exposed as the generic "ScreenObject" and registered before every more
			// specific Ref type below, keeping the general-to-specific order.
			FunctionTable.Add( typeof( AtomRef ), true, new AseTypeInfo( "ScreenObject" ) );

			Console.WriteLine( "Adding AtomButtonRef" );
			FunctionTable.Add( typeof( AtomButtonRef ), true, new AseTypeInfo( "Button" ) );
			Console.WriteLine( "Adding AtomLabelRef" );
			FunctionTable.Add( typeof( AtomLabelRef ), true, new AseTypeInfo( "Label" ) );
			Console.WriteLine( "Adding AtomLineRef" );
			FunctionTable.Add( typeof( AtomLineRef ), true, new AseTypeInfo( "Line" ) );
			Console.WriteLine( "Adding AtomPageRef" );
			FunctionTable.Add( typeof( AtomPageRef ), true, new AseTypeInfo( "Page" ) );
			Console.WriteLine( "Adding AtomMessageWindowRef" );
			FunctionTable.Add( typeof( AtomMessageWindowRef ), true, new AseTypeInfo( "MessageWindow" ) );
			Console.WriteLine( "Adding AtomSymbolRef" );
			FunctionTable.Add( typeof( AtomSymbolRef ), true, new AseTypeInfo( "Symbol" ) );
			Console.WriteLine( "Adding AtomVideoRef" );
			FunctionTable.Add( typeof( AtomVideoRef ), true, new AseTypeInfo( "MediaControl" ) );
			Console.WriteLine( "Adding AtomTabControlRef" );
			FunctionTable.Add( typeof( AtomTabControlRef ), true, new AseTypeInfo( "TabControl" ) );
			Console.WriteLine( "Adding AtomSystemKeyboard" );
			FunctionTable.Add( typeof( AtomSystemKeyboard ), true, new AseTypeInfo( "SystemKeyboard" ) );
			Console.WriteLine( "Adding AseSpeechStyle" );
			FunctionTable.Add( typeof( AseSpeechStyle ), true, new AseTypeInfo( "SpeechStyle" ) );
			Console.WriteLine( "Adding AseFont" );
			FunctionTable.Add( typeof( AseFont ), true, new AseTypeInfo( "Font" ) );
			Console.WriteLine( "Adding AudioVideoActions" );
			// AudioVideoActions, like AtomPerfEvent below, gets null type info, so no script type
			// name comes from this call.
			FunctionTable.Add( typeof( AudioVideoActions ), true, null );
			Console.WriteLine( "Adding AtomCheckboxRef" );
			FunctionTable.Add( typeof( AtomCheckboxRef ), true, new AseTypeInfo( "Checkbox" ) );
			Console.WriteLine( "Adding AtomPerfEvent" );
			FunctionTable.Add( typeof( AtomPerfEvent ), true, null );
			Console.WriteLine( "Adding AtomSearchBoxRef" );
			FunctionTable.Add( typeof(AtomSearchBoxRef), true, new AseTypeInfo("SearchBox"));
			Console.WriteLine( "Adding AtomGroupBoxRef" );
			// GroupBox is the last registration, so its entries come after all the others in
			// FunctionTable.
			FunctionTable.Add( typeof( AtomGroupBoxRef ), true, new AseTypeInfo( "GroupBox" ) );
		}
	}
}
