/*
 * Events a script context can report: paused or ended.
 */
namespace PelteMex.AseCore.Engine
{
    public enum AseContextEventType
    {
        Paused,
        Ended,
    }
}
