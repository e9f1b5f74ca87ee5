/*
 * Turns board actions into lines of script text. Each ExportAction method takes one action and
 * returns the lines it becomes. When an action has no counterpart, Unconverted records a warning
 * for the board and returns an empty list, so callers can always append the result. Random and If
 * actions push a block kind onto TitanBlockList, and ClearBlock pops kinds off it, writing one END
 * for each. The block stack is shared across all actions of a button, so ExportButton clears it
 * before the button's first action and closes any blocks left open after its last.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace PelteMex.TitanConverter
{
	/// <summary>
	/// The converter's action half: each board action becomes script lines, and what has no counterpart is kept as a
	/// warning.
	/// </summary>
	public partial class AtlasPort
	{
		public bool UseEmbeddedTextForActions { get; set; }
		public bool UseTypeCoercion { get; set; } = true;

		/// <summary>
		/// True as soon as one button or macro of the board has at least one action of the given
		/// type; Any stops at the first match.
		/// </summary>
		public bool HasSpecificAction(TitanBoard titanBoard, TitanActionEnum targetActionType)
		{
			return titanBoard.ButtonList.Any(b => GetSpecificActionList(b, targetActionType).Count > 0)
				|| titanBoard.MacroList.Any(m => GetSpecificActionList(m, targetActionType).Count > 0);
		}

		/// <summary>Letters, digits and underscores stay; anything else becomes an underscore, and a leading digit gets one before it.</summary>
		public string CleanVariableName(string name)
		{
			// The capacity allows for the one underscore that may be inserted. For example, "2nd
			// score!" becomes "2nd_score_" in the loop and then "_2nd_score_". A null name throws
			// at name.Length.
			StringBuilder builder = new StringBuilder(name.Length + 1);
			foreach (char c in name)
				builder.Append(char.IsLetterOrDigit(c) || c == '_' ? c : '_');
			// An empty name comes out as "_", so the result is never empty and never starts with a
			// digit.
			if (builder.Length == 0 || char.IsDigit(builder[0]))
				builder.Insert(0, '_');
			return builder.ToString();
		}

		public string GetMacroName(string name, TitanButton titanButton, TitanBoard titanBoard)
		{
			// The button and board are not used; the script name of a macro depends only on its
			// cleaned name, so "Play Song" is called as Play_Song().
			return CleanVariableName(name);
		}

		public void PushBlock(TitanBlockEnum block)
		{
			TitanBlockList.Add(block);
		}

		public TitanBlockEnum PopBlock()
		{
			// BlockTail is read before the check, so with no block open this returns BlockTail's
			// value and removes nothing.
			TitanBlockEnum block = BlockTail;
			if (InAnyBlock)
				TitanBlockList.RemoveAt(TitanBlockList.Count - 1);
			return block;
		}

		public void RemoveBlocks()
		{
			// Called before each button is exported, so a block left open by one button cannot
			// close lines of the next.
			TitanBlockList.Clear();
		}

		/// <summary>Closes the innermost open blocks down to and with the given kind (All closes every one); one END each.</summary>
		public List<string> ClearBlock(TitanBlockEnum block)
		{
			// Pops kinds until the requested one is closed. With a stack of If then
			// RandomWithoutOption, ClearBlock(If) pops RandomWithoutOption, writes END, pops If,
			// writes END and stops. That gives two lines. If the kind is not open, the whole stack
			// is emptied. With nothing open, the list is empty.
			List<string> list = new List<string>();
			while (InAnyBlock)
			{
				TitanBlockEnum closed = PopBlock();
				list.Add("END");
				// Closing If also stops at an ElseIf or Else entry. All never stops early.
				if (block != TitanBlockEnum.All && (closed == block || (block == TitanBlockEnum.If && (closed == TitanBlockEnum.ElseIf || closed == TitanBlockEnum.Else))))
					break;
			}
			return list;
		}

		public string GetSoundSourcePath(string soundText, TitanBoard titanBoard)
		{
			// Sound text holds tab-separated fields; only the first field is taken as the file
			// name.
			return GetMediaSourcePath(soundText.Split('\t')[0], titanBoard);
		}

		public string GetMovieSourcePath(string movieText, TitanBoard titanBoard)
		{
			return GetMediaSourcePath(movieText, titanBoard);
		}

		/// <summary>A media file named by a board lies beside the board, else under the package's home folder.</summary>
		private string GetMediaSourcePath(string fileName, TitanBoard titanBoard)
		{
			// Backslashes become the platform separator, so board paths written with backslashes
			// also resolve on systems that use '/'.
			fileName = fileName.Replace('\\', Path.DirectorySeparatorChar);
			if (Path.IsPathRooted(fileName))
				return fileName;
			// The board's own path is used when it has one, else the board being converted. A null
			// directory gives "", so the file name is kept relative.
			string beside = Path.Combine(Path.GetDirectoryName(titanBoard.Path ?? CurrentBoardPath) ?? "", fileName);
			// The path beside the board is returned even when the file is missing if there is no
			// home folder to try. For example, "snd\bell.wav" on a board in /pk/boards gives
			// /pk/boards/snd/bell.wav, else the home folder joined with snd/bell.wav.
			if (File.Exists(beside) || string.IsNullOrEmpty(TitanHomeFolderPath))
				return beside;
			return Path.Combine(TitanHomeFolderPath, fileName);
		}

		private string GetPageName(string boardFileName)
		{
			// Matching ignores folders, extension and case. For example, "Boards\Home.TB" matches
			// any key whose bare name is "home", and the first such entry in the dictionary's
			// order wins. Null means no page was made for that board.
			string target = Path.GetFileNameWithoutExtension(boardFileName.Replace('\\', Path.DirectorySeparatorChar)).ToLower();
			foreach (KeyValuePair<string, string> page in PageDictionary)
			{
				if (Path.GetFileNameWithoutExtension(page.Key).ToLower() == target)
					return page.Value;
			}
			return null;
		}

		private List<string> Lines(params string[] lines)
		{
			return new List<string>(lines);
		}

		private List<string> Unconverted(WarningTypeEnum warningType, TitanBoard titanBoard)
		{
			// The empty list lets the action add nothing to the script, while the warning is still
			// counted for the board.
			AddWarning(warningType, titanBoard);
			return new List<string>();
		}

		public List<string> ExportActionSpeech(TitanAction titanAction, TitanButton titanButton, TitanBoard titanBoard)
		{
			switch (titanAction.ActionType)
			{
				// ConvertEmbeddedToAction's result is written as the argument without added
				// quotes, so it must already be a script expression.
				case TitanActionEnum.Speak: return Lines(string.Format("SpeakText({0})", ConvertEmbeddedToAction(titanAction.GetString(), titanButton, titanBoard)));
				case TitanActionEnum.PauseSpeech: return Unconverted(WarningTypeEnum.PauseSpeech, titanBoard);
				case TitanActionEnum.CancelSpeech: return Lines("StopAllSound()");
				case TitanActionEnum.SpeakFile: return Unconverted(WarningTypeEnum.SpeakFile, titanBoard);
				// Every speech action type not listed above lands here and is reported as
				// read-with-highlighting.
				default: return Unconverted(WarningTypeEnum.ReadWithHighlightingBoth, titanBoard);
			}
		}

		public List<string> ExportActionInsert(TitanAction titanAction, TitanButton titanButton, TitanBoard titanBoard)
		{
			if (titanAction.ActionType == TitanActionEnum.WriteText)
				return Unconverted(WarningTypeEnum.WriteText, titanBoard);
			// Every insert type except WriteText becomes InsertText.
			return Lines(string.Format("InsertText({0})", ConvertEmbeddedToAction(titanAction.GetString(), titanButton, titanBoard)));
		}

		public List<string> ExportActionNavigation(TitanAction titanAction, TitanButton titanButton, TitanBoard titanBoard)
		{
			switch (titanAction.ActionType)
			{
				case TitanActionEnum.ChangeBoard:
				case TitanActionEnum.PopUpBoard:
					// A pop-up board is opened as an ordinary page change.
					string pageName = GetPageName(titanAction.GetString());
					if (pageName == null)
						return Unconverted(WarningTypeEnum.InvalidBoard, titanBoard);
					// The page name gets forward slashes, is escaped, and is then quoted, so a
					// name in a subfolder stays one string literal.
					return Lines(string.Format("OpenPage(\"{0}\")", AddAtlasEscapes(pageName.Replace('\\', '/'))));
				case TitanActionEnum.Return:
				case TitanActionEnum.ReturnToBookmark:
				case TitanActionEnum.ChangeBoardBack:
					// All three kinds of going back map to the same single step back.
					return Lines("GoBackPage()");
				default:
					return Unconverted(WarningTypeEnum.Unknown, titanBoard);
			}
		}

		public List<string> ExportActionMessageDisplay(TitanAction titanAction, TitanButton titanButton, TitanBoard titanBoard)
		{
			return Unconverted(WarningTypeEnum.MessageDisplayFunction, titanBoard);
		}

		public List<string> ExportActionMedia(TitanAction titanAction, TitanButton titanButton, TitanBoard titanBoard)
		{
			// Only PlaySound takes the sound path; every other media action type is handled as
			// video. An empty identifier yields no line here.
			string identifier = titanAction.ActionType == TitanActionEnum.PlaySound ? CreateSoundIdentifier(titanAction, titanBoard) : CreateVideoIdentifier(titanAction, titanBoard);
			if (string.IsNullOrEmpty(identifier))
				return new List<string>();
			return Lines(string.Format(titanAction.ActionType == TitanActionEnum.PlaySound ? "PlaySound(\"{0}\")" : "PlayVideo(\"{0}\")", identifier));
		}

		public List<string> ExportActionInfrared(TitanAction titanAction, TitanButton titanButton, TitanBoard titanBoard)
		{
			return Unconverted(WarningTypeEnum.Infrared, titanBoard);
		}

		public List<string> ExportActionProgramming(TitanAction titanAction, TitanButton titanButton, TitanBoard titanBoard)
		{
			string text = titanAction.GetString();
			// Variable actions hold tab-separated fields: the variable first, then the value.
			string[] parts = text.Split('\t');
			switch (titanAction.ActionType)
			{
				case TitanActionEnum.AssignVariable:
					// Setting this makes ExportButton add RefreshAllVariables() after the button's
					// script. With no value field the variable is assigned an empty string
					// literal.
					NeedsVariableRefresh = true;
					return Lines(string.Format("{0} = {1}", ConvertEmbeddedToVariable(parts[0], titanButton, titanBoard), parts.Length > 1 ? ConvertEmbeddedToExpression(parts[1], titanButton, titanBoard) : "\"\""));
				case TitanActionEnum.SpeakVariable:
					return Lines(string.Format("SpeakText({0})", ConvertEmbeddedToVariable(parts[0], titanButton, titanBoard)));
				case TitanActionEnum.DisplayVariable:
					return Lines(string.Format("InsertText({0})", ConvertEmbeddedToVariable(parts[0], titanButton, titanBoard)));
				case TitanActionEnum.Delay:
					// Any text that IsNumber rejects becomes Sleep(0). A number is passed through
					// unchanged, with no unit conversion.
					return Lines(string.Format("Sleep({0})", IsNumber(text) ? text : "0"));
				case TitanActionEnum.RunMacro:
					return Lines(string.Format("{0}()", GetMacroName(text, titanButton, titanBoard)));
				case TitanActionEnum.Comment:
					// Comments vanish without a warning.
					return new List<string>();
				case TitanActionEnum.ReadVariables:
				case TitanActionEnum.WriteVariable:
					return Unconverted(WarningTypeEnum.ReadWriteVariables, titanBoard);
				default:
					return Unconverted(WarningTypeEnum.Unknown, titanBoard);
			}
		}

		public List<string> ExportActionBlock(TitanAction titanAction, TitanButton titanButton, TitanBoard titanBoard)
		{
			switch (titanAction.ActionType)
			{
				case TitanActionEnum.Random:
					// EndRandom closes down to this entry, so any If opened inside the random
					// block is closed with it.
					PushBlock(TitanBlockEnum.RandomWithoutOption);
					return Lines("RANDOM");
				case TitanActionEnum.EndRandom:
					return ClearBlock(TitanBlockEnum.RandomWithoutOption);
				case TitanActionEnum.If:
					// ElseIf and Otherwise push nothing and stay inside this If, so one END closes
					// the whole chain.
					PushBlock(TitanBlockEnum.If);
					return Lines("IF " + GetCondition(titanAction, titanButton, titanBoard));
				case TitanActionEnum.ElseIf:
					return Lines("ELSEIF " + GetCondition(titanAction, titanButton, titanBoard));
				case TitanActionEnum.Otherwise:
					return Lines("ELSE");
				default:
					// Any other block action closes down to the innermost If.
					return ClearBlock(TitanBlockEnum.If);
			}
		}

		private string GetCondition(TitanAction titanAction, TitanButton titanButton, TitanBoard titanBoard)
		{
			string[] parts = titanAction.GetString().Split('\t');
			// GetComparisonType's value indexes this array; for example, 4 gives ">=". It must be
			// in 0 to 7.
			string[] operators = { "==", "!=", ">", "<", ">=", "<=", "OR", "AND" };
			// With fewer than two fields the condition becomes TRUE, so the IF line and its block
			// still stay balanced.
			if (parts.Length < 2)
			{
				AddWarning(WarningTypeEnum.BadConditional, titanBoard);
				return "TRUE";
			}
			return string.Format("{0} {1} {2}", ConvertEmbeddedToVariable(parts[0], titanButton, titanBoard), operators[(int)GetComparisonType(titanAction)], ConvertEmbeddedToExpression(parts[1], titanButton, titanBoard));
		}

		public List<string> ExportActionSettings(TitanAction titanAction, TitanButton titanButton, TitanBoard titanBoard)
		{
			switch (titanAction.ActionType)
			{
				case TitanActionEnum.NormalVolumeUp:
				case TitanActionEnum.NormalVolumeDown: return Unconverted(WarningTypeEnum.NormalVolume, titanBoard);
				case TitanActionEnum.PreviewVolumeUp:
				case TitanActionEnum.PreviewVolumeDown: return Unconverted(WarningTypeEnum.PreviewVolume, titanBoard);
				case TitanActionEnum.AccessMethod: return Unconverted(WarningTypeEnum.AccessMethod, titanBoard);
				case TitanActionEnum.RestToggle: return Unconverted(WarningTypeEnum.RestToggle, titanBoard);
				case TitanActionEnum.UseLoudSettings:
				case TitanActionEnum.UseSoftSettings: return Unconverted(WarningTypeEnum.UseLoudSoftSettings, titanBoard);
				case TitanActionEnum.ResetStopwatch: return Unconverted(WarningTypeEnum.Stopwatch, titanBoard);
				case TitanActionEnum.LockBoard: return Unconverted(WarningTypeEnum.LockBoard, titanBoard);
				case TitanActionEnum.PredictionToggle: return Unconverted(WarningTypeEnum.Prediction, titanBoard);
				case TitanActionEnum.Voice1:
				case TitanActionEnum.Voice2:
				case TitanActionEnum.Voice3:
				case TitanActionEnum.Voice4: return Unconverted(WarningTypeEnum.UserVoice, titanBoard);
				default: return Unconverted(WarningTypeEnum.Unknown, titanBoard);
			}
		}

		public List<string> ExportActionSystem(TitanAction titanAction, TitanButton titanButton, TitanBoard titanBoard)
		{
			switch (titanAction.ActionType)
			{
				case TitanActionEnum.Shutdown: return Unconverted(WarningTypeEnum.Shutdown, titanBoard);
				case TitanActionEnum.Hibernate: return Unconverted(WarningTypeEnum.Hibernate, titanBoard);
				case TitanActionEnum.Restart: return Unconverted(WarningTypeEnum.Restart, titanBoard);
				case TitanActionEnum.SetBrightness: return Unconverted(WarningTypeEnum.SetBrightness, titanBoard);
				case TitanActionEnum.LaunchApplication: return Unconverted(WarningTypeEnum.LaunchApplication, titanBoard);
				default: return Unconverted(WarningTypeEnum.Unknown, titanBoard);
			}
		}

		public List<string> ExportActionQuick(TitanAction titanAction, TitanButton titanButton, TitanBoard titanBoard)
		{
			switch (titanAction.ActionType)
			{
				case TitanActionEnum.QuickRecord:
				case TitanActionEnum.SetQuickRecord: return Unconverted(WarningTypeEnum.QuickRecord, titanBoard);
				case TitanActionEnum.QuickPicture:
				case TitanActionEnum.CopyToQuickPicture: return Unconverted(WarningTypeEnum.QuickPictureSave, titanBoard);
				// thisObject stands for the button that runs the script, so its own text is
				// spoken.
				case TitanActionEnum.ButtonSpeak: return Lines("SpeakText(GetText(thisObject))");
				case TitanActionEnum.ButtonDisplay: return Lines("InsertText(GetText(thisObject))");
				// Every other quick action type is reported as a quick text save.
				default: return Unconverted(WarningTypeEnum.QuickTextSave, titanBoard);
			}
		}

		public List<string> ExportActionPicture(TitanAction titanAction, List<TitanAction> titanActionList, TitanButton titanButton, TitanBoard titanBoard)
		{
			return Unconverted(WarningTypeEnum.SetPictureData, titanBoard);
		}

		public List<string> ExportActionSet(TitanAction titanAction, TitanButton titanButton, TitanBoard titanBoard)
		{
			// SetLabel has its own warning; every other set action shares one.
			return Unconverted(titanAction.ActionType == TitanActionEnum.SetLabel ? WarningTypeEnum.SetLabelLive : WarningTypeEnum.SetButtonXSaveChanges, titanBoard);
		}

		public List<string> ExportActionMessageFile(TitanAction titanAction, TitanButton titanButton, TitanBoard titanBoard)
		{
			return Unconverted(WarningTypeEnum.MessageFile, titanBoard);
		}

		public List<string> ExportActionLegacy(TitanAction titanAction, TitanButton titanButton, TitanBoard titanBoard)
		{
			return Unconverted(WarningTypeEnum.Unknown, titanBoard);
		}
	}
}
