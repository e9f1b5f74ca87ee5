// Plain stand-in for the eye tracker maker's region-interaction library: the model types that the application
// implements or passes in. Only the members the application calls or implements.
using System;
using System.Drawing;
using Briteza.EyeTracking.RegionInteraction.Standard.Models.Feedbacks;

namespace Briteza.EyeTracking.RegionInteraction.Standard.Models.Regions
{
    public class Region
    {
        public Region(object id, Rectangle bounds, IFeedback feedback, Region parent)
        {
            Id = id;
            Bounds = bounds;
            Feedback = feedback;
            Parent = parent;
        }

        public object Id { get; }
        public Rectangle Bounds { get; }
        public IFeedback Feedback { get; }
        public Region Parent { get; }
    }
}

namespace Briteza.EyeTracking.RegionInteraction.Standard.Models.Feedbacks
{
    public interface IFeedback
    {
        void StartActivationFeedback();
        void StartFocusFeedback(int duration = 0, int seekTime = 0);
        void StopFeedback();
    }
}

namespace Briteza.EyeTracking.RegionInteraction.Standard.Models.Activation
{
    public enum ActivationMethod
    {
        None,
        Dwell,
        Switch,
        SwitchOrDwell
    }

    /// <summary>
    /// The switch presses, releases and activations that the application routes to the library.
    /// </summary>
    public interface ISwitchInput
    {
        event EventHandler Pressed;
        event EventHandler Released;
        event EventHandler Activated;
    }
}

namespace Briteza.EyeTracking.RegionInteraction.Standard.Models.Gaze
{
    /// <summary>
    /// A source of gaze points other than the eye tracker; the application passes none.
    /// </summary>
    public interface IGazePointProvider
    {
    }
}

namespace Briteza.EyeTracking.RegionInteraction.Standard.Models.SecureDesktop
{
    public interface ISecureDesktopWatcher
    {
    }
}

namespace Briteza.EyeTracking.RegionInteraction.Standard.Models.Devices.Screen
{
    public interface IScreen
    {
        string DeviceName { get; }
        Rectangle WorkingArea { get; }
        Rectangle Bounds { get; }
    }

    public interface IScreenProvider : IDisposable
    {
        IScreen Screen { get; }
        Size DisplaySize { get; }
        event EventHandler DisplaySettingsChanging;
        event EventHandler<ScreenChangedEventArgs> DisplaySettingsChanged;
        event EventHandler<DisplaySizeChangedEventArgs> DisplaySizeChanged;
    }

    public class ScreenChangedEventArgs : EventArgs
    {
    }

    public class DisplaySizeChangedEventArgs : EventArgs
    {
    }
}
