using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Autofac;
using PelteMex.Rubicon.Electron;
using PelteMex.Rubicon.Printing;
using PelteMex.Rubicon.Rubicon;
using static RubiconHost.Host;

namespace RubiconHost.Jobs
{
	/// <summary>
	/// Printing: the front end's print dialog gets the designer's print manager and asks it for the
	/// pages, their sizes, where they land on the paper and their print data; the engine's print request reaches the
	/// host's print callback, which prints through the manager it is handed; a PDF request carries the
	/// pages' print data to the host's PDF generator.
	/// </summary>
	public static class PrintJob
	{
		static string Summary(object printed) => string.Join("; ", ((object[])printed).Select(Net).Select(p =>
			$"page {p["pageId"]} at scale {Net(p["size"])["scale"]}: {string.Join(", ", ((object[])p["renderData"]).Select(r => Net(r)["atomType"]))}"));

		public static async Task RunAsync(RubiconObject rubicon)
		{
			var input = await Call(await CreateObject(rubicon, "PelteMex.Rubicon", "PelteMex.Rubicon.Input.InputManagerFactory"), "factory");
			await Call(input, "setWindowLayout", 800, 600, 0, 0);
			var file = Path.Combine(Folder, "UserProjectsPath", "print.mpa");
			ProjectSys.MpsManager.CreateProjecManager(new ProjectSys.NewProjectData { DestFilename = file, Type = ProjectSys.ProjectFileType.Activity }).Close();

			// an activity of two pages, a button on the first
			var manager = await CreateObject(rubicon, "PelteMex.Rubicon", "PelteMex.Rubicon.Activities.ActivityManager");
			await Call(manager, "loadActivity", file, "Design", true);
			var home = await Call(manager, "addPage", "Home", 400, 300);
			await Call(manager, "addPage", "Wide", 800, 300);
			await Call(manager, "openPage", home);
			var designer = await Call(manager, "getDesignerInterface");
			await Call(designer, "setCurrentTool", "Button");
			await Call(await Call(manager, "getInputInterface"), "dragDrop", Js(("x", 100), ("y", 100)), Js(("type", "draggable/DesignTool"), ("id", "Button")));
			await Call(designer, "saveOpenPages");

			// the print dialog, through the print manager the designer hands out
			var printManager = await Call(designer, "getPrintManager");
			var letter = Js(("width", 612f), ("height", 792f));
			var pages = ((object[])await Call(printManager, "getPrintablePages", letter)).Select(Net).ToList();
			Console.WriteLine($"getPrintablePages -> {string.Join(", ", pages.Select(p => $"{p["name"]} {p["width"]}x{p["height"]}"))}");
			var atomSizes = (object[])await Call(printManager, "getPageAtomSizes", (object)pages.Select(p => p["pageId"]).ToArray());
			Console.WriteLine($"getPageAtomSizes -> {string.Join(", ", atomSizes.Select(Net).Select(s => $"{s["atomId"]} {s["width"]}x{s["height"]}"))}");
			var options = Js(("paperSize", letter), ("scaling", "Fit"), ("orientation", "PerPage"));
			var sizes = (object[])await Call(printManager, "getPageOutputSizes", atomSizes, options);
			Console.WriteLine($"getPageOutputSizes -> {string.Join(", ", sizes.Select(Net).Select(s => $"scale {s["scale"]}, landscape {s["landscape"]}, offset {s["offsetX"]},{s["offsetY"]}"))}");
			Console.WriteLine($"hasFixedContentSizes -> {Show(await Call(printManager, "hasFixedContentSizes"))}");
			Console.WriteLine($"printAllPages -> {Summary(await Call(printManager, "printAllPages", options))}");

			// the engine's print request and its PDF request; nothing in the engine makes either, so they
			// are made on the container's services, for an activity the activity creator makes
			var activity = NewActivity("printed");
			activity.AddPage("Second", 800, 600);
			var printer = activity.GetDesignerInterface().GetPrintManager();
			await PelteMex.Rubicon.Interface.Javascript.ExecutionContexts.RubiconExecutionContexts.DefaultExecutionContext.RunAsync(async () =>
			{
				await Container.Resolve<IAtomPrintService>().PrintAsync(printer, "printed", PrintPageScaling.Fit, false);
				return null;
			});
			var printed = await printer.PrintAllPages(new PagePrintOptions { PaperSize = new PrintSize { Width = 612, Height = 792 }, Scaling = PrintPageScaling.Fit });
			var pdf = await Container.Resolve<IPdfGeneratorService>().GeneratePdfAsync(printed, true);
			Console.WriteLine($"PDF of {printed.Count()} pages -> {pdf.Length} bytes, \"{System.Text.Encoding.ASCII.GetString(pdf, 0, 8)}\"");
			await Call(manager, "dispose");
		}
	}
}
