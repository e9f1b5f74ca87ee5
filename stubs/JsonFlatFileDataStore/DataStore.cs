// Stand-in for the JsonFlatFileDataStore library, which no registry serves: a JSON file holding one array per
// collection, read when the store is opened and written back after each change. Only the members the registry calls.
using System;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace JsonFlatFileDataStore
{
    public class DataStore : IDisposable
    {
        private readonly string _path;
        private readonly JObject _data;

        public DataStore(string path)
        {
            _path = path;
            if (!File.Exists(path))
                File.WriteAllText(path, "{}");
            var text = File.ReadAllText(path);
            _data = string.IsNullOrWhiteSpace(text) ? new JObject() : JObject.Parse(text);
        }

        public IDocumentCollection<T> GetCollection<T>() where T : class
        {
            var name = typeof(T).Name.ToLowerInvariant();
            if (!(_data[name] is JArray items))
                _data[name] = items = new JArray();
            return new DocumentCollection<T>(items, Save);
        }

        private void Save()
        {
            File.WriteAllText(_path, _data.ToString(Formatting.Indented));
        }

        public void Dispose()
        {
        }
    }
}
