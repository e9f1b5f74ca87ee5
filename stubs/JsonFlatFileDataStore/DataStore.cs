// Stand-in for the JsonFlatFileDataStore library, which no registry serves: a JSON file holding one array per
// collection. Every collection call reads the file as it is now, and every change reads, changes and writes back the
// whole file while holding it locked, so stores open on the same file, in this process or another, never write back a
// stale copy over each other's changes. Only the members the registry calls.
using System;
using System.IO;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace JsonFlatFileDataStore
{
    public class DataStore : IDisposable
    {
        private readonly string _path;

        public DataStore(string path)
        {
            _path = path;
            Open(FileAccess.Read, FileShare.Read).Dispose();
        }

        public IDocumentCollection<T> GetCollection<T>() where T : class
        {
            return new DocumentCollection<T>(this, typeof(T).Name.ToLowerInvariant());
        }

        internal JObject Read()
        {
            using (var file = Open(FileAccess.Read, FileShare.Read))
                return Parse(file);
        }

        internal void Change(Action<JObject> change)
        {
            using (var file = Open(FileAccess.ReadWrite, FileShare.None))
            {
                var data = Parse(file);
                change(data);
                var bytes = Encoding.UTF8.GetBytes(data.ToString(Formatting.Indented));
                file.Position = 0;
                file.Write(bytes, 0, bytes.Length);
                file.SetLength(bytes.Length);
            }
        }

        private static JObject Parse(FileStream file)
        {
            using (var reader = new StreamReader(file, Encoding.UTF8, false, 4096, leaveOpen: true))
            {
                var text = reader.ReadToEnd();
                return string.IsNullOrWhiteSpace(text) ? new JObject() : JObject.Parse(text);
            }
        }

        /// <summary>
        /// Opens (or creates) the file locked: shared for reading, alone for a change. While another store holds it
        /// the other way, the open is tried again (a plain IOException is the lock refused; its subclasses are not).
        /// </summary>
        private FileStream Open(FileAccess access, FileShare share)
        {
            for (var attempt = 1; ; attempt++)
            {
                try
                {
                    return new FileStream(_path, FileMode.OpenOrCreate, access, share);
                }
                catch (IOException e) when (e.GetType() == typeof(IOException) && attempt < 2000)
                {
                    Thread.Sleep(5);
                }
            }
        }

        public void Dispose()
        {
        }
    }
}
