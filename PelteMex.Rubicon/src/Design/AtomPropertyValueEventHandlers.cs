/*
 * Declares a void callback that receives the current zoom level as a float.
 */
namespace PelteMex.Rubicon.Design
{
    public delegate void CurrentZoomChangedEventHandler(float currentZoom);
}
