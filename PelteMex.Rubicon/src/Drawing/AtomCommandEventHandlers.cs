/*
 * Declares a void callback signature that receives an AtomCursor value.
 */
using PelteMex.AtlasCore.Base.RubiconRefactorInterfaces;

namespace PelteMex.Rubicon.Drawing
{
    public delegate void CursorChangedEventHandler(AtomCursor cursor);
    
}
