using System.Collections.Concurrent;
using System.Windows;
using Microsoft.Win32;

namespace Tobii.InteractionLib.Wpf
{
    /// <summary>
    /// Default coordinate converter used by InteractionLibWpfBinding when none is supplied.
    /// </summary>
    internal class WpfBindingCoordinateConverter : IWpfBindingCoordinateConverter
    {
    }
}
