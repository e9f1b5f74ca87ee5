/*
 * Tests the project and template caches over real project files written into a fresh temporary
 * folder. xUnit makes a new instance for each test, so each test gets its own folder, created by
 * the constructor and removed with all its contents by Dispose. Each test writes files through the
 * project manager and opens a cache over folders. It then checks the folder tree the cache builds
 * and the matches that GetMatches returns through the shared search helper.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PelteMex.AtlasCore.NetStandard.LWData;
using PelteMex.LWData;
using ProjectSys;
using Xunit;

namespace Embedded.Tests.PelteMexProjects
{
	public class ProjectCacheTests : IDisposable
	{
		/// <summary>
		/// A new GUID in the name keeps parallel test instances from sharing or deleting each
		/// other's files.
		/// </summary>
		private readonly string _folder = Path.Combine(Path.GetTempPath(), "projects-" + Guid.NewGuid().ToString("N"));

		public ProjectCacheTests()
		{
			// This also creates _folder itself; the More subfolder lets the first test show that
			// nested folders are scanned.
			Directory.CreateDirectory(Path.Combine(_folder, "More"));
		}

		public void Dispose()
		{
			// The recursive flag removes the project files and the More subfolder along with the
			// folder.
			Directory.Delete(_folder, true);
		}

		/// <summary>Makes a project file of the given type with pages and categories, as the program does.</summary>
		private string Make(string fileName, ProjectFileType type, int pages, params string[] categories)
		{
			string path = Path.Combine(_folder, fileName);
			MpsManager manager = MpsManager.CreateProjecManager(new NewProjectData { DestFilename = path, Type = type });
			// Categories are set and saved before any page exists; pages are added after, and the
			// template test's page counts depend on them reaching the file.
			manager.RootProject.Properties.SetCategories(categories);
			manager.RootProject.Save();
			for (int i = 1; i <= pages; i++)
				manager.RootProject.Add(new MpsPage("Page " + i));
			manager.Close();
			return path;
		}

		private static List<SearchResult> Find(ProjectCache cache, string term)
		{
			var results = new List<SearchResult>();
			// Fills the list with the cache's matches, using the same match, score and compare
			// functions as the symbol search tests.
			cache.GetMatches(results, new SearchEntry(term), SearchHelper.CheckMatch, SearchHelper.ScoreText, SearchHelper.CompareResults);
			return results;
		}

		[Fact]
		public void ProjectsAreFiledByCategoryAndFoundByName()
		{
			Make("Farm.mpj", ProjectFileType.Project, 2, "Animals", "Pets");
			Make(Path.Combine("More", "Space.mpj"), ProjectFileType.Project, 1);
			// The second folder never exists, so a missing folder must be passed over rather than
			// stop the scan.
			using var cache = new ProjectCache(ProjectFileType.Project, new[] { _folder, Path.Combine(_folder, "missing") }, false, false);

			// The flat list holds each project once, whatever its categories, including Space from
			// the nested More folder.
			Assert.Equal(new[] { "Farm", "Space" }, cache.AllProjectsFolder.Cast<ProjectCacheRecord>().Select(r => r.FriendlyName).OrderBy(n => n));
			// filed under each of its categories; one without categories sits at the top
			Assert.Equal(new[] { "Animals", "Pets", "Space" },
				cache.RootFolder.Select(r => (r as ProjectCacheRecord)?.FriendlyName ?? r.Name).OrderBy(n => n));
			Assert.Equal("Farm", ((ProjectCacheRecord)cache.RootFolder.GetFolder("Pets").Single()).FriendlyName);
			// "animal" matches only the category folder's name, not the project filed inside it.
			Assert.Equal(new[] { "Folder:Animals" }, Find(cache, "animal").Select(r => r.ResultType + ":" + r.BestString));
			// found once under each category it is filed in
			Assert.Equal(new[] { "Farm", "Farm" }, Find(cache, "farm").Select(r => r.BestString));
			// A prefix is enough to match a project's name.
			Assert.Equal(new[] { "Space" }, Find(cache, "spa").Select(r => r.BestString));
			Assert.Empty(Find(cache, "zebra"));
			// a file that is not there is left out
			Assert.Null(cache.AddProject(Path.Combine(_folder, "Gone.mpj")));
		}

		[Fact]
		public void TemplateCacheKeepsSinglePageTemplatesAndMarksSamples()
		{
			// Only the .bstf file is expected to be marked as a sample below.
			Make("Letter.bttf", ProjectFileType.ProjectTemplate, 1, "Writing");
			Make("Story.bstf", ProjectFileType.ProjectTemplate, 1);
			// With three pages, Book is left out of the page templates but still counted among all
			// templates.
			Make("Book.bttf", ProjectFileType.ProjectTemplate, 3);
			using var cache = new TemplateCache(new[] { _folder }, false, false);

			Assert.Equal(3, cache.AllProjectsFolder.Count);
			var pageTemplates = cache.PageTemplateAll.Cast<ProjectCacheRecord>().ToDictionary(r => r.FriendlyName, r => r.IsSample);
			Assert.Equal(new Dictionary<string, bool> { { "Letter", false }, { "Story", true } }, pageTemplates);
			Assert.NotNull(cache.PageTemplateRoot.GetFolder("Writing"));
		}

		// A build on the worker thread that ends at once, before Start has returned, still counts as loaded.
		[Fact]
		public void AnAsyncBuildThatEndsAtOnceIsLoaded()
		{
			// The race shows up only sometimes, so the build is repeated 200 times.
			for (int i = 0; i < 200; i++)
			{
				// No folders to scan makes the build end almost at once; the last argument is true
				// here, the case this test treats as a worker-thread build.
				using var cache = new ProjectCache(ProjectFileType.Project, new string[0], false, true);
				// SpinUntil polls IsLoaded for up to 2000 ms and returns false if it never turns
				// true.
				Assert.True(System.Threading.SpinWait.SpinUntil(cache.IsLoaded, 2000));
			}
		}
	}
}
