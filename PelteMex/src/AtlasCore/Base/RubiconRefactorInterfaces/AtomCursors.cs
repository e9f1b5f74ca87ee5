/*
 * Provides a fixed catalogue of shared AtomCursor instances. Each is created once from a name
 * string when the class is first used, so every caller that reads the same field gets the same
 * object.
 */
using PelteMex.AtlasCore.Base.RubiconRefactorInterfaces;

namespace AtlasCore.Base.RubiconRefactorInterfaces
{
    /// <summary>
    /// Every field is static readonly and set once, so a field returns the same instance for the
    /// life of the process. To add a cursor, add a field constructed with its name.
    /// </summary>
    public static class AtomCursors
    {
        /// <summary>
        /// Each field passes its own field name as the cursor's name string.
        /// </summary>
        public static readonly AtomCursor Default = new AtomCursor("Default");

        public static readonly AtomCursor Hand = new AtomCursor("Hand");

        public static readonly AtomCursor IBeam = new AtomCursor("IBeam"); 

        public static readonly AtomCursor HSplit = new AtomCursor("HSplit");

        public static readonly AtomCursor VSplit = new AtomCursor("VSplit");

        public static readonly AtomCursor Arrow = new AtomCursor("Arrow");

        public static readonly AtomCursor SizeNESW = new AtomCursor("SizeNESW");

        public static readonly AtomCursor SizeNWSE = new AtomCursor("SizeNWSE");

        public static readonly AtomCursor SizeNS = new AtomCursor("SizeNS");

        public static readonly AtomCursor SizeWE = new AtomCursor("SizeWE");

        public static readonly AtomCursor SizeAll = new AtomCursor("SizeAll");

        public static readonly AtomCursor Cross = new AtomCursor("Cross");

        public static readonly AtomCursor WaitCursor = new AtomCursor("WaitCursor");

        public static readonly AtomCursor MoveArrowCursor = new AtomCursor("MoveArrowCursor");

        public static readonly AtomCursor Pan = new AtomCursor("Pan");

        public static readonly AtomCursor Lock = new AtomCursor("Lock");

        public static readonly AtomCursor DynamicSel = new AtomCursor("DynamicSel");

        public static readonly AtomCursor ScaleInc = new AtomCursor("ScaleInc");

        public static readonly AtomCursor ScaleDec = new AtomCursor("ScaleDec");
    }
}
