/*
 * Translates parsed board content (actions, macros, variables, pictures and media) into the target
 * project's records and script lines. Action lists are filtered by concrete type or by group
 * selectors. Each action is dispatched by type to a category exporter, and its lines are assembled
 * into macro scripts stored in either the project or the current page folder. Graphics resolve to
 * a library symbol when one exists, or else to an embedded image through LocalMediaManager. Shared
 * state runs through these calls: the block stack and NeedsVariableRefresh are reset per macro
 * before ExportAction runs, EmbeddedVariableDictionary is filled by FindEmbeddedVariables before
 * VariableEmbeddedInLabel reads it, and AnalyzeMovableButtons sets SnapbackMethod per board.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Brevity;
using PelteMex;
using PelteMex.Atom;
using PelteMex.Atom.Render;
using PelteMex.AseCore;
using PelteMex.AseCore.Ast;
using PelteMex.Core;
using PelteMex.LWData;
using PelteMex.Rubicon;
using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.Zip.Compression;
using ProjectSys;

namespace PelteMex.TitanConverter
{
	public partial class AtlasPort : Rubicon.Rubicon.IAtlasPort
	{
		/// <summary>
		/// Filters the macro's own action list; see the list overload for matching and null
		/// handling.
		/// </summary>
		public List<TitanAction> GetSpecificActionList(TitanMacro titanMacro, TitanActionEnum targetActionType)
		{
			return GetSpecificActionList(titanMacro.ActionList, targetActionType);
		}

		/// <summary>
		/// Filters the button's own action list with the same rules as the macro overload.
		/// </summary>
		public List<TitanAction> GetSpecificActionList(TitanButton titanButton, TitanActionEnum targetActionType)
		{
			return GetSpecificActionList(titanButton.ActionList, targetActionType);
		}

		/// <summary>
		/// Keeps the source order of matching actions and always returns a new list, so a null
		/// source list yields an empty list rather than null.
		/// </summary>
		public List<TitanAction> GetSpecificActionList(List<TitanAction> actionList, TitanActionEnum targetActionType)
		{
			List<TitanAction> list = new List<TitanAction>();
			if (actionList == null)
			{
				return list;
			}
			foreach (TitanAction titanAction in actionList)
			{
				if (IsSpecificAction(titanAction, targetActionType))
				{
					list.Add(titanAction);
				}
			}
			return list;
		}

		/// <summary>
		/// Enum values below AnyQuickLabel are concrete action types and are compared directly;
		/// values from AnyQuickLabel upward act as group selectors handled by the switch. This
		/// relies on the enum placing every selector after every concrete type. A selector missing
		/// from the switch matches nothing.
		/// </summary>
		public bool IsSpecificAction(TitanAction titanAction, TitanActionEnum targetActionType)
		{
			// For example, targetActionType PlaySound matches only PlaySound actions, while
			// AnyRecordedSound also matches PreviewSound and PictureSound.
			if (targetActionType < TitanActionEnum.AnyQuickLabel)
			{
				return titanAction.ActionType == targetActionType;
			}
			TitanActionEnum actionType = titanAction.ActionType;
			switch (targetActionType)
			{
			case TitanActionEnum.AnyQuickLabel:
				if (actionType == TitanActionEnum.QuickDay || actionType == TitanActionEnum.QuickDate || actionType == TitanActionEnum.QuickTime || actionType == TitanActionEnum.QuickMessageFileName || actionType == TitanActionEnum.QuickText)
				{
					return true;
				}
				break;
			// Same set as AnyQuickLabel except QuickText, so a QuickText action matches
			// AnyQuickLabel but not AnyActiveLabel.
			case TitanActionEnum.AnyActiveLabel:
				if (actionType == TitanActionEnum.QuickDay || actionType == TitanActionEnum.QuickDate || actionType == TitanActionEnum.QuickTime || actionType == TitanActionEnum.QuickMessageFileName)
				{
					return true;
				}
				break;
			case TitanActionEnum.AnyPreview:
				if (actionType == TitanActionEnum.PreviewSpoken || actionType == TitanActionEnum.PreviewSound || actionType == TitanActionEnum.PreviewText)
				{
					return true;
				}
				break;
			// Complement of AnyPreview: every action type that is not one of the three preview
			// types matches, Unknown and Custom included.
			case TitanActionEnum.AnyNonPreview:
				if (actionType != TitanActionEnum.PreviewSpoken && actionType != TitanActionEnum.PreviewSound && actionType != TitanActionEnum.PreviewText)
				{
					return true;
				}
				break;
			case TitanActionEnum.AnyRecordedSound:
				if (actionType == TitanActionEnum.PlaySound || actionType == TitanActionEnum.PreviewSound || actionType == TitanActionEnum.PictureSound)
				{
					return true;
				}
				break;
			case TitanActionEnum.AnyMovie:
				if (actionType == TitanActionEnum.PlayMovie || actionType == TitanActionEnum.PictureMovie)
				{
					return true;
				}
				break;
			// A SpeakFile action counts only when its Flags are all zero; any set flag excludes
			// it.
			case TitanActionEnum.AnyTextFile:
				if (actionType == TitanActionEnum.SpeakFile && titanAction.Flags == 0L)
				{
					return true;
				}
				break;
			case TitanActionEnum.AnyNamedBoardChange:
				if (actionType == TitanActionEnum.ChangeBoard || actionType == TitanActionEnum.PopUpBoard)
				{
					return true;
				}
				break;
			case TitanActionEnum.AnySupplementalPictureAction:
				if (actionType == TitanActionEnum.PictureSpeech || actionType == TitanActionEnum.PictureSound || actionType == TitanActionEnum.PictureMovie)
				{
					return true;
				}
				break;
			case TitanActionEnum.AnyQuickMode:
				if (actionType == TitanActionEnum.DisplayToQuickText || actionType == TitanActionEnum.QuickTextToDisplay || actionType == TitanActionEnum.CopyToQuickPicture || actionType == TitanActionEnum.SetQuickRecord)
				{
					return true;
				}
				break;
			case TitanActionEnum.AnyName:
				if (actionType == TitanActionEnum.SetName || actionType == TitanActionEnum.SetSprite || actionType == TitanActionEnum.SetTarget)
				{
					return true;
				}
				break;
			}
			return false;
		}

		/// <summary>
		/// Dispatches on the runtime type; items that are neither metafiles nor bitmaps get null.
		/// </summary>
		public string GetSymbolIdentifier(TitanItem graphicItem)
		{
			TitanMetafileItem titanMetafileItem = graphicItem as TitanMetafileItem;
			if (titanMetafileItem != null)
			{
				return GetSymbolIdentifier(titanMetafileItem);
			}
			TitanBitmapItem titanBitmapItem = graphicItem as TitanBitmapItem;
			if (titanBitmapItem != null)
			{
				return GetSymbolIdentifier(titanBitmapItem);
			}
			return null;
		}

		/// <summary>
		/// Produces "SYM:&lt;id&gt;" when the language library holds that symbol record,
		/// "IMAGE:ID=&lt;id&gt;" when it does not, and null when there is no usable ID. For
		/// example, ID 12 gives "SYM:12" if the record exists and "IMAGE:ID=12" otherwise.
		/// </summary>
		public string GetSymbolIdentifier(TitanMetafileItem titanMetafile)
		{
			if (titanMetafile == null)
			{
				return null;
			}
			// An ID above 60000 is written back to the item as 0, so the item keeps that change
			// after the call and later lookups on it also return null; for example, ID 60001
			// becomes 0 and yields null.
			if (titanMetafile.ID > 60000)
			{
				titanMetafile.ID = 0;
			}
			if (titanMetafile.ID == 0)
			{
				return null;
			}
			string text = string.Format("SYM:{0}", titanMetafile.ID);
			// A failed lookup is logged to the console and treated as "not found", so the IMAGE
			// form is returned instead of the exception spreading.
			try
			{
				if (LWDataManager.LanguageManager.HasSymbolRecord(text))
				{
					return text;
				}
			}
			catch (Exception)
			{
				Console.WriteLine("There was an issue determining if we have found the symbol or not.");
			}
			return string.Format("IMAGE:ID={0}", titanMetafile.ID);
		}

		/// <summary>
		/// Returns an embedded-media link for the action's sound file, or an empty string after
		/// recording a MissingAudio warning when the resolved path does not exist.
		/// </summary>
		public string CreateSoundIdentifier(TitanAction titanAction, TitanBoard titanBoard)
		{
			string @string = titanAction.GetString();
			string soundSourcePath = GetSoundSourcePath(@string, titanBoard);
			if (!File.Exists(soundSourcePath))
			{
				AddWarning(WarningTypeEnum.MissingAudio, titanBoard);
				return "";
			}
			// The action string may hold two tab-separated parts, and both go into the link name.
			// For example, "hello\tworld" on board "Home" gives "Home-hello-world"; with no tab
			// the first part is repeated, so "beep" gives "Home-beep-beep".
			string[] array = @string.Split(new char[]
			{
				'\t'
			});
			string text = array[0];
			string text2 = (array.Length > 1) ? array[1] : array[0];
			string name = string.Format("{0}-{1}-{2}", titanBoard.Name, text, text2);
			return LocalMediaManager.CreateEmbeddedLink(soundSourcePath, name, null, EmbeddingLinkCreateOptions.Default);
		}

		/// <summary>
		/// Like CreateSoundIdentifier, but records MissingVideo and names the link from the board
		/// name and the file name without its extension, e.g. "Home-intro" for "clips\intro.avi".
		/// </summary>
		public string CreateVideoIdentifier(TitanAction titanAction, TitanBoard titanBoard)
		{
			string @string = titanAction.GetString();
			string movieSourcePath = GetMovieSourcePath(@string, titanBoard);
			if (!File.Exists(movieSourcePath))
			{
				AddWarning(WarningTypeEnum.MissingVideo, titanBoard);
				return "";
			}
			string name = string.Format("{0}-{1}", titanBoard.Name, Path.GetFileNameWithoutExtension(@string));
			return LocalMediaManager.CreateEmbeddedLink(movieSourcePath, name, null, EmbeddingLinkCreateOptions.Default);
		}

		/// <summary>
		/// Bitmaps never map to a library symbol here, so the bitmap CreateSymbolRef goes on to
		/// load and embed the pixel data.
		/// </summary>
		public string GetSymbolIdentifier(TitanBitmapItem titanBitmap)
		{
			return null;
		}

		/// <summary>
		/// Encodes the bitmap as BMP bytes in memory so it can be passed to
		/// ImageFactory.LoadFromData like the item's own BMP buffer.
		/// </summary>
		private byte[] BmpToByte(Bitmap bitmap)
		{
			byte[] result;
			using (MemoryStream memoryStream = new MemoryStream())
			{
				bitmap.Save(memoryStream, ImageFormat.Bmp);
				result = memoryStream.ToArray();
			}
			return result;
		}

		/// <summary>
		/// Dispatches on the runtime type with no preloaded image; unsupported item types give null
		/// instead of a reference.
		/// </summary>
		public SymbolReference CreateSymbolRef(TitanItem graphicItem)
		{
			TitanMetafileItem titanMetafileItem = graphicItem as TitanMetafileItem;
			if (titanMetafileItem != null)
			{
				return CreateSymbolRef(titanMetafileItem, null);
			}
			TitanBitmapItem titanBitmapItem = graphicItem as TitanBitmapItem;
			if (titanBitmapItem != null)
			{
				return CreateSymbolRef(titanBitmapItem, null);
			}
			return null;
		}

		/// <summary>
		/// Metafiles are never embedded as images: a found library symbol is used, and an IMAGE
		/// identifier or a null one falls back to the fixed default symbol.
		/// </summary>
		public SymbolReference CreateSymbolRef(TitanMetafileItem metafileItem, Image metafile)
		{
			string symbolIdentifier = GetSymbolIdentifier(metafileItem);
			if (!string.IsNullOrEmpty(symbolIdentifier) && symbolIdentifier.StartsWith("SYM:"))
			{
				return new SymbolReference(symbolIdentifier);
			}
			return new SymbolReference("SYM:2835");
		}

		/// <summary>
		/// Uses a library symbol when the identifier has the SYM prefix; otherwise decodes the
		/// bitmap and stores it through LocalMediaManager.
		/// </summary>
		public SymbolReference CreateSymbolRef(TitanBitmapItem bitmapItem, Bitmap bitmap)
		{
			string symbolIdentifier = GetSymbolIdentifier(bitmapItem);
			if (!string.IsNullOrEmpty(symbolIdentifier) && symbolIdentifier.StartsWith("SYM:"))
			{
				return new SymbolReference(symbolIdentifier);
			}
			IImage image;
			// With no bitmap supplied, the item's BMP buffer is decoded; if decoding throws, the
			// fixed default symbol is returned and nothing is stored.
			if (bitmap == null)
			{
				try
				{
					image = ImageFactory.LoadFromData(bitmapItem.GetBmpBuffer());
				}
				catch
				{
					return new SymbolReference("SYM:2835");
				}
			}
			else
			{
				image = ImageFactory.LoadFromData(this.BmpToByte(bitmap));
			}
			// The item's colour is used as the transparency key, and it is applied only when the
			// image reports that it uses that colour.
			if (image.UsesTransparency(bitmapItem.ItemColor))
			{
				image.MakeTransparent(bitmapItem.ItemColor);
			}
			// An IMAGE identifier supplies the key after its prefix (e.g. "ID=12") so an image
			// already stored under it can be reused; with any other identifier a new linked image
			// is created.
			if (!string.IsNullOrEmpty(symbolIdentifier) && symbolIdentifier.StartsWith("IMAGE:"))
			{
				symbolIdentifier = LocalMediaManager.CreateLinkedImageIfNecessary(image, symbolIdentifier.Substring("IMAGE:".Length));
			}
			else
			{
				symbolIdentifier = LocalMediaManager.CreateLinkedImage(image, null);
			}
			// Disposed only after LocalMediaManager has created the link from it.
			image.Dispose();
			return new SymbolReference(symbolIdentifier, 0, LocalMediaManager);
		}

		public void ExportLocalVariables(TitanBoard titanBoard)
		{
		}

		/// <summary>
		/// Sets SnapbackMethod from the first movable button and checks that every later movable
		/// button agrees. At the first disagreement it adds one MovableSnapback warning and stops,
		/// leaving the first button's setting in place. A board with no movable buttons leaves
		/// NotApplicable.
		/// </summary>
		public void AnalyzeMovableButtons(TitanBoard titanBoard)
		{
			this.SnapbackMethod = TitanSnapbackEnum.NotApplicable;
			foreach (TitanButton titanButton in titanBoard.ButtonList)
			{
				if (titanButton.IsMovable)
				{
					if (this.SnapbackMethod == TitanSnapbackEnum.NotApplicable)
					{
						if (titanButton.HasFlag(TitanButtonFlag.SpriteSnapback))
						{
							this.SnapbackMethod = TitanSnapbackEnum.SnapbackOn;
						}
						else
						{
							this.SnapbackMethod = TitanSnapbackEnum.SnapbackOff;
						}
					}
					else
					{
						TitanSnapbackEnum titanSnapbackEnum = TitanSnapbackEnum.SnapbackOff;
						if (titanButton.HasFlag(TitanButtonFlag.SpriteSnapback))
						{
							titanSnapbackEnum = TitanSnapbackEnum.SnapbackOn;
						}
						if (titanSnapbackEnum != this.SnapbackMethod)
						{
							AddWarning(WarningTypeEnum.MovableSnapback, titanBoard);
							return;
						}
					}
				}
			}
		}

		/// <summary>
		/// Matching ignores case because keys are stored lower-cased; the answer reflects only the
		/// board last passed to FindEmbeddedVariables.
		/// </summary>
		public bool VariableEmbeddedInLabel(string variable)
		{
			string key = variable.ToLower();
			return this.EmbeddedVariableDictionary.ContainsKey(key);
		}

		/// <summary>
		/// Rebuilds the lookup used by VariableEmbeddedInLabel from the text items of every button
		/// on the board. Clearing first means the set reflects only this board. Names that differ
		/// only in case, or appear in several labels, collapse to one key.
		/// </summary>
		public void FindEmbeddedVariables(TitanBoard titanBoard)
		{
			this.EmbeddedVariableDictionary.Clear();
			foreach (TitanButton titanButton in titanBoard)
			{
				if (titanButton.HasItems)
				{
					foreach (TitanItem titanItem in titanButton.ItemList)
					{
						TitanTextItem titanTextItem = titanItem as TitanTextItem;
						if (titanTextItem != null)
						{
							string text = titanTextItem.Text;
							List<string> variableListFromEmbedded = this.GetVariableListFromEmbedded(text);
							if (variableListFromEmbedded.Count != 0)
							{
								foreach (string text2 in variableListFromEmbedded)
								{
									string key = text2.ToLower();
									this.EmbeddedVariableDictionary[key] = true;
								}
							}
						}
					}
				}
			}
		}

		public void ExportGlobalVariable(string variable, string titanValue)
		{
			this.ExportVariable(this.TitanProject, variable, titanValue);
		}

		public void ExportLocalVariable(string variable, string titanValue)
		{
			this.ExportVariable(this.CurrentAtlasPage.PageRecord, variable, titanValue);
		}

		/// <summary>
		/// Adds a variable to the folder's store unless the name already exists, in which case the
		/// first definition is kept and titanValue is ignored.
		/// </summary>
		public void ExportVariable(MpsFolder folder, string variable, string titanValue)
		{
			MpsVariableStore variableStore = folder.VariableStore;
			if (variableStore.HasVariable(variable))
			{
				return;
			}
			MpsVariable mpsVariable = new MpsVariable();
			mpsVariable.Name = variable;
			// The count before adding becomes the new index, so variables get 0, 1, 2… in the
			// order they are exported.
			mpsVariable.OrderIndex = variableStore.Count;
			// The type is inferred from the value: empty gives a string with no initial value, a
			// number such as "42" gives an integer set to 42, and text containing "{" gives a
			// string with no initial value. Any other text becomes the string's initial value.
			if (string.IsNullOrEmpty(titanValue))
			{
				mpsVariable.Type = AseValueType.STRING;
			}
			else if (this.IsNumber(titanValue))
			{
				mpsVariable.Type = AseValueType.INTEGER;
				AseSingleVar initialValue = new AseSingleVar(Convert.ToInt32(titanValue));
				mpsVariable.InitialValue = initialValue;
			}
			else if (titanValue.Contains("{"))
			{
				mpsVariable.Type = AseValueType.STRING;
			}
			else
			{
				mpsVariable.Type = AseValueType.STRING;
				AseSingleVar initialValue2 = new AseSingleVar(titanValue);
				mpsVariable.InitialValue = initialValue2;
			}
			variableStore.AddVariable(mpsVariable);
		}

		/// <summary>
		/// Exactly one of ExportGlobalMacros and ExportLocalMacros acts, chosen by UseGlobalMacros,
		/// so calling both exports the board's macros once: to the project, or to the current page.
		/// </summary>
		public void ExportGlobalMacros(TitanBoard titanBoard)
		{
			if (!this.UseGlobalMacros)
			{
				return;
			}
			this.ExportMacros(titanBoard, this.TitanProject);
		}

		public void ExportLocalMacros(TitanBoard titanBoard)
		{
			if (this.UseGlobalMacros)
			{
				return;
			}
			this.ExportMacros(titanBoard, this.CurrentAtlasPage.PageRecord);
		}

		/// <summary>
		/// Builds one script macro per board macro and merges it into the folder: a new name is
		/// added, and an existing macro is overwritten only when its script text differs ordinally.
		/// </summary>
		public void ExportMacros(TitanBoard titanBoard, MpsFolder parentFolder)
		{
			// withThisObject is never set, so macros are always created without the thisObject parameter.
			bool withThisObject = false;
			if (titanBoard.MacroCount == 0)
			{
				return;
			}
			foreach (TitanMacro titanMacro in titanBoard.MacroList)
			{
				string macroName = this.GetMacroName(titanMacro.Name, null, titanBoard);
				MpsMacro record;
				if (withThisObject)
				{
					record = new MpsMacro(macroName, null, null, new string[]
					{
						"thisObject"
					});
				}
				else
				{
					record = new MpsMacro(macroName, null, null);
				}
				// Block state and NeedsVariableRefresh are reset before each macro because
				// ExportAction reads the block stack and action exporters may set the refresh
				// flag; otherwise state from the previous macro would leak into this script.
				this.RemoveBlocks();
				this.PrepareForActionProcessing();
				List<string> list = new List<string>();
				foreach (TitanAction titanAction in titanMacro.ActionList)
				{
					list.AddRange(this.ExportAction(titanAction, titanMacro.ActionList, null, titanBoard));
				}
				// Appended once at the end of the macro rather than after each action that needed
				// it.
				if (this.NeedsVariableRefresh)
				{
					list.Add("RefreshAllVariables()");
				}
				this.ClearBlock(TitanBlockEnum.All);
				// Lines are joined with CRLF; an entry that already holds CRLF, such as the
				// ReturnFalse output, becomes several script lines.
				record.Script = string.Join("\r\n", list.ToArray());
				MpsMacro macro = parentFolder.GetMacro(macroName);
				if (macro != null)
				{
					if (string.CompareOrdinal(macro.Script, record.Script) != 0)
					{
						macro.Set(record.Name, record.DescriptionKey, record.Params);
						macro.Script = record.Script;
					}
				}
				else
				{
					parentFolder.AddMacro(record);
				}
			}
		}

		public void PrepareForActionProcessing()
		{
			this.NeedsVariableRefresh = false;
		}

		/// <summary>
		/// Reads bits 8–11 of Flags as the comparison type; for example, Flags 0x0305 masks to
		/// 0x0300 and shifts to 3.
		/// </summary>
		public TitanComparisonTypeEnum GetComparisonType(TitanAction titanAction)
		{
			return (TitanComparisonTypeEnum)((int)(titanAction.Flags & 3840L) >> 8);
		}

		/// <summary>
		/// Decodes the item's BMP buffer into a temporary bitmap and disposes the bitmap before the
		/// stream it was read from.
		/// </summary>
		public int CountColors(TitanBitmapItem bitmapItem, int colorCountThreshold)
		{
			MemoryStream stream = new MemoryStream(bitmapItem.GetBmpBuffer());
			Bitmap bitmap = new Bitmap(stream);
			int result = this.CountColors(bitmap, colorCountThreshold);
			bitmap.Dispose();
			stream.Dispose();
			return result;
		}

		/// <summary>
		/// For a paletted image the palette size is returned without reading pixels. Otherwise
		/// every second pixel in both directions is sampled, so a 4×4 bitmap reads only (0,0),
		/// (2,0), (0,2) and (2,2). Fully transparent pixels are skipped. The result is the number
		/// of distinct colours, capped at the threshold: once it is reached the count returns at
		/// once, so a threshold of 1 returns 1 at the first opaque pixel.
		/// </summary>
		public int CountColors(Bitmap bitmap, int colorCountThreshold)
		{
			if (bitmap.Palette != null && bitmap.Palette.Entries != null && bitmap.Palette.Entries.Length > 0)
			{
				return bitmap.Palette.Entries.Length;
			}
			Dictionary<Color, int> dictionary = new Dictionary<Color, int>();
			int pixelCount = 0;
			int sampleStep = 2;
			for (int i = 0; i < bitmap.Height; i += sampleStep)
			{
				for (int j = 0; j < bitmap.Width; j += sampleStep)
				{
					Color pixel = bitmap.GetPixel(j, i);
					if (pixel.A != 0)
					{
						if (dictionary.TryGetValue(pixel, out pixelCount))
						{
							pixelCount++;
							dictionary[pixel] = pixelCount;
						}
						else
						{
							dictionary.Add(pixel, 1);
							if (dictionary.Count >= colorCountThreshold)
							{
								return dictionary.Count;
							}
						}
					}
				}
			}
			return dictionary.Count;
		}

		/// <summary>
		/// Converts one action into script lines by dispatching on its type to a category exporter;
		/// Custom passes its stored text through unchanged, and ReturnTrue and ReturnFalse emit
		/// fixed lines. Unknown and preview actions produce no lines, and any other type throws.
		/// The full action list is passed on only to the picture exporter.
		/// </summary>
		public List<string> ExportAction(TitanAction titanAction, List<TitanAction> titanActionList, TitanButton titanButton, TitanBoard titanBoard)
		{
			string text = null;
			List<string> list = new List<string>();
			switch (titanAction.ActionType)
			{
			case TitanActionEnum.Speak:
			case TitanActionEnum.PauseSpeech:
			case TitanActionEnum.CancelSpeech:
			case TitanActionEnum.SpeakFile:
			case TitanActionEnum.ReadWithHighlighting:
				list = this.ExportActionSpeech(titanAction, titanButton, titanBoard);
				break;
			case TitanActionEnum.Type:
			case TitanActionEnum.WriteText:
				list = this.ExportActionInsert(titanAction, titanButton, titanBoard);
				break;
			case TitanActionEnum.ChangeBoard:
			case TitanActionEnum.Return:
			case TitanActionEnum.SetBookmark:
			case TitanActionEnum.ReturnToBookmark:
			case TitanActionEnum.PopUpBoard:
			case TitanActionEnum.ChangeBoardForward:
			case TitanActionEnum.ChangeBoardBack:
				list = this.ExportActionNavigation(titanAction, titanButton, titanBoard);
				break;
			case TitanActionEnum.Cut:
			case TitanActionEnum.Copy:
			case TitanActionEnum.Paste:
			case TitanActionEnum.Delete:
			case TitanActionEnum.Clear:
			case TitanActionEnum.SelectAll:
			case TitanActionEnum.SayMessageDisplay:
			case TitanActionEnum.PrintMessageDisplay:
			case TitanActionEnum.MoveUp:
			case TitanActionEnum.MoveDown:
			case TitanActionEnum.ScrollUp:
			case TitanActionEnum.ScrollDown:
			case TitanActionEnum.LeftChar:
			case TitanActionEnum.LeftWord:
			case TitanActionEnum.LeftSentence:
			case TitanActionEnum.LeftReturn:
			case TitanActionEnum.LeftBegin:
			case TitanActionEnum.RightChar:
			case TitanActionEnum.RightWord:
			case TitanActionEnum.RightSentence:
			case TitanActionEnum.RightReturn:
			case TitanActionEnum.RightEnd:
			case TitanActionEnum.SelectLeftChar:
			case TitanActionEnum.SelectLeftWord:
			case TitanActionEnum.SelectLeftSentence:
			case TitanActionEnum.SelectLeftReturn:
			case TitanActionEnum.SelectLeftBegin:
			case TitanActionEnum.SelectRightChar:
			case TitanActionEnum.SelectRightWord:
			case TitanActionEnum.SelectRightSentence:
			case TitanActionEnum.SelectRightReturn:
			case TitanActionEnum.SelectRightEnd:
			case TitanActionEnum.RetractLeftChar:
			case TitanActionEnum.RetractLeftWord:
			case TitanActionEnum.RetractLeftSentence:
			case TitanActionEnum.RetractLeftReturn:
			case TitanActionEnum.RetractRightChar:
			case TitanActionEnum.RetractRightWord:
			case TitanActionEnum.RetractRightSentence:
			case TitanActionEnum.RetractRightReturn:
			case TitanActionEnum.SaySelection:
			case TitanActionEnum.RemoveLast:
				list = this.ExportActionMessageDisplay(titanAction, titanButton, titanBoard);
				break;
			case TitanActionEnum.PlaySound:
			case TitanActionEnum.PlayMovie:
				list = this.ExportActionMedia(titanAction, titanButton, titanBoard);
				break;
			case TitanActionEnum.SendInfrared:
			case TitanActionEnum.SendX10:
			case TitanActionEnum.SendTash:
			case TitanActionEnum.SendGewa:
			case TitanActionEnum.EnqueueInfrared:
			case TitanActionEnum.FlushInfraredQueue:
			case TitanActionEnum.ClearInfraredQueue:
				list = this.ExportActionInfrared(titanAction, titanButton, titanBoard);
				break;
			case TitanActionEnum.AssignVariable:
			case TitanActionEnum.AssignFromDisplay:
			case TitanActionEnum.SpeakVariable:
			case TitanActionEnum.DisplayVariable:
			case TitanActionEnum.Delay:
			case TitanActionEnum.AdjustVariable:
			case TitanActionEnum.RunMacro:
			case TitanActionEnum.Comment:
			case TitanActionEnum.ReadVariables:
			case TitanActionEnum.WriteVariable:
				list = this.ExportActionProgramming(titanAction, titanButton, titanBoard);
				break;
			case TitanActionEnum.Random:
			case TitanActionEnum.EndRandom:
			case TitanActionEnum.If:
			case TitanActionEnum.ElseIf:
			case TitanActionEnum.EndIf:
			case TitanActionEnum.Otherwise:
				list = this.ExportActionBlock(titanAction, titanButton, titanBoard);
				break;
			case TitanActionEnum.CapsNext:
			case TitanActionEnum.CapsOn:
			case TitanActionEnum.CapsOff:
			case TitanActionEnum.NormalVolumeUp:
			case TitanActionEnum.NormalVolumeDown:
			case TitanActionEnum.AccessMethod:
			case TitanActionEnum.RestToggle:
			case TitanActionEnum.PredictionToggle:
			case TitanActionEnum.ExpandAbbreviation:
			case TitanActionEnum.ShortcutSetting:
			case TitanActionEnum.PreviewVolumeUp:
			case TitanActionEnum.PreviewVolumeDown:
			case TitanActionEnum.Voice1:
			case TitanActionEnum.Voice2:
			case TitanActionEnum.Voice3:
			case TitanActionEnum.Voice4:
			case TitanActionEnum.UseLoudSettings:
			case TitanActionEnum.UseSoftSettings:
			case TitanActionEnum.ResetStopwatch:
			case TitanActionEnum.LockBoard:
				list = this.ExportActionSettings(titanAction, titanButton, titanBoard);
				break;
			case TitanActionEnum.Quit:
			case TitanActionEnum.Shutdown:
			case TitanActionEnum.LaunchApplication:
			case TitanActionEnum.Design:
			case TitanActionEnum.Hibernate:
			case TitanActionEnum.Restart:
			case TitanActionEnum.PrintBoard:
			case TitanActionEnum.SetBrightness:
				list = this.ExportActionSystem(titanAction, titanButton, titanBoard);
				break;
			case TitanActionEnum.DisplayToQuickText:
			case TitanActionEnum.QuickTextToDisplay:
			case TitanActionEnum.QuickText:
			case TitanActionEnum.QuickSpeak:
			case TitanActionEnum.QuickDay:
			case TitanActionEnum.QuickDate:
			case TitanActionEnum.QuickTime:
			case TitanActionEnum.QuickMessageFileName:
			case TitanActionEnum.VariableToQuickText:
			case TitanActionEnum.ButtonSpeak:
			case TitanActionEnum.ButtonDisplay:
			case TitanActionEnum.QuickType:
			case TitanActionEnum.QuickPicture:
			case TitanActionEnum.CopyToQuickPicture:
			case TitanActionEnum.QuickRecord:
			case TitanActionEnum.SetQuickRecord:
				list = this.ExportActionQuick(titanAction, titanButton, titanBoard);
				break;
			case TitanActionEnum.Picture:
			case TitanActionEnum.PictureSpeech:
			case TitanActionEnum.PictureSound:
			case TitanActionEnum.PictureMovie:
				list = this.ExportActionPicture(titanAction, titanActionList, titanButton, titanBoard);
				break;
			case TitanActionEnum.SetPicture:
			case TitanActionEnum.SetLabel:
			case TitanActionEnum.SetProperties:
			case TitanActionEnum.SetPosition:
				list = this.ExportActionSet(titanAction, titanButton, titanBoard);
				break;
			case TitanActionEnum.OpenMessageFile:
			case TitanActionEnum.SaveMessageFile:
			case TitanActionEnum.SaveMessageFileAs:
			case TitanActionEnum.DeleteMessageFile:
			case TitanActionEnum.OK:
			case TitanActionEnum.Cancel:
			case TitanActionEnum.NextFiles:
			case TitanActionEnum.PrevFiles:
			case TitanActionEnum.NewMessageFile:
				list = this.ExportActionMessageFile(titanAction, titanButton, titanBoard);
				break;
			case TitanActionEnum.X10:
			case TitanActionEnum.Animate:
			case TitanActionEnum.NotAButton:
			case TitanActionEnum.NotAGroup:
			case TitanActionEnum.SetName:
			case TitanActionEnum.SetSprite:
			case TitanActionEnum.SetTarget:
				list = this.ExportActionLegacy(titanAction, titanButton, titanBoard);
				break;
			case TitanActionEnum.Custom:
				text = titanAction.GetString();
				break;
			case TitanActionEnum.ReturnTrue:
				text = "RETURN";
				break;
			case TitanActionEnum.ReturnFalse:
				// A single list entry holding two script lines, so the output count checked below
				// stays 1.
				text = "CancelDragDrop()\r\nRETURN";
				break;
			case TitanActionEnum.Unknown:
			case TitanActionEnum.PreviewText:
			case TitanActionEnum.PreviewSpoken:
			case TitanActionEnum.PreviewSound:
				break;
			default:
				throw new Exception("Unknown action: " + titanAction.ActionType);
			}
			if (text != null)
			{
				list.Add(text);
			}
			// Inside a dangerous block, an action that produced several lines in a block that is
			// not yet an option block replaces the top block with RandomWithOption. The option
			// check that follows then decides whether an OPTION line is put in front, so the
			// action's lines stay grouped as one choice. Actions that produce nothing are left
			// untouched.
			if (list.Count > 0 && this.InDangerousBlock)
			{
				if (list.Count > 1 && !this.InOptionBlock)
				{
					this.PopBlock();
					this.PushBlock(TitanBlockEnum.RandomWithOption);
				}
				if (this.InOptionBlock)
				{
					list.Insert(0, "OPTION");
				}
			}
			return list;
		}
	}
}
