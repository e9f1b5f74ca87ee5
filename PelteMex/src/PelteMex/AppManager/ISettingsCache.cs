/*
 * Declares the settings the engine reads and writes: the input method, the speech highlight type,
 * two highlight styles and two highlight colors. It also has on/off flags for audio cues, symbol
 * animation, the message window's cursor and symbols, and speech styles.
 */
using System.Drawing;
using PelteMex.Atom;
using PelteMex.Core;

namespace PelteMex.AppManager
{
	/// <summary>
	/// The app's settings, read once from storage and kept in memory.
	/// </summary>
	public interface ISettingsCache
	{
		void LoadSettings();
		InputMethodType InputMethodType { get; set; }
		TTSHighlightType TextHighlightType { get; set; }
		TTSRangeHighlightType TextHighlightStyle1 { get; set; }
		TTSRangeHighlightType TextHighlightStyle2 { get; set; }
		Color TextHighlightColor1 { get; set; }
		Color TextHighlightColor2 { get; set; }
		bool SpeakAudioCue { get; set; }
		bool DoSymbolAnimation { get; set; }
		bool MsgWndThickCursor { get; set; }
		bool MsgWndUseSymbols { get; set; }
		bool StripSpeechStyles { get; set; }
	}
}
