/*
 * Writes the exception, with its stack trace, to standard error.
 */
namespace TWS_Logger
{
	using System;

	public static class CLogger
	{
		public static void Error(Exception ex)
		{
			Console.Error.WriteLine(ex);
		}
	}
}
