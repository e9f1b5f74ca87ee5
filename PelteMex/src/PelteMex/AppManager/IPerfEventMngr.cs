namespace PelteMex.AppManager
{
	/// <summary>
	/// Hands performance events, as XML, to the registered handlers.
	/// </summary>
	public interface IPerfEventMngr
	{
		void AddHandler(IPerfEventHandler handler);
		void RemoveHandler(IPerfEventHandler handler);
		void SendEvent(string eventXml);
	}
}
