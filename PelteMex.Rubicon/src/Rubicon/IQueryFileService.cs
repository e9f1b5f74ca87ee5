/*
 * Takes QueryFileServiceOptions and returns a string result asynchronously.
 */
namespace PelteMex.Rubicon.Rubicon
{
    public interface IQueryFileService
    {
        System.Threading.Tasks.Task<string> QueryFile(QueryFileServiceOptions options);
    }
}
