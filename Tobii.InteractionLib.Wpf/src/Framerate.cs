/*
 * Plain settings and report types for frame timing: a target frequency, an observer that receives
 * a FrameRateInfo, and the averaged figures that report carries.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows;
using Tobii.InteractionLib.Wpf.Framework;

namespace Tobii.InteractionLib.Wpf
{
    public class FrameRateInfo
    {
        public long Size { get; set; }
        public long AverageFrameTimeMs { get; set; }
        public long AverageFrameRateHz { get; set; }
    }

    public class FrameRateSettings
    {
        const int DefaultWpfFrameRateHz = 30;

        public long Frequency { get; set; } = 0;
        public Action<FrameRateInfo> Observer { get; set; }
        /// <summary>
        /// Each read builds a new instance with a frequency of 30 and an observer that does
        /// nothing, so callers can change the result without touching other users.
        /// </summary>
        public static FrameRateSettings DefaultWpf => new FrameRateSettings { Frequency = DefaultWpfFrameRateHz, Observer = frameRateInfo => { }};
    }
}
