using System;
using System.IO;
using System.Linq;
using DataManager;
using PelteMex.AseCore.Ast;
using PelteMex.Atom;
using PelteMex.Atom.Render;
using PelteMex.Core;
using AtomBase = PelteMex.Atom.Atom;
using ProjectSys;
using Xunit;

namespace Embedded.Tests.PelteMexProjects
{
	public class ProjectFileTests : IDisposable
	{
		private readonly string _path = Path.Combine(Path.GetTempPath(), "project-" + Guid.NewGuid().ToString("N") + ".mpa");

		public ProjectFileTests()
		{
			// these pages are stored, never drawn: no renderer, as the other engine tests leave it
			if (!AtomRendererFactory.IsAtomTypeRegistered(typeof(global::PelteMex.Atom.Atom)))
				AtomRendererFactory.Register<global::PelteMex.Atom.Atom, Embedded.Tests.PelteMexAtoms.NoDrawRenderer>();
		}

		public void Dispose()
		{
			File.Delete(_path);
		}

		/// <summary>
		/// A new activity with a page, a folder project holding a page, and variables: after closing
		/// and reopening, the pages, the file type, the variables and their kept values are there.
		/// </summary>
		[Fact]
		public void ActivityWithFoldersPagesAndVariablesIsReadBackAfterReopen()
		{
			MpsManager manager = MpsManager.CreateProjecManager(new NewProjectData { DestFilename = _path, Type = ProjectFileType.Activity });
			Assert.NotNull(manager);
			MpsRootProject root = manager.RootProject;
			var start = (MpsPage)root.Add(new MpsPage("Start"));
			Assert.True(start.SavePage(new Page(null) { TextCue = "Welcome" }));
			var lessons = (MpsProject)root.Add(new MpsProject("Lessons"));
			lessons.Add(new MpsPage("Lesson 1"));
			lessons.Add(new MpsPage("Lesson 2"));
			Assert.True(root.VariableStore.AddVariable(new MpsVariable("score", new AseSingleVar(5), MpsVarFlags.SaveToUser)));
			lessons.VariableStore.AddVariable(new MpsVariable("title", new AseSingleVar("Animals"), MpsVarFlags.Setup));
			root.VariableStore.SetVariable("score", new AseSingleVar(7));
			root.SaveAllPersistentVariables();
			Assert.True(root.SaveThumbnail(new byte[] { 1, 2, 3 }));
			Assert.True(manager.Close());

			// the project browser reads the root project for its properties and thumbnail
			var browsed = new MpsManager();
			Assert.True(browsed.OpenForProjectPropertiesReadOnly(_path));
			Assert.Equal("Activity", browsed.RootProject.Properties[ContentPropertyList.Type.ProjectFileType]);
			Assert.NotEmpty(browsed.GetContentVersion());
			Assert.Equal(new byte[] { 1, 2, 3 }, browsed.RootProject.LoadThumbnailRaw());
			Assert.True(browsed.Close());

			var reopened = new MpsManager();
			Assert.True(reopened.Open(_path));
			root = reopened.RootProject;
			Assert.Equal("Activity", root.Properties[ContentPropertyList.Type.ProjectFileType]);
			Assert.Equal(new[] { "Start", "Lesson 1", "Lesson 2" }, MpsFolder.GetPages(root, true).Select(p => p.Name));
			Assert.Equal(3, reopened.GetTotalNumPages());
			// a page's content comes back into a page; a page record saved without content gives none
			var content = new Page(null);
			Assert.True(reopened.FindFirstPage(true).LoadPage(content));
			Assert.Equal("Welcome", content.TextCue);
			Assert.False(root.GetProjectRelative("Lessons").GetPage("Lesson 1").LoadPage(new Page(null)));
			Assert.Equal("Start", reopened.FindFirstPage(true).Name);
			Assert.Equal("Lesson 2", root.GetProjectRelative("Lessons").GetPage("Lesson 1").NextPage().Name);
			// the kept value comes back; a reset with the saved values kept leaves it, a full reset restores the start value
			Assert.Equal(7, root.VariableStore.GetVariable("score").Var.Value);
			root.ResetAllVariables(false);
			Assert.Equal(7, root.VariableStore.GetVariable("score").Var.Value);
			root.ResetAllVariables(true);
			Assert.Equal(5, root.VariableStore.GetVariable("score").Var.Value);
			// a page sees the variables of the folders above it
			IAseVariableStore store;
			MpsPage lesson = root.GetProjectRelative("Lessons").GetPage("Lesson 2");
			Assert.Equal("Animals", lesson.GetSharedVariable("title", out store).Var.Value);
			Assert.True(lesson.GetRelativeProject("..").HasSetupVariables(true));
			Assert.True(reopened.Close());
		}

		/// <summary>
		/// Missing files, a file read without its root project, and a page name already taken.
		/// </summary>
		[Fact]
		public void MissingFileAndPageNameClashAreRefused()
		{
			string missing = Path.Combine(Path.GetTempPath(), "missing-" + Guid.NewGuid().ToString("N") + ".mpa");
			Assert.Throws<FileNotFoundException>(() => new MpsManager().OpenReadOnly(missing));
			Assert.Null(MpsManager.CreateProjecManager(new NewProjectData { DestFilename = _path, SrcFilename = missing }));
			Assert.False(File.Exists(_path));

			MpsManager manager = MpsManager.CreateProjecManager(new NewProjectData { DestFilename = _path });
			MpsRootProject root = manager.RootProject;
			root.Add(new MpsPage("Start"));
			var second = (MpsPage)root.Add(new MpsPage("Next"));
			Assert.False(second.Rename("start"));
			Assert.Equal("Start 2", root.GenerateUniqueName("Start"));
			// an existing file is never made again
			Assert.Null(MpsManager.CreateProjecManager(new NewProjectData { DestFilename = _path }));
			manager.Close();
		}
	}
}
