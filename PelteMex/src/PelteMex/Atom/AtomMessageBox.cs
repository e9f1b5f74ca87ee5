using System.Threading.Tasks;

using AtlasCore.Refactor.RubiconRefactorInterfaces;
using PelteMex.Interfaces;

namespace PelteMex.Atom
{
	/// <summary>
	/// Message boxes put to the user of a main window, through the host's message box service. The
	/// window's input method is suspended while a box is open.
	/// </summary>
	public static class AtomMessageBox
	{
		public static Task<DialogReturn> AskOk(MainWindow mainWindow, string text)
		{
			return Ask(mainWindow, text, null, MessageBoxButtons.OK);
		}

		public static Task<DialogReturn> AskYesNo(MainWindow mainWindow, string text)
		{
			return Ask(mainWindow, text, null, MessageBoxButtons.YesNo);
		}

		/// <summary>
		/// A box with one button labelled buttonLabel.
		/// </summary>
		public static Task<DialogReturn> Show(MainWindow mainWindow, string text, string buttonLabel)
		{
			return Run(mainWindow, () => MessageBox.Show(text, null, MessageBoxButtons.OK, buttonLabel));
		}

		private static Task<DialogReturn> Ask(MainWindow mainWindow, string text, string caption, MessageBoxButtons buttons)
		{
			return Run(mainWindow, () => MessageBox.Show(text, caption, buttons));
		}

		private static async Task<DialogReturn> Run(MainWindow mainWindow, System.Func<DialogReturn> show)
		{
			mainWindow?.MainWindowHost?.SuspendInputMethod();
			try
			{
				return await Task.Run(show);
			}
			finally
			{
				mainWindow?.MainWindowHost?.ResumeInputMethod(false);
			}
		}
	}
}
