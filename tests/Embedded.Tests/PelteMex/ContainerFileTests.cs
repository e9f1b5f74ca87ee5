/*
 * Round-trip tests for the DataManager container file. Each test builds folders, records and
 * alternate streams in a temporary file, closes it, and reopens it with a new manager to check
 * what was stored. The helpers add and read streams through writer and reader callbacks, and
 * Reopen asserts that the open succeeds. Two nested classes give a manager a record type id of its
 * own, so a test can show that a manager lacking that type leaves such records out on load.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using DataManager;
using Xunit;
using Container = DataManager.DataManager;

namespace Embedded.Tests.PelteMexStorage
{
	public class ContainerFileTests : IDisposable
	{
		/// <summary>
		/// xUnit makes a new instance for each test, so each test gets its own file name and
		/// Dispose removes that file afterward.
		/// </summary>
		private readonly string _path = Path.Combine(Path.GetTempPath(), "container-" + Guid.NewGuid().ToString("N") + ".dat");

		public void Dispose()
		{
			File.Delete(_path);
		}

		private static byte[] Text(string s) => Encoding.UTF8.GetBytes(s);

		/// <summary>
		/// Returns the stream index the record assigns; in the first test the successive calls give
		/// 0, 1 and 2.
		/// </summary>
		private static int AddStream(DataRecord record, byte[] data, RecordCompressionEnum compression) =>
			record.AddAltStream((writer, tag) => { writer.Write(data); return true; }, null, compression);

		private static byte[] ReadStream(DataRecord.AltStream stream)
		{
			byte[] data = null;
			// Reads the whole stream in one call by taking its base stream's length, and the Load
			// call itself must report success.
			Assert.True(stream.Load((reader, tag) => { data = reader.ReadBytes((int)reader.BaseStream.Length); return true; }, null));
			return data;
		}

		private static Container Reopen(string path)
		{
			var container = new Container();
			Assert.True(container.Open(path));
			return container;
		}

		/// <summary>A record type of its own, which only a manager that knows its id can build.</summary>
		private class NoteRecord : DataRecord
		{
			public string Note;
			public NoteRecord() { }
			public NoteRecord(string name, string note) : base(name) { Note = note; }
			public override int ObjectTypeID => 1234;
			public override bool ReadData(BinaryReader reader) { base.ReadData(reader); Note = reader.ReadString(); return true; }
			public override bool WriteData(BinaryWriter writer) { base.WriteData(writer); writer.Write(Note); return true; }
		}

		private class NoteContainer : Container
		{
			/// <summary>
			/// Builds a NoteRecord only for type id 1234 and returns null for any other id.
			/// </summary>
			protected override DataRecord CreateRecord(int objectType) => objectType == 1234 ? new NoteRecord() : null;
		}

		[Fact]
		public void FoldersRecordsAndStreamsAreReadBackAfterReopenAndSurviveDeleteAndCompact()
		{
			byte[] plain = Text("plain bytes");
			byte[] big = Text(string.Concat(Enumerable.Range(0, 40000).Select(i => "line " + (i * 7919 % 1000) + "\n")));
			byte[] zipped = Text(string.Concat(Enumerable.Repeat("zip lib data ", 3000)));

			var container = new Container();
			Assert.True(container.Open(_path));
			var pages = container.RootFolder.Add(new DataFolder("Pages")) as DataFolder;
			var page = pages.Add(new DataRecord("Page 1"));
			Assert.Equal(0, AddStream(page, plain, RecordCompressionEnum.None));
			Assert.Equal(1, AddStream(page, big, RecordCompressionEnum.DotNet));
			Assert.Equal(2, AddStream(page, zipped, RecordCompressionEnum.ZipLib));
			// a stream copied from a file is stored raw, whatever compression is asked
			File.WriteAllBytes(_path + ".in", zipped);
			Assert.Equal(3, page.AddAltStream(_path + ".in", RecordCompressionEnum.DotNet));
			File.Delete(_path + ".in");
			var other = pages.Add(new DataRecord("Page 2"));
			AddStream(other, plain, RecordCompressionEnum.Default);
			// a folder filled in memory takes its children along when it joins the file
			var sorted = new SortedDataFolder("Index");
			sorted.Add(new DataRecord("beta"));
			sorted.Add(new DataRecord("alpha"));
			Assert.Same(sorted, container.RootFolder.Add(sorted));
			Assert.True(container.Close());
			// The whole file ends up shorter than the big stream's uncompressed bytes alone.
			Assert.True(new FileInfo(_path).Length < big.Length);

			container = Reopen(_path);
			page = container.GetRecord(@"\Pages\Page 1");
			Assert.Equal("Page 1", page.Name);
			Assert.Equal(@"\Pages\Page 1", page.GetFullPathName());
			Assert.Equal(4, page.AltStreamCount);
			Assert.Equal(plain, ReadStream(page.GetAltStream(0)));
			Assert.Equal(big, ReadStream(page.GetAltStream(1)));
			Assert.Equal(zipped, ReadStream(page.GetAltStream(2)));
			Assert.Equal(zipped, ReadStream(page.GetAltStream(3)));
			// The sorted folder reads back with its children in the order they were added, beta
			// before alpha, and a root-level name resolves without a leading backslash.
			Assert.Equal(new[] { "beta", "alpha" }, ((DataFolder)container.GetRecord("Index")).Select(r => r.Name));
			// A name lookup within the folder ignores case.
			Assert.Equal("alpha", ((DataFolder)container.GetRecord("Index")).GetRecord("ALPHA").Name);

			// deleting frees the record and its streams; compacting drops the free space
			long before = new FileInfo(_path).Length;
			int pageId = page.RecordID;
			DataRecord.AltStream stream = page.GetAltStream(1);
			Assert.True(page.Delete());
			Assert.Null(container.GetRecord(pageId));
			Assert.Null(container.GetRecord(@"\Pages\Page 1"));
			// A stream handle taken before the delete no longer loads once its record is gone.
			Assert.False(stream.Load((reader, tag) => true, null));
			Assert.True(container.GetUnusedSpace() > 0);
			Assert.True(container.CompactFile(true));
			Assert.Equal(0, container.GetUnusedSpace());
			Assert.True(new FileInfo(_path).Length < before);
			Assert.True(container.Close());

			container = Reopen(_path);
			Assert.Null(container.GetRecord(@"\Pages\Page 1"));
			// A path without the leading backslash resolves from the root, and the second page is
			// still there after the compaction.
			Assert.Equal(plain, ReadStream(container.GetRecord(@"Pages\Page 2").GetAltStream(0)));
			Assert.True(container.Close());
		}

		[Fact]
		public void AFileWithABadHeaderDoesNotOpen()
		{
			File.WriteAllBytes(_path, Text("this is not a container file at all"));
			var container = new Container();
			Assert.False(container.Open(_path));
			Assert.False(container.IsOpen);
		}

		[Fact]
		public void ARecordOfATypeTheManagerCannotBuildIsLeftOut()
		{
			var container = new NoteContainer();
			Assert.True(container.Open(_path));
			container.RootFolder.Add(new NoteRecord("note", "remember"));
			container.RootFolder.Add(new DataRecord("plain"));
			Assert.True(container.Close());

			var plain = Reopen(_path);
			// A plain manager cannot build type 1234, so the note record is absent while the plain
			// record still reads.
			Assert.Null(plain.GetRecord("note"));
			Assert.NotNull(plain.GetRecord("plain"));
			Assert.True(plain.Close());

			container = new NoteContainer();
			Assert.True(container.Open(_path));
			Assert.Equal("remember", ((NoteRecord)container.GetRecord("note")).Note);
			Assert.True(container.Close());
		}
	}
}
