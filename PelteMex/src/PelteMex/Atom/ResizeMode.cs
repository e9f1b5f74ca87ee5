/*
 * Resize directions by compass point, starting from ResizeNone = 0. The short names are aliases
 * with the same values, so NW equals ResizeNW.
 */
namespace PelteMex.Atom;

public enum ResizeMode
{
    ResizeNone=0, 
    ResizeNW,
    ResizeN,
    ResizeNE,
    ResizeE,
    ResizeSE, 
    ResizeS,
    ResizeSW,
    ResizeW,
    None = ResizeNone,
    NW = ResizeNW,
    N = ResizeN,
    NE = ResizeNE,
    E = ResizeE,
    SE = ResizeSE,
    S = ResizeS,
    SW = ResizeSW,
    W = ResizeW,
}
