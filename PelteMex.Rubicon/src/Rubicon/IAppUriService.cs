/*
 * Two members: a parameterless Ready call and HandleUrl, which takes a URL string.
 */
namespace PelteMex.Rubicon.Rubicon
{
    public interface IAppUriService
    {
        void Ready();
        void HandleUrl(string url);
    }
}
