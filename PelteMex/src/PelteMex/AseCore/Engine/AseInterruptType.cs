namespace PelteMex.AseCore.Engine
{
	public enum AseInterruptType
	{
        Exclusive,   // Interrupts any other action, and prevents any other action from executing while action is in progress
        Interrupt,   // Interrupts any other action, prevents any other actions from starting while it is is in progress, but resumes any suspended actions afterwards
        Concurrent,  // Will not interrupt any other concurrent or suspend.  Other Concurrent actions and Suspend actions can start while this one is still in progress.
		/// <summary>
		/// Default adds no behaviour of its own and takes whatever the caller applies for an
		/// unspecified mode.
		/// </summary>
		Default,
		Queue        // Waits in the caller's event queue and runs with the queued events
	}
}
