/*
 * Starts an installed application's executable on behalf of a given user.
 */
namespace Briredex.Updater.HelperCore.ServiceInterfaces
{
    public interface IAppLaunchService
    {
        void LaunchApp(string userIdentifier, string executablePath);
    }
}
