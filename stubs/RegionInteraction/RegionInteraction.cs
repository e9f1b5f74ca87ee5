// Plain stand-in for the eye tracker maker's region-interaction library, which turns an eye tracker's gaze on
// screen regions into focus feedback and dwell or switch activations. With no eye tracker here it keeps the
// regions and activation callbacks that it is given and sends no gaze events. Only the members the application
// calls or implements.
using System;
using System.Collections.Generic;
using System.Drawing;
using Briteza.EyeTracking.RegionInteraction.Standard.Models.Activation;
using Briteza.EyeTracking.RegionInteraction.Standard.Models.Devices.Screen;
using Briteza.EyeTracking.RegionInteraction.Standard.Models.Feedbacks;
using Briteza.EyeTracking.RegionInteraction.Standard.Models.Gaze;
using Briteza.EyeTracking.RegionInteraction.Standard.Models.Regions;
using Briteza.EyeTracking.RegionInteraction.Standard.Models.SecureDesktop;
using Briteza.EyeTracking.RegionInteraction.Standard.Util.Logging;
using Briteza.EyeTracking.RegionInteraction.Standard.Util.Settings;

namespace Briteza.EyeTracking.RegionInteraction.Standard
{
    public interface IRegionInteraction
    {
        Region Add(object id, Rectangle bounds, IFeedback feedback, Region parent);
        void Remove(object id);
        void Clear();
        void AddActivationCallback(object id, EventHandler callback);
        void RemoveActivationCallback(object id);
    }

    public class RegionInteraction : IRegionInteraction
    {
        private readonly Dictionary<object, Region> _regions = new Dictionary<object, Region>();
        private readonly Dictionary<object, EventHandler> _activationCallbacks = new Dictionary<object, EventHandler>();

        /// <summary>
        /// gazeProvider may be null: the library then reads the eye tracker itself.
        /// </summary>
        public RegionInteraction(ILog log, IScreenProvider screenProvider, ISettingsProvider settingsProvider,
            ISwitchInput switchInput, IGazePointProvider gazeProvider, ISecureDesktopWatcher secureDesktopWatcher)
        {
        }

        public Region Add(object id, Rectangle bounds, IFeedback feedback, Region parent)
        {
            var region = new Region(id, bounds, feedback, parent);
            _regions[id] = region;
            return region;
        }

        public void Remove(object id)
        {
            _regions.Remove(id);
        }

        public void Clear()
        {
            _regions.Clear();
            _activationCallbacks.Clear();
        }

        public void AddActivationCallback(object id, EventHandler callback)
        {
            _activationCallbacks.TryGetValue(id, out var callbacks);
            _activationCallbacks[id] = callbacks + callback;
        }

        public void RemoveActivationCallback(object id)
        {
            _activationCallbacks.Remove(id);
        }
    }
}
