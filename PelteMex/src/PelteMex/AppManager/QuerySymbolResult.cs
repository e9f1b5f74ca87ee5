/*
 * Pairs a symbol reference with the query result for it.
 */
using PelteMex.LWData;

namespace PelteMex.AppManager
{
	public class QuerySymbolResult
	{
		public SymbolReference SymbolRef
		{
			get;
			set;
		}

		public QueryResult Result
		{
			get;
			set;
		}		
	}
}
