// Stand-in for the JsonFlatFileDataStore library: see DataStore.cs. Items are matched by their integer "Id".
using System.Linq;
using Newtonsoft.Json.Linq;

namespace JsonFlatFileDataStore
{
    public class DocumentCollection<T> : IDocumentCollection<T> where T : class
    {
        private readonly DataStore _store;
        private readonly string _name;

        internal DocumentCollection(DataStore store, string name)
        {
            _store = store;
            _name = name;
        }

        private JArray Items(JObject data)
        {
            if (!(data[_name] is JArray items))
                data[_name] = items = new JArray();
            return items;
        }

        public int Count => Items(_store.Read()).Count;

        public IQueryable<T> AsQueryable() => Items(_store.Read()).Select(item => item.ToObject<T>()).ToList().AsQueryable();

        /// <summary>
        /// The item gets the next id, one above the highest stored, before it is written.
        /// </summary>
        public bool InsertOne(T item)
        {
            _store.Change(data =>
            {
                var items = Items(data);
                var nextId = items.Count == 0 ? 1 : items.Max(i => (int)i["Id"]) + 1;
                typeof(T).GetProperty("Id").SetValue(item, nextId);
                items.Add(JObject.FromObject(item));
            });
            return true;
        }

        public bool UpdateOne(int id, T item)
        {
            var found = false;
            _store.Change(data =>
            {
                var stored = Items(data).FirstOrDefault(i => (int)i["Id"] == id);
                found = stored != null;
                // This replaces the stored item whole, unlike the JsonFlatFileDataStore library,
                // whose UpdateOne copies onto the stored item only the values that the given item
                // carries.
                stored?.Replace(JObject.FromObject(item));
            });
            return found;
        }

        public bool DeleteOne(int id)
        {
            var found = false;
            _store.Change(data =>
            {
                var stored = Items(data).FirstOrDefault(i => (int)i["Id"] == id);
                found = stored != null;
                stored?.Remove();
            });
            return found;
        }
    }
}
