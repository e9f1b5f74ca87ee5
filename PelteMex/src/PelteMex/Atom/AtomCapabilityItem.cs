namespace PelteMex.Atom
{
	/// <summary>
	/// An atom's capabilities as they were before some were taken away, so they can be given back.
	/// </summary>
	public class AtomCapabilityItem
	{
		public AtomCapabilityItem(Atom atom, Capability capability)
		{
			Atom = atom;
			Capability = capability;
		}

		public Atom Atom { get; }
		public Capability Capability { get; }
	}
}
