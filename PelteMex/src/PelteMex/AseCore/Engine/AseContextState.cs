/*
 * Life stages of a script context: idle, running or finished, with Idle at 0.
 */
namespace PelteMex.AseCore.Engine
{
	public enum AseContextState
	{
		Idle,
		Running,
		Finished
	}
}
