/*
 * Media service control: a sound manager, a URI built from an atom media file name, and start,
 * async initialize, suspend and resume of the service.
 */
using PelteMex.AtlasCore.NetStandard;
using System.Threading.Tasks;

namespace PelteMex.AtlasCore.NetStandard.Media
{
    public interface IMediaServiceManager
    {
        ISoundManager SoundManager { get; }

        string BuildUri(string atomMediaFile);

        void StartService();
        Task Initialize();
        void SuspendService();
        void ResumeService();
    }
}
