using System.Drawing;

namespace PelteMex.Atom
{
	/// <summary>
	/// Gives screen model items the helper that draws their highlights: the one the host registered,
	/// or else one that draws nothing, for running without a screen.
	/// </summary>
	public static class ScreenModelHelperFactory
	{
		private static IScreenModelHelper _helper;

		public static void RegisterHelper(IScreenModelHelper helper)
		{
			_helper = helper;
		}

		public static IScreenModelHelper Create()
		{
			return _helper ?? NoScreenHelper.Instance;
		}

		private class NoScreenHelper : IScreenModelHelper
		{
			public static readonly NoScreenHelper Instance = new NoScreenHelper();

			public bool HighlightScreenModelItem(IScreenModelItem item, bool highlightOn, HighlightStyle highlightStyle, Color highlightColor, bool isZoomed)
			{
				return false;
			}

			public bool HighlightArbitraryScreenArea(Rectangle area, Color highlightColor, bool removePrevious)
			{
				return false;
			}

			public bool HighlightArbitraryScreenArea(Rectangle[] areas, Color highlightColor, bool removePrevious)
			{
				return false;
			}

			public bool HighlightAtom(Atom item, bool highlightOn, HighlightStyle highlightStyle, Color highlightColor, bool isZoomed)
			{
				return false;
			}

			public bool ShowPendingSelection(IScreenModelItem item, ushort percentage, Color highlightColor)
			{
				return false;
			}
		}
	}
}
