/*
 * Parameterless callback for when a sound finishes.
 */
namespace PelteMex.AtlasCore.NetStandard.Media
{
    public delegate void SoundFinishedCallback();
}
