using System.Security;

using PelteMex.AseActionCommon;

namespace PelteMex.AseAtom
{
	/// <summary>
	/// Script actions that report performance events to the app's performance event handlers.
	/// </summary>
	[ActionAttr(null, null, null, ActionCategory.System)]
	public class AtomPerfEvent
	{
		/// <summary>
		/// Sends an event of the given type, in the XML form the main window sends its own in.
		/// </summary>
		[ActionAttr(null, "SendPerformanceEvent_DescriptionKey")]
		public static void SendPerformanceEvent(
			AtomContext context,
			[ActionParam("SendPerformanceEvent_eventType_desc")]
			string eventType)
		{
			context.MainWindow?.AppMngr?.PerfEventMngr?.SendEvent(
				"<PerformanceEvents><PerformanceEvent><EventType>" + SecurityElement.Escape(eventType) + "</EventType></PerformanceEvent></PerformanceEvents>");
		}
	}
}
