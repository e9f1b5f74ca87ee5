/*
 * Shape path commands (none, close, start) and element kinds (line, arc, ellipse).
 */
namespace PelteMex.Rubicon.Themes
{
    public enum ShapeCmd
    {
        None,
        Close,
        Start
    }

    public enum ShapeElement
    {
        Line,
        Arc,
        Ellipse
    }
}
