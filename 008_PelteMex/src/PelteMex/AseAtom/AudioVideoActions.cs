using PelteMex.AseActionCommon;

namespace PelteMex.AseAtom
{
	/// <summary>
	/// The atom engine registers this class for its audio and video actions (only members marked
	/// ActionAttr); the first commit names none of them, so it adds none.
	/// </summary>
	public static class AudioVideoActions
	{
	}
}
