/*
 * Launches an application with arguments, or opens a URL.
 */
namespace PelteMex.AtlasCore.NetStandard.RubiconRefactorInterfaces
{
    public interface ILauncherService
    {
        void LaunchApplication(string name, string arguments);
        void LaunchUrl(string url);
    }
}
