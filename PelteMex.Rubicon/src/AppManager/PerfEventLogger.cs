/*
 * Perf event handler that writes each event's XML to the .NET logger behind a fixed prefix.
 */
using PelteMex.AppManager;
using PelteMex.Rubicon.Diagnostics;

namespace PelteMex.Rubicon.AppManager
{
    public class PerfEventLogger : IPerfEventHandler
    {
        #region IPerfEventHandler Members

        public override void HandleEvent(string eventXml)
        {
            DotnetLogger.WriteLine(".NET: Got PerfEvent in dispatcher: " + eventXml);
        }

        #endregion
    }
}
