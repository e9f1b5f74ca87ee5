/*
 * States a service reports through GetServiceState.
 */
namespace Briredex.Updater.ServiceBase
{
	public enum ServiceState
	{
		Running,
		Stopped,
		InError
	}
}
