using System.Drawing;
using PelteMex.AseActionCommon;
using PelteMex.Atom;

namespace PelteMex.AseAtom
{
	/// <summary>
	/// The atom engine registers this class for its audio and video actions (only members marked
	/// ActionAttr): the sounds and videos that converted boards play, named by their media identifiers.
	/// </summary>
	public static class AudioVideoActions
	{
		[ActionAttr]
		public static void PlaySound(AtomContext context, string soundId)
		{
			MainWindow mainWindow = context.MainWindow;
			mainWindow?.SoundManager?.PlaySound(mainWindow.MediaManager, soundId);
		}

		/// <summary>
		/// Plays the video over the whole current page; it closes when the video ends.
		/// </summary>
		[ActionAttr]
		public static void PlayVideo(AtomContext context, string videoId)
		{
			context.MainWindow?.PopupVideo(videoId, 0, Color.Black);
		}
	}
}
