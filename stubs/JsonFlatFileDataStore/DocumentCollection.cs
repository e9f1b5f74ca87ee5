// Stand-in for the JsonFlatFileDataStore library: see DataStore.cs. Items are matched by their integer "Id".
using System;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace JsonFlatFileDataStore
{
    public class DocumentCollection<T> : IDocumentCollection<T> where T : class
    {
        private readonly JArray _items;
        private readonly Action _save;

        internal DocumentCollection(JArray items, Action save)
        {
            _items = items;
            _save = save;
        }

        public int Count => _items.Count;

        public IQueryable<T> AsQueryable() => _items.Select(item => item.ToObject<T>()).ToList().AsQueryable();

        /// <summary>
        /// The item gets the next id, one above the highest stored, before it is written.
        /// </summary>
        public bool InsertOne(T item)
        {
            var nextId = _items.Count == 0 ? 1 : _items.Max(i => (int)i["Id"]) + 1;
            typeof(T).GetProperty("Id").SetValue(item, nextId);
            _items.Add(JObject.FromObject(item));
            _save();
            return true;
        }

        public bool UpdateOne(int id, T item)
        {
            var stored = _items.FirstOrDefault(i => (int)i["Id"] == id);
            if (stored == null)
                return false;
            stored.Replace(JObject.FromObject(item));
            _save();
            return true;
        }

        public bool DeleteOne(int id)
        {
            var stored = _items.FirstOrDefault(i => (int)i["Id"] == id);
            if (stored == null)
                return false;
            stored.Remove();
            _save();
            return true;
        }
    }
}
