namespace TWS_Database
{
	using System.Collections.Generic;
	using LiteDB;

	public static class CQueryableExtensions
	{
		/// <summary>
		/// Lets a query be walked with foreach
		/// </summary>
		public static IEnumerator<T> GetEnumerator<T>(this ILiteQueryable<T> query)
		{
			return query.ToEnumerable().GetEnumerator();
		}
	}
}
