/*
 * Callback shapes for step and pan notifications, each carrying the interactor id.
 */
namespace Tobii.InteractionLib.Wpf
{
        public delegate void StepCallback(string interactorId, double stepX, double stepY, double duration);
        public delegate void PanCallback(string interactorId, double velocityX, double velocityY);
}
