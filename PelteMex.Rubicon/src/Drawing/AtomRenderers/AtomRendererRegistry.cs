using PelteMex.Atom;
using PelteMex.Atom.Render;

namespace PelteMex.Rubicon.Drawing.AtomRenderers
{
    /// <summary>
    /// Every atom type that can appear in xml needs a pairing here, or the linker may strip it and
    /// the type will not load.
    /// </summary>
    internal static class AtomRendererRegistry
    {
        //these types are (may be) used anonymously in xml and thus ar elisted here for the linker to add them to the assembly (lest
        //they would get stripped in teh link process
        public static void Register()
        {
            AtomRendererFactory.Register<TabControl, TabControlRenderer>();
            AtomRendererFactory.Register<Tab, TabRenderer>();
			// Tab.TabSmartSym is paired with NullAtomRenderer rather than SmartSymRenderer.
			AtomRendererFactory.Register<Tab.TabSmartSym, NullAtomRenderer>();
			AtomRendererFactory.Register<Button, ButtonRenderer>();
            AtomRendererFactory.Register<Hotspot, HotspotRenderer>();
            AtomRendererFactory.Register<GroupBox, GroupBoxRenderer>();
            AtomRendererFactory.Register<Label, LabelRenderer>();
            AtomRendererFactory.Register<Line, LineRenderer>();
            AtomRendererFactory.Register<Checkbox, CheckboxRenderer>();
            AtomRendererFactory.Register<FreeformButton, FreeformButtonRenderer>();
            AtomRendererFactory.Register<FreeformHotspot, FreeformHotspotRenderer>();
            AtomRendererFactory.Register<MainWindow, MainWindowRenderer>();
            AtomRendererFactory.Register<SmartSym, SmartSymRenderer>();
            AtomRendererFactory.Register<Video, VideoRenderer>();
            AtomRendererFactory.Register<Page, PageRenderer>();            
            AtomRendererFactory.Register<PlaceholderAtom, PlaceholderAtomRenderer>();
            AtomRendererFactory.Register<MessageWindow, MessageWindowRenderer>();
            AtomRendererFactory.Register<TextBox, TextBoxRenderer>();
            AtomRendererFactory.Register<DvScrollBar, DvScrollbarRenderer>();
            // The generic base pairings are registered after all the concrete ones.
            RegisterDummyRegistrations();
        }
        //This is just so the linker doesn't complain about generic functions that are never used after the linker evaluates them.
        private static void RegisterDummyRegistrations()
        {
            AtomRendererFactory.Register<AtomOpen, GenericAtomOpenRenderer>();
            // The type is written as Atom.Atom because Atom alone resolves to the imported
            // PelteMex.Atom namespace here.
            AtomRendererFactory.Register<Atom.Atom, GenericAtomRenderer>();
        }
    }
}
