/*
 * Outcome carrier: Ok is true while ErrorMessage is empty, and ThrowIfError rethrows a failure as
 * an Exception.
 */
namespace TWS_Database
{
	using System;

	public class CResult
	{
		public string ErrorMessage { get; set; }
		public string InfoMessage { get; set; }
		public bool Ok => string.IsNullOrEmpty(ErrorMessage);

		public void ThrowIfError()
		{
			if (!Ok)
			{
				throw new Exception(ErrorMessage);
			}
		}
	}
}
