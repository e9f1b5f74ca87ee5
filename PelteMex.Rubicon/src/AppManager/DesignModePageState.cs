/*
 * Holds an optional zoom level for a page in design mode.
 */
using ATOM = PelteMex.Atom;

namespace PelteMex.Rubicon.AppManager {
  public class DesignModePageState {
    public float? Zoom { get; set; }
  }
}
