using System;
using System.Linq;
using System.Threading.Tasks;
using Autofac;
using PelteMex.Rubicon.Electron;
using static RubiconHost.Host;

namespace RubiconHost.Jobs
{
	/// <summary>
	/// The theme: a saved activity's first page, with a button dropped on it, is drawn; the activity's theme is
	/// changed and the page drawn again in the new theme's colours; a fresh load of the file keeps the theme.
	/// The front end holds no proxy that sets an activity's theme, so the job does what the engine names for it
	/// on the objects the start built (Host.Container): the root project record takes the theme's id and saves
	/// it (MpsFolder.SetThemeGuid), and the open page is told (Page.OnProjectThemeChanged).
	/// </summary>
	public static class ThemeJob
	{
		public static async Task RunAsync(RubiconObject rubicon)
		{
			var file = await ActivityJob.CreateAsync(rubicon, "theme");
			var manager = await ActivityJob.OpenAsync(rubicon, file, "Design");
			await DesignJob.DropButtonAsync(manager, await Call(manager, "getDesignerInterface"));
			Console.WriteLine("getAtomsToRender ->");
			await ActivityJob.DrawAsync(manager, false);

			var app = Container.Resolve<PelteMex.Rubicon.AppManager.AppMngr>();
			var theme = app.Themes.Values.Single(t => t is PelteMex.Rubicon.RubiconThemes.BmsPrimaryTheme);
			var page = app.AppUI.CurrentWindow.MainWindow.CurrentPage;
			Console.WriteLine($"themes: {string.Join(", ", app.Themes.Values.Select(t => t.GetType().Name))}; page's theme {page.Theme.GetType().Name}");
			page.MainWindow.ProjectContext.RootProject.SetThemeGuid(theme.UniqueID);
			page.OnProjectThemeChanged(theme.UniqueID);
			Console.WriteLine($"project theme -> {theme.GetType().Name} ({theme.UniqueID}); getAtomsToRender(update) ->");
			await ActivityJob.DrawAsync(manager, true);
			await Call(await Call(manager, "getDesignerInterface"), "saveOpenPages");
			await Call(manager, "dispose");

			manager = await ActivityJob.OpenAsync(rubicon, file, "Use");
			await ActivityJob.DrawAsync(manager, false);
			await Call(manager, "dispose");
		}
	}
}
