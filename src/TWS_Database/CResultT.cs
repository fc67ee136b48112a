/*
 * A CResult that also carries the value produced, such as a saved artifact.
 */
namespace TWS_Database
{
	public class CResult<T> : CResult
	{
		public T Result { get; set; }
	}
}
