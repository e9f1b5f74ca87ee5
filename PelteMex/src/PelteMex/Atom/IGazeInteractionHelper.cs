/*
 * Contract for a gaze helper. It is initialized with the gaze input method and the user settings,
 * keeps one region per screen-model item, and responds to switch presses, releases and updates.
 */
using PelteMex.Core;
using PelteMex.LWData;

namespace PelteMex.Atom;

public interface IGazeInteractionHelper
{
    void Initialize(InputMethodGazeInteraction inputMethod, UserSettings settings);
    bool EyeTrackingAvailable { get; }
    void Reset();
    void ClearAll();
    void AddRegionForItem(IScreenModelItem item);
    void RemoveRegionForItem(IScreenModelItem item);
    void SwitchPressed();
    void SwitchReleased();
    void Update();
}
