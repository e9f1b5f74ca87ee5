using System;
using System.Threading.Tasks;

namespace Briredex.Updater.ServiceBase
{
	/// <summary>
	/// The entry type of a versioned service plug-in, loaded by the service loader and run by the host program.
	/// </summary>
	public interface IServiceBase
	{
		Version GetVersion();

		void RunServiceSynchronous(string[] args);

		Task RunServiceAsync(string[] args);

		Task StopServiceAsync();

		void StopServiceSynchronous();

		ServiceState GetServiceState();
	}
}
