using System;
using System.Collections.Generic;
using System.Drawing;

using static PelteMex.Atom.InputMethodScanning;

namespace PelteMex.Atom
{
	/// <summary>
	/// Gives scanning the helper that shows its menu: the one the host registered, or else one that
	/// keeps the menu in memory only, for a host that draws no menu.
	/// </summary>
	public static class ScanningHelperFactory
	{
		private static Func<IScanningHelper> _create;

		public static void Register(Func<IScanningHelper> create)
		{
			_create = create;
		}

		public static IScanningHelper Create()
		{
			return _create?.Invoke() ?? new MemoryScanningHelper();
		}

		private class MemoryScanningHelper : IScanningHelper
		{
#pragma warning disable CS0067 // raised by hosts that let the user pick from the menu
			public event Action<ScanAction> OnScanAction;
#pragma warning restore CS0067

			public ScanMenuItem GetMenuItem(ScanAction scanAction)
			{
				return new ScanMenuItem(scanAction, scanAction.ToString());
			}

			public void ShowMenu(List<ScanMenuItem> itemsToShow, int xPos, int yPos)
			{
			}

			public void ZoomMenuItem(ScanMenuItem item, bool zoomEnabled)
			{
			}

			public void HighlightMenuItem(ScanMenuItem item, bool highlightEnabled, HighlightStyle highlightStyle, Color highlightColor, bool isZoomed)
			{
			}

			public void PartiallySelectMenuItem(ScanMenuItem item, int percentageSelected)
			{
			}
		}
	}
}
