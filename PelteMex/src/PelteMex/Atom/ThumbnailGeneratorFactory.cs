/*
 * Keeps a single static generator: Register replaces it, and Create returns that same instance, or
 * null before any registration.
 */
namespace PelteMex.Atom
{
	public static class ThumbnailGeneratorFactory
	{
		private static IThumbnailGenerator _thumbnailGenerator;

		public static void Register(IThumbnailGenerator thumbnailGenerator)
		{
			_thumbnailGenerator = thumbnailGenerator;
		}

		public static IThumbnailGenerator Create()
		{
			return _thumbnailGenerator;
		}
	}
}
