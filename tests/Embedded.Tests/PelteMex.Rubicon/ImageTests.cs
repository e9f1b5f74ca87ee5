/*
 * Tests that a picture stored through SymbolEditorInterface in an open project comes back as the
 * same image, and that ImageLoaderInterface loads a template thumbnail, writes it beside the
 * template and refuses paths that contain "..". The host's thumbnail service is a callback that
 * always returns one PNG data string; the generator in place before is put back and the temp
 * templates folder deleted in finally. The editor is resolved from a lifetime scope that has the
 * project's MpsContext registered in it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Autofac;
using Embedded.Tests.PelteMexAtoms;
using PelteMex.Atom;
using PelteMex.Atom.Render;
using PelteMex.Rubicon.Drawing;
using PelteMex.Rubicon.Drawing.RenderData;
using PelteMex.Rubicon.Electron.Services;
using PelteMex.Rubicon.Electron.Services.Images;
using PelteMex.Rubicon.Images;
using PelteMex.Rubicon.RubiconThemes;
using ProjectSys;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.Formats.Png;
using SixLabors.ImageSharp.PixelFormats;
using Xunit;
using Image = SixLabors.ImageSharp.Image;

namespace Embedded.Tests.PelteMexRubiconImages
{
	[Collection("AtomModelJobs")]
	public class ImageTests
	{
		/// <summary>
		/// Registers a no-draw renderer for every atom, only if no renderer is there yet.
		/// </summary>
		static ImageTests()
		{
			if (!AtomRendererFactory.IsAtomTypeRegistered(typeof(global::PelteMex.Atom.Atom)))
				AtomRendererFactory.Register<global::PelteMex.Atom.Atom, NoDrawRenderer>();
		}

		/// <summary>
		/// A 2 by 1 PNG with both pixels at the given red value, full alpha, returned by ImageSharp
		/// as a base64 data URL.
		/// </summary>
		private static string Png(byte red)
		{
			using var image = new Image<Rgba32>(2, 1, new Rgba32(red, 0, 0, 255));
			return image.ToBase64String(PngFormat.Instance);
		}

		// The symbol editor stores a picture in the open activity and reads it back; a template's
		// thumbnail, drawn by the host when its page was saved, is read from the shared templates
		// folder and kept beside it.
		[Fact]
		public void ProjectImagesAndTemplateThumbnailsComeBackAsDataUrls()
		{
			var templates = Path.Combine(Path.GetTempPath(), "templates-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(templates);
			// Saved before the host's generator replaces it, and put back in finally.
			var previousThumbnails = ThumbnailGeneratorFactory.Create();
			// the app's image type, as the bridge registers it on completing (other tests register the same)
			ImageFactory.Register<ImageSharpAtomImage>();
			var drawn = Png(90);
			// The host's service answers every thumbnail request with the same PNG, so the
			// thumbnail written later can be checked against it.
			ThumbnailGeneratorFactory.Register(new ThumbnailGenerator(new ThumbnailGeneratorService(new Dictionary<string, object>
			{
				["GenerateThumbnail"] = (Func<object, Task<object>>)(args => Task.FromResult<object>(drawn))
			}), new RenderDataGenerator(null)));
			try
			{
				// Builds Board.mpa in the templates folder with a headless window and a 1024 by
				// 768 "Home" page, so the project has a page open when the editor stores a
				// picture.
				var project = MpsManager.CreateProjecManager(new NewProjectData { DestFilename = Path.Combine(templates, "Board.mpa"), Type = ProjectFileType.Activity });
				var context = new MpsContext(project, new global::PelteMex.AseAtom.AseAtomEngine(null), null);
				var host = new HeadlessHost();
				var window = new MainWindow(new BareAppMngr { DefaultTheme = new BmsDfltTheme(null) }, context, host, new AtomDC(null));
				host.MainWindow = window;
				Page.NewPage(window, new NewPageProps(context.RootProject, null, "Home", new System.Drawing.Size(1024, 768)), (Page)null);

				var builder = new ContainerBuilder();
				builder.RegisterAssemblyModules(typeof(SymbolEditorInterface).Assembly);
				// The scope registers this project's context, so the editor resolved from it works
				// on Board.mpa.
				using (var scope = builder.Build().BeginLifetimeScope(b => b.RegisterInstance(context)))
				{
					var editor = scope.Resolve<SymbolEditorInterface>();
					// The stored picture comes back as a data URL; decoded, it is 2 pixels wide
					// with red 200 in its first pixel.
					var id = editor.CreateImage(Png(200));
					using var image = Image.Load<Rgba32>(global::PelteMex.Rubicon.Images.ImageExtensions.BytesFromDataUrl(editor.GetImage(id)));
					Assert.Equal((2, (byte)200), (image.Width, image[0, 0].R));
				}
				// The project is closed before the loader reads the template file.
				project.Close();

				var loader = new ImageLoaderInterface(new FilePathService(new Dictionary<string, object>
				{
					["Paths"] = new Dictionary<string, object> { ["SharedTemplatesPath"] = templates, ["SymbolLibraryFolderPath"] = templates }
				}));
				// The thumbnail is drawn by the host callback and written to Thumbnails/Board.png
				// under the templates folder.
				Assert.Equal(drawn, loader.LoadTemplateThumbnail("Board.mpa", "Thumbnails/Board.png"));
				Assert.True(File.Exists(Path.Combine(templates, "Thumbnails", "Board.png")));
				// A template name or thumbnail path with ".." gives null.
				Assert.Null(loader.LoadTemplateThumbnail("../Board.mpa", "../Board.png"));
			}
			finally
			{
				ThumbnailGeneratorFactory.Register(previousThumbnails);
				Directory.Delete(templates, true);
			}
		}
	}
}
