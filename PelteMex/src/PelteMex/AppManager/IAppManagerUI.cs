/*
 * Declares the calls the engine makes to the host's user interface. These cover questions answered
 * with QueryResult or awaited Task results, and notices when pages, edit state, mode, units or
 * undo change. They also control the windows, page tabs, rulers, drag-drop and exit.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using PelteMex.Atom;
using PelteMex.Core;
using PelteMex.Interfaces;
using ProjectSys;

namespace PelteMex.AppManager
{
	/// <summary>
	/// The app's user interface as the engine sees it: questions put to the user, notices of page and
	/// edit changes, and the open windows.
	/// </summary>
	public interface IAppManagerUI
	{
		event Action OnPageUpdated;
		string[] AppStrings { get; }
		List<IMainWindowHost> OpenWindows { get; }
		IMainWindowHost CurrentWindow { get; set; }
		QueryResult QuerySavePage(Page page, bool allowCancel);
		QueryResult QueryPageName(Page page, bool saveAs, SavePageData data);
		/// <summary>
		/// QuerySymbol and QueryFile return tasks that must be awaited for the user's answer.
		/// </summary>
		Task<QuerySymbolResult> QuerySymbol(string symbolText, MpsMediaCacheManager cacheManager);
		Task<string> QueryFile(FilePickerOperation dialogType, string prompt, string defaultPath, FileExtInfo[] filters);
		bool CheckFileVersion(MpsManager mpsProject);
		void PageAdded(Page page, int projectID);
		void PageUpdated(Page page);
		/// <summary>
		/// This overload of PageUpdated names the page by its ID instead of passing the Page
		/// object.
		/// </summary>
		void PageUpdated(int pageId, bool reloadPage);
		void OnEditStatusChanged(MainWindow mainWindow, bool bStatus);
		T GetSystemDialog<T>(MainWindow mainWindow) where T : IAtomSystemDialog;
		void ShowPageTabs(bool show);
		void ShowRulers(bool show);
		void OnUnitTypeChanged(UnitType newUnitType);
		void OnModeChanged(IMainWindowHost appWindow, ApplicationMode oldMode, ApplicationMode newMode);
		void OnUndoChanged(IMainWindowHost appWindow);
		void DragDrop(bool isPending);
		void TryExitRun();
		void ExitApp(bool alwaysExit);
	}
}
