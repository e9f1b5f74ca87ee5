/*
 * Script actions for speech and sound, page navigation, the message window, the clipboard, message
 * boxes, the date and time, the text-to-speech voice and user settings. Each action reaches the
 * application through context.MainWindow with null-conditional calls, so with no main window the
 * action does nothing or returns null. The settings actions go straight to LWDataManager.Settings
 * and do not need the main window. SpeakText with wait and ShowMessage block the calling script
 * until the speech or the message box finishes.
 */
using System;
using System.Globalization;
using System.Threading;

using AtlasCore.Refactor.RubiconRefactorInterfaces;
using PelteMex.AseActionCommon;
using PelteMex.AseCore.Engine;
using PelteMex.Atom;
using PelteMex.LWData;

namespace PelteMex.AseAtom
{
	/// <summary>
	/// System actions for scripts: speech and sound, pages, the message window and the clipboard,
	/// messages to the user, the date and time, the voice, and the user's settings.
	/// </summary>
	[ActionAttr(null, null, null, ActionCategory.System)]
	public class AtomSystem
	{
		[ActionAttr(null, "SpeakText1_DescriptionKey")]
		public static void SpeakText(
			AtomContext context,
			[ActionParam("SpeakText1_text_desc")]
			string text)
		{
			// Forwards to the two-argument form with wait false, so the script goes on at once.
			SpeakText(context, text, false);
		}

		/// <summary>
		/// With wait set, the script goes on only once the text has been spoken.
		/// </summary>
		[ActionAttr(null, "SpeakText2_DescriptionKey")]
		public static void SpeakText(
			AtomContext context,
			[ActionParam("SpeakText2_text_desc")]
			string text,
			[ActionParam("SpeakText2_wait_desc")]
			bool wait)
		{
			MainWindow mainWindow = context.MainWindow;
			// With no main window or sound manager the method returns at once, even when wait is
			// true, so the script is not held.
			if (mainWindow?.SoundManager == null)
			{
				return;
			}
			if (!wait)
			{
				mainWindow.SoundManager.SpeakText(mainWindow.MediaManager, text);
				return;
			}
			// The completion callback sets the event, and Wait holds the script thread until then;
			// the using block disposes the event only after Wait returns.
			using (var done = new ManualResetEventSlim())
			{
				mainWindow.SoundManager.SpeakText(mainWindow.MediaManager, text, () => done.Set());
				done.Wait();
			}
		}

		[ActionAttr(null, "StopAllSound_DescriptionKey")]
		public static void StopAllSound(AtomContext context)
		{
			context.MainWindow?.SoundManager?.HaltAllSounds();
		}

		/// <summary>
		/// The script goes on after the given seconds, which may be fractional.
		/// </summary>
		[ActionAttr(null, "Sleep_DescriptionKey")]
		public static void Sleep(
			AtomContext context,
			[ActionParam("Sleep_seconds_desc")]
			double seconds)
		{
			// Seconds become milliseconds, and negatives are clamped to 0 before the cast to uint:
			// 1.5 gives 1500 ms, -2 gives 0, and 0.0015 gives 1.5, which truncates to 1 ms.
			context.Sleep((uint)Math.Max(0, seconds * 1000));
		}

		/// <summary>
		/// Opens the page at pagePath, a path from the project's root; an unknown path opens nothing.
		/// </summary>
		[ActionAttr]
		public static void OpenPage(AtomContext context, string pagePath)
		{
			MainWindow mainWindow = context.MainWindow;
			// A missing main window or project context gives -1 through the ?? fallback, and the
			// check below then skips PageOpen.
			int pageId = mainWindow?.ProjectContext?.GetPageID(pagePath) ?? -1;
			if (pageId >= 0)
				mainWindow.PageOpen(pageId);
		}

		[ActionAttr]
		public static void GoBackPage(AtomContext context)
		{
			context.MainWindow?.GoBackPage();
		}

		/// <summary>
		/// Inserts text at the caret of the message window that has the focus, as a button's text goes in.
		/// </summary>
		[ActionAttr]
		public static void InsertText(AtomContext context, string text)
		{
			// Passes null as the second argument; the text goes to the focused message window.
			context.MainWindow?.InsertMsgWndText(text, null);
		}

		[ActionAttr]
		public static AtomRef GetCurrentPage(AtomContext context)
		{
			return AtomContext.AtomWrapper(context.MainWindow?.CurrentPage);
		}

		/// <summary>
		/// The current page's path in the project, as the project context names it.
		/// </summary>
		[ActionAttr]
		public static string GetCurrentPagePath(AtomContext context)
		{
			MainWindow mainWindow = context.MainWindow;
			// Returns null when there is no main window or no current page; otherwise the page's
			// PageId is turned into a path by the project context.
			return mainWindow?.CurrentPage == null ? null : mainWindow.ProjectContext?.GetPagePath(mainWindow.CurrentPage.PageId);
		}

		[ActionAttr]
		public static string GetMessageWindowText(AtomContext context)
		{
			// Returns the window's whole text as plain text, or null when there is no main window
			// or message window.
			return context.MainWindow?.MsgWnd?.GetText(GetTextType.Plain, false, false, false);
		}

		[ActionAttr]
		public static string GetSelectedText(AtomContext context)
		{
			// Same as GetMessageWindowText, but returns only the selection.
			return context.MainWindow?.MsgWnd?.GetSelectedText(GetTextType.Plain, false, false, false);
		}

		[ActionAttr]
		public static string GetMessageFileName(AtomContext context)
		{
			return context.MainWindow?.MsgWnd?.Filename;
		}

		[ActionAttr]
		public static string GetClipboardText(AtomContext context)
		{
			// Reads the clipboard directly and does not use the context.
			return Clipboard.GetText();
		}

		/// <summary>
		/// Evaluates again the script code embedded in the text of the atoms shown.
		/// </summary>
		[ActionAttr(null, "RefreshAllVariables_DescriptionKey")]
		public static void RefreshAllVariables(AtomContext context)
		{
			context.MainWindow?.RecomputeEmbeddedCode();
		}

		[ActionAttr(null, "CancelDragDrop_DescriptionKey")]
		public static void CancelDragDrop(AtomContext context)
		{
			// If MainWindow is null, the ?. skips the whole chain, including the MainWindowHost
			// access.
			context.MainWindow?.MainWindowHost.CancelLastDragDrop();
		}

		[ActionAttr(null, "ShowMessage_DescriptionKey")]
		public static void ShowMessage(
			AtomContext context,
			[ActionParam("ShowMessage_messageText_desc")]
			string messageText,
			[ActionParam("ShowMessage_buttonText_desc")]
			string buttonText)
		{
			// Wait blocks the script until the returned message box task completes.
			AtomMessageBox.Show(context.MainWindow, messageText, buttonText).Wait();
		}

		[ActionAttr(null, "CurrentDate_DescriptionKey")]
		public static string CurrentDate(AtomContext context)
		{
			// The "d" format gives the short date pattern of the user's current culture, so the
			// order and separators follow their settings.
			return DateTime.Now.ToString("d", CultureInfo.CurrentCulture);
		}

		[ActionAttr(null, "CurrentDay_DescriptionKey")]
		public static string CurrentDay(AtomContext context)
		{
			// "dddd" gives the full weekday name, and "MMMM" below gives the full month name, both
			// in the current culture's language.
			return DateTime.Now.ToString("dddd", CultureInfo.CurrentCulture);
		}

		[ActionAttr(null, "CurrentMonth_DescriptionKey")]
		public static string CurrentMonth(AtomContext context)
		{
			return DateTime.Now.ToString("MMMM", CultureInfo.CurrentCulture);
		}

		[ActionAttr(null, "CurrentYear_DescriptionKey")]
		public static string CurrentYear(AtomContext context)
		{
			// The invariant culture keeps the year as plain ASCII digits whatever the user's
			// locale.
			return DateTime.Now.Year.ToString(CultureInfo.InvariantCulture);
		}

		[ActionAttr(null, "CurrentTime12_DescriptionKey")]
		public static string CurrentTime12(AtomContext context)
		{
			// With the invariant culture, a quarter past three in the afternoon gives "3:15 PM",
			// and the 24-hour form below gives "15:15".
			return DateTime.Now.ToString("h:mm tt", CultureInfo.InvariantCulture);
		}

		[ActionAttr(null, "CurrentTime24_DescriptionKey")]
		public static string CurrentTime24(AtomContext context)
		{
			return DateTime.Now.ToString("HH:mm", CultureInfo.InvariantCulture);
		}

		[ActionAttr]
		public static AseDateTime Now(AtomContext context)
		{
			return new AseDateTime();
		}

		[ActionAttr]
		public static int GetSecond(AtomContext context, AseDateTime dateTime)
		{
			// These getters read the wrapped _dateTime field of the AseDateTime the script passes
			// in.
			return dateTime._dateTime.Second;
		}

		[ActionAttr]
		public static int GetMinute(AtomContext context, AseDateTime dateTime)
		{
			return dateTime._dateTime.Minute;
		}

		[ActionAttr]
		public static int GetHour(AtomContext context, AseDateTime dateTime)
		{
			return dateTime._dateTime.Hour;
		}

		[ActionAttr]
		public static int GetDay(AtomContext context, AseDateTime dateTime)
		{
			return dateTime._dateTime.Day;
		}

		/// <summary>
		/// The day of the week as a number, Sunday being 0.
		/// </summary>
		[ActionAttr]
		public static int GetDayOfWeek(AtomContext context, AseDateTime dateTime)
		{
			// Casting the DayOfWeek enum gives Sunday 0 through Saturday 6.
			return (int)dateTime._dateTime.DayOfWeek;
		}

		[ActionAttr]
		public static int GetMonth(AtomContext context, AseDateTime dateTime)
		{
			return dateTime._dateTime.Month;
		}

		[ActionAttr(null, "GetVoice_DescriptionKey")]
		public static string GetVoice(AtomContext context)
		{
			// Returns null when there is no main window or sound manager.
			return context.MainWindow?.SoundManager?.TTSVoice;
		}

		[ActionAttr(null, "SetVoice_DescriptionKey")]
		public static void SetVoice(
			AtomContext context,
			[ActionParam("SetVoice_value_desc")]
			string value)
		{
			// Without a sound manager the new voice is dropped silently.
			if (context.MainWindow?.SoundManager != null)
			{
				context.MainWindow.SoundManager.TTSVoice = value;
			}
		}

		[ActionAttr(null, "GetBooleanSetting_DescriptionKey")]
		public static bool GetBooleanSetting(
			AtomContext context,
			[ActionParam("GetBooleanSetting_settingName_desc")]
			string settingName)
		{
			// The second argument passed to the store is false here, 0 for numbers and the empty
			// string for strings.
			return LWDataManager.Settings.GetBoolean(settingName, false);
		}

		[ActionAttr(null, "SetBooleanSetting_DescriptionKey")]
		public static void SetBooleanSetting(
			AtomContext context,
			[ActionParam("SetBooleanSetting_settingName_desc")]
			string settingName,
			[ActionParam("SetBooleanSetting_value_desc")]
			bool value)
		{
			LWDataManager.Settings.SetBoolean(settingName, value);
		}

		[ActionAttr(null, "GetNumberSetting_DescriptionKey")]
		public static int GetNumberSetting(
			AtomContext context,
			[ActionParam("GetNumberSetting_settingName_desc")]
			string settingName)
		{
			return LWDataManager.Settings.GetInteger(settingName, 0);
		}

		[ActionAttr(null, "SetNumberSetting_DescriptionKey")]
		public static void SetNumberSetting(
			AtomContext context,
			[ActionParam("SetNumberSetting_settingName_desc")]
			string settingName,
			[ActionParam("SetNumberSetting_value_desc")]
			int value)
		{
			LWDataManager.Settings.SetInteger(settingName, value);
		}

		[ActionAttr(null, "GetStringSetting_DescriptionKey")]
		public static string GetStringSetting(
			AtomContext context,
			[ActionParam("GetStringSetting_settingName_desc")]
			string settingName)
		{
			return LWDataManager.Settings.GetString(settingName, string.Empty);
		}

		[ActionAttr(null, "SetStringSetting_DescriptionKey")]
		public static void SetStringSetting(
			AtomContext context,
			[ActionParam("SetStringSetting_settingName_desc")]
			string settingName,
			[ActionParam("SetStringSetting_value_desc")]
			string value)
		{
			LWDataManager.Settings.SetString(settingName, value);
		}
	}
}
