/*
 * Builds one page of the import project for a board and fills it with button atoms. ExportPage
 * finds the page name through PageDictionary by CurrentBoardPath and sizes the page from the
 * board. It then runs the board-wide passes for embedded variables, movable buttons and local
 * macros before exporting each button, and finally saves the page. ExportButton sets each button's
 * geometry, label and picture, then joins the lines from its actions into its Selected script.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using PelteMex.Atom;
using PelteMex.Core;

namespace PelteMex.TitanConverter
{
	/// <summary>
	/// The converter's page half: one board becomes one page of the import project, each button a button atom with
	/// its label, picture and script.
	/// </summary>
	public partial class AtlasPort
	{
		public List<TitanAction> GetSpecificActionList(TitanBoard titanBoard, TitanActionEnum targetActionType)
		{
			// Actions from buttons come first, then those from macros, each in the order they are
			// listed.
			List<TitanAction> list = new List<TitanAction>();
			foreach (TitanButton titanButton in titanBoard)
				list.AddRange(GetSpecificActionList(titanButton, targetActionType));
			foreach (TitanMacro titanMacro in titanBoard.MacroList)
				list.AddRange(GetSpecificActionList(titanMacro, targetActionType));
			return list;
		}

		public void ExportPage(TitanBoard titanBoard)
		{
			// The indexer throws if CurrentBoardPath has no entry. The size is scaled and
			// truncated: a width of 8.5 with Scale 1 gives 8500.
			string pageName = PageDictionary[CurrentBoardPath];
			System.Drawing.Size size = new System.Drawing.Size((int)(titanBoard.Width * Scale * 1000), (int)(titanBoard.Height * Scale * 1000));
			// A board in a package subfolder becomes a page in the project of that folder, where its links look for it.
			string folder = System.IO.Path.GetDirectoryName(pageName);
			ProjectSys.MpsProject project = string.IsNullOrEmpty(folder) ? TitanProject : TitanProject.AddRelativeProject(folder);
			// The new page goes after the last page of the chosen project.
			NewPageProps props = new NewPageProps(project, project.LastPage(), System.IO.Path.GetFileName(pageName), size);
			CurrentAtlasPage = Page.NewPage(LocalMainWindow, props, (Page)null);
			// Without a page the board gets a warning and nothing else is exported or saved.
			if (CurrentAtlasPage == null)
			{
				AddWarning(WarningTypeEnum.InvalidBoard, titanBoard);
				return;
			}
			// These passes run before any button so that button scripts can use what they gather.
			FindEmbeddedVariables(titanBoard);
			AnalyzeMovableButtons(titanBoard);
			ExportLocalMacros(titanBoard);
			foreach (TitanButton titanButton in titanBoard)
				ExportButton(titanButton, titanBoard);
			CurrentAtlasPage.Save();
		}

		private void ExportButton(TitanButton titanButton, TitanBoard titanBoard)
		{
			// Dummy buttons leave no atom on the page.
			if (titanButton.ButtonType == TitanButtonType.Dummy)
				return;
			Button button = new Button(LocalMainWindow);
			CurrentAtlasButton = button;
			RectangleF bounds = titanButton.ViewBounds;
			// Bounds are multiplied by 1000 and truncated but not by Scale: an X of 1.25 becomes
			// 1250.
			button.Position = new Point((int)(bounds.X * 1000), (int)(bounds.Y * 1000));
			button.Size = new System.Drawing.Size((int)(bounds.Width * 1000), (int)(bounds.Height * 1000));
			// Every text item goes into the label, one per line; only the first bitmap or metafile
			// item becomes the picture.
			string label = string.Join("\r\n", titanButton.ItemList.OfType<TitanTextItem>().Select(t => ConvertTitanTextToAtlasText(t.Text, titanButton, titanBoard)));
			TitanItem picture = titanButton.ItemList.FirstOrDefault(i => i is TitanBitmapItem || i is TitanMetafileItem);
			button.SetContent(picture != null ? CreateSymbolRef(picture) : null, label);

			RemoveBlocks();
			PrepareForActionProcessing();
			List<string> lines = new List<string>();
			foreach (TitanAction titanAction in titanButton.ActionList)
				lines.AddRange(ExportAction(titanAction, titanButton.ActionList, titanButton, titanBoard));
			// Blocks still open after the last action are closed here, so every RANDOM or IF gets
			// its END.
			lines.AddRange(ClearBlock(TitanBlockEnum.All));
			if (NeedsVariableRefresh)
				lines.Add("RefreshAllVariables()");
			// A button whose actions gave no lines gets no Selected script.
			if (lines.Count > 0)
				button.Events[ScriptEventType.Selected] = string.Join("\r\n", lines);
			CurrentAtlasPage.AddChild(button);
		}
	}
}
