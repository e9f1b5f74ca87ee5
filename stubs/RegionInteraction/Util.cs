// Plain stand-in for the eye tracker maker's region-interaction library: the logging and settings adapters that
// the application implements. Only the members the application calls or implements.
using System;
using Briteza.EyeTracking.RegionInteraction.Standard.Models.Activation;

namespace Briteza.EyeTracking.RegionInteraction.Standard.Util.Logging
{
    public interface ILog
    {
        void Trace(string message);
        void Debug(string message);
        void Info(string message);
        void Warn(string message, Exception ex = null);
        void Error(string message, Exception ex = null);
        void Fatal(string message, Exception ex = null);
    }
}

namespace Briteza.EyeTracking.RegionInteraction.Standard.Util.Settings
{
    public class SettingsChangedEventArgs<T> : EventArgs
    {
        public SettingsChangedEventArgs(T value)
        {
            Value = value;
        }

        public T Value { get; }
    }

    public interface ISettingsProvider
    {
        event EventHandler<SettingsChangedEventArgs<int>> GlobalInteractionDwellTimeChanged;
        event EventHandler<SettingsChangedEventArgs<ActivationMethod>> GlobalActivationMethodChanged;
        event EventHandler<SettingsChangedEventArgs<bool>> IsPausedChanged;
        event EventHandler<SettingsChangedEventArgs<int>> GlobalSwitchClickRepeatDurationChanged;
        event EventHandler<SettingsChangedEventArgs<int>> GlobalSwitchClickPressDurationChanged;
        event EventHandler<SettingsChangedEventArgs<bool>> PauseOnRegionUpdateChanged;
        event EventHandler<SettingsChangedEventArgs<bool>> ContinuousDwellActivationEnabledChanged;

        bool IsPaused { get; set; }
        int GlobalInteractionDwellTime { get; set; }
        bool ContinuousDwellActivationEnabled { get; set; }
        ActivationMethod GlobalActivationMethod { get; set; }
        int GlobalSwitchClickRepeatDuration { get; set; }
        int GlobalSwitchClickPressDuration { get; set; }
        bool PauseOnRegionUpdate { get; set; }
    }
}
