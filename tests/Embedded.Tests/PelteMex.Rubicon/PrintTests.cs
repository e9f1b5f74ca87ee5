/*
 * Checks how pages are scaled and placed on paper, and what render data a printed page carries.
 * PagePrintManager is used three ways: directly over a hand-built board, resolved from the
 * program's container over a temporary project, and alone for its layout arithmetic with no
 * collaborators. Letter paper is 612 by 792 in portrait. With Fit, the scale is the smaller of the
 * paper-to-page ratios on the two axes, and each asserted scale and offset follows that
 * arithmetic.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using Autofac;
using Embedded.Tests.PelteMexAtoms;
using PelteMex.AppManager;
using PelteMex.Atom;
using PelteMex.Atom.Render;
using PelteMex.Rubicon.Atoms;
using PelteMex.Rubicon.Drawing;
using PelteMex.Rubicon.Drawing.AtomRenderers;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;
using PelteMex.Rubicon.Drawing.RenderData;
using PelteMex.Rubicon.Images;
using PelteMex.Rubicon.Printing;
using PelteMex.Rubicon.Rubicon;
using PelteMex.Rubicon.RubiconThemes;
using ProjectSys;
using Xunit;
using Atom = PelteMex.Atom.Atom;

namespace Embedded.Tests.PelteMexRubiconPrinting
{
	/// <summary>
	/// Shares a collection with the other tests that change the atom renderer registry, so they
	/// never run at once.
	/// </summary>
	[Collection("AtomModelJobs")]
	public class PrintTests
	{
		/// <summary>
		/// A page type of its own, so its renderer can be registered without touching plain pages.
		/// </summary>
		private class PrintedPage : Page
		{
			public PrintedPage(MainWindow window) : base(window)
			{
			}
		}

		// The open activity's atoms by id, as the container hands them to the print manager.
		private class Atoms : Dictionary<string, Atom>, IAtomLookup
		{
			/// <summary>
			/// An unknown id gives null instead of throwing.
			/// </summary>
			public Atom FindAtomById(string atomId) => TryGetValue(atomId, out var atom) ? atom : null;
		}

		/// <summary>
		/// Runs once for the class. Renderers for shared types are added only when missing, while
		/// PrintedPage, private to this class, is registered outright.
		/// </summary>
		static PrintTests()
		{
			if (!AtomRendererFactory.IsAtomTypeRegistered(typeof(MainWindow)))
				AtomRendererFactory.Register<MainWindow, MainWindowRenderer>();
			AtomRendererFactory.Register<PrintedPage, PageRenderer>();
			if (!AtomRendererFactory.IsAtomTypeRegistered(typeof(Button)))
				AtomRendererFactory.Register<Button, ButtonRenderer>();
			if (!AtomRendererFactory.IsAtomTypeRegistered(typeof(Atom)))
				AtomRendererFactory.Register<Atom, NoDrawRenderer>();
		}

		private static (HeadlessHost host, PrintedPage page, Button button) Board()
		{
			var host = new HeadlessHost();
			var window = new MainWindow(new BareAppMngr(), null, host, new AtomDC(null));
			host.MainWindow = window;
			window.BoundingBox = new Rectangle(0, 0, 1600, 1200);
			var page = new PrintedPage(window) { Name = "board" };
			page.BoundingBox = new Rectangle(0, 0, 1600, 1200);
			var button = new Button(window) { Name = "go" };
			page.AddChild(button);
			button.BoundingBox = new Rectangle(100, 100, 200, 100);
			// The theme goes only to atoms that have a ThemePropHelper.
			var theme = new BmsDfltTheme(null);
			foreach (var atom in new Atom[] { window, page, button })
				if (atom.ThemePropHelper != null) atom.ThemePropHelper.Theme = theme;
			return (host, page, button);
		}

		// The host's image service: it keeps what it was asked to draw.
		private class ImageService : IThumbnailGeneratorService
		{
			public List<AtomRenderData> Drawn;
			public AtomSizeF Size;
			/// <summary>
			/// Keeps the render data and size of the latest request; the one-byte array is all a
			/// caller gets back.
			/// </summary>
			public byte[] GenerateThumbnail(IEnumerable<AtomRenderData> update, AtomSizeF size, bool useJpegCompression)
			{
				Drawn = update.ToList();
				Size = size;
				return new byte[] { 1 };
			}
		}

		[Fact]
		public void APageIsPrintedFittedToThePaperWithItsAtomsRenderedAtThatScale()
		{
			var (host, page, button) = Board();
			// Printing one page by id here uses the host, a render data generator and a lookup
			// that holds the page.
			var manager = new PagePrintManager(null, host, new AtomPrintDataGenerator(new RenderDataGenerator(null)),
				new Atoms { [page.UniqueId] = page });
			// Landscape Letter is 792 wide and 612 high, so Fit scales the 1600 by 1200 page by
			// min(792/1600, 612/1200) = min(0.495, 0.51) = 0.495.
			var options = new PagePrintOptions { PaperSize = Letter, Scaling = PrintPageScaling.Fit, Orientation = PageOrientation.Landscape };

			PrintPageRenderData printed;
			// The generator is disposed as soon as the page is printed.
			using (var generator = manager.GetPrintDataGenerator(options))
				printed = generator.PrintPage(page.UniqueId);

			Assert.Equal(0.495f, printed.Size.Scale, 3);
			// The page's own render data is produced at that same 0.495 scale, and the button's
			// data is included.
			Assert.Equal(0.495f, printed.RenderData.Single(r => r.AtomId == page.UniqueId).Scale.X, 3);
			Assert.Contains(printed.RenderData, r => r.AtomId == button.UniqueId);
			// Printing leaves the page's own size as it was.
			Assert.Equal(new Size(1600, 1200), page.Size);
		}

		// The designer's print manager, made by the open activity's scope, prints every page of the
		// activity in tree order, each loaded from the project and fitted to the paper.
		[Fact]
		public async Task AllPagesOfTheActivityArePrintedInTreeOrderFittedToThePaper()
		{
			// A temporary activity project file, closed and deleted in finally.
			var path = Path.Combine(Path.GetTempPath(), "print-" + Guid.NewGuid().ToString("N") + ".mpa");
			var project = MpsManager.CreateProjecManager(new NewProjectData { DestFilename = path, Type = ProjectFileType.Activity });
			// The current thumbnail generator is kept and put back afterwards; the one registered
			// here draws through the recording ImageService.
			var thumbnails = ThumbnailGeneratorFactory.Create();
			ThumbnailGeneratorFactory.Register(new ThumbnailGenerator(new ImageService(), new RenderDataGenerator(null)));
			// The loaded pages and buttons draw with the program's renderers, whichever another test
			// registered first; the process-wide map is put back afterwards.
			var renderers = (Dictionary<Type, Type>)typeof(AtomRendererFactory).GetField("Renderers", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);
			// A copy of the private registry, read through reflection, lets finally restore it
			// exactly after Page and Button are forced to the program's renderers.
			var registered = new Dictionary<Type, Type>(renderers);
			renderers[typeof(global::PelteMex.Atom.Page)] = typeof(PageRenderer);
			renderers[typeof(Button)] = typeof(ButtonRenderer);
			try
			{
				var context = new MpsContext(project, new global::PelteMex.AseAtom.AseAtomEngine(null), null);
				var host = new HeadlessHost();
				var window = new MainWindow(new BareAppMngr { DefaultTheme = new BmsDfltTheme(null) }, context, host, new AtomDC(null));
				host.MainWindow = window;
				// NewPage adds a page to the project tree; the board is saved after its button is
				// added, so the print manager loads it with the button.
				var board = global::PelteMex.Atom.Page.NewPage(window, new NewPageProps(context.RootProject, null, "board", new Size(1600, 1200)), (global::PelteMex.Atom.Page)null);
				var button = new Button(window) { Name = "go" };
				board.AddChild(button);
				button.BoundingBox = new Rectangle(100, 100, 200, 100);
				context.GetPage(board.PageId).SavePage(board);
				// The small page goes after the project's last page, so tree order is board, then
				// small.
				var small = global::PelteMex.Atom.Page.NewPage(window, new NewPageProps(context.RootProject, context.RootProject.LastPage(), "small", new Size(400, 300)), (global::PelteMex.Atom.Page)null);

				var builder = new ContainerBuilder();
				// Registers every module of the printing assembly. The scope supplies the open
				// project context, the host, an empty atom lookup and a text measurer.
				builder.RegisterAssemblyModules(typeof(PagePrintManager).Assembly);
				using var scope = builder.Build().BeginLifetimeScope(b =>
				{
					b.RegisterInstance(context);
					b.RegisterInstance<IMainWindowHost>(host);
					b.RegisterInstance<IAtomLookup>(new Atoms());
					b.RegisterInstance<ITextMeasurementService>(new Embedded.Tests.PelteMexText.FixedAdvanceMeasurement());
				});
				// The manager comes from a factory delegate resolved in the activity's scope.
				var manager = scope.Resolve<Func<PagePrintManager>>()();
				var printed = (await manager.PrintAllPages(
					new PagePrintOptions { PaperSize = Letter, Scaling = PrintPageScaling.Fit, Orientation = PageOrientation.Landscape })).ToList();
				// the print dialog sizes the pages it was listed by their ids
				var sizes = await manager.GetPageAtomSizes((await manager.GetPrintablePages(Letter)).Select(p => p.PageId));

				Assert.Equal(new[] { board.PageId.ToString(), small.PageId.ToString() }, printed.Select(p => p.PageId));
				Assert.Equal(0.495f, printed[0].Size.Scale, 3);
				// The 400 by 300 page is enlarged: min(792/400, 612/300) = min(1.98, 2.04) = 1.98.
				Assert.Equal(1.98f, printed[1].Size.Scale, 3);
				Assert.Contains(printed[0].RenderData, r => r is ButtonRenderData);
				// Page sizes come back unscaled, as each page was created.
				Assert.Equal(new[] { (board.PageId.ToString(), 1600f, 1200f), (small.PageId.ToString(), 400f, 300f) },
					sizes.Select(s => (s.AtomId, s.Width, s.Height)));
			}
			finally
			{
				// Clearing and re-adding the saved entries puts the shared registry back as it was
				// copied.
				renderers.Clear();
				foreach (var renderer in registered)
					renderers.Add(renderer.Key, renderer.Value);
				ThumbnailGeneratorFactory.Register(thumbnails);
				project.Close();
				File.Delete(path);
			}
		}

		/// <summary>
		/// 612 wide and 792 high in portrait; the landscape results swap the two.
		/// </summary>
		private static readonly PrintSize Letter = new PrintSize { Width = 612, Height = 792 };

		/// <summary>
		/// Only the size matters to the layout arithmetic; the id is fixed.
		/// </summary>
		private static AtomSizeInfo Page(float width, float height) =>
			new AtomSizeInfo { AtomId = "p1", Width = width, Height = height };

		// The host's print dialog asks the page print manager where each page lands on the paper.
		[Fact]
		public async Task FitScalesAWidePageOntoTurnedPaperAndCentresIt()
		{
			var options = new PagePrintOptions { PaperSize = Letter, Scaling = PrintPageScaling.Fit, Orientation = PageOrientation.PerPage };
			// The layout arithmetic alone needs none of the manager's collaborators, so all four
			// are null.
			var manager = new PagePrintManager(null, null, null, null);

			// PerPage picks landscape for this wider-than-tall page. Scale = min(792/1024,
			// 612/768) = min(0.7734, 0.7969) = 0.7734, giving 792 by 594. The width fills the
			// paper, and the 18 left over in height are split, so OffsetY is 9.
			var size = Assert.Single(await manager.GetPageOutputSizes(new[] { Page(1024, 768) }, options));

			Assert.True(size.Landscape);
			Assert.Equal(792f / 1024f, size.Scale, 4);
			Assert.Equal(792f, size.Width, 2);
			Assert.Equal(594f, size.Height, 2);
			Assert.Equal(0f, size.OffsetX, 2);
			Assert.Equal(9f, size.OffsetY, 2);
		}

		[Fact]
		public void ActualKeepsSizeAtTheCornerAndCenterCentresOnPortraitPaper()
		{
			// Actual keeps scale 1 and puts the page at the paper's corner.
			var actual = PrintPageSizeInfo.Create(Page(400, 300),
				new PagePrintOptions { PaperSize = Letter, Scaling = PrintPageScaling.Actual, Orientation = PageOrientation.Portrait });
			// Center keeps scale 1 and centres 400 by 300 on 612 by 792: (612-400)/2 = 106 and
			// (792-300)/2 = 246.
			var centred = PrintPageSizeInfo.Create(Page(400, 300),
				new PagePrintOptions { PaperSize = Letter, Scaling = PrintPageScaling.Center, Orientation = PageOrientation.Portrait });

			Assert.False(actual.Landscape);
			Assert.Equal(1f, actual.Scale);
			Assert.Equal((0f, 0f), (actual.OffsetX, actual.OffsetY));
			Assert.Equal(1f, centred.Scale);
			Assert.Equal((106f, 246f), (centred.OffsetX, centred.OffsetY));
		}
	}
}
