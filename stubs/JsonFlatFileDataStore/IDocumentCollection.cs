// Stand-in for the JsonFlatFileDataStore library: see DataStore.cs.
using System.Linq;

namespace JsonFlatFileDataStore
{
    public interface IDocumentCollection<T>
    {
        int Count { get; }

        IQueryable<T> AsQueryable();

        bool InsertOne(T item);

        bool UpdateOne(int id, T item);

        bool DeleteOne(int id);
    }
}
