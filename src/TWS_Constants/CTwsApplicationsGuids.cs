/*
 * Holds the two known application guids and filters a guid sequence down to them; Intersect also
 * drops duplicates and keeps first-seen order.
 */
namespace TWS_Constants
{
	using System.Collections.Generic;
	using System.Linq;

	public static class CTwsApplicationsGuids
	{
		public const string TWS_CAL = "TWS-CAL";
		public const string TWS_ALT = "TWS-ALT";

		/// <summary>
		/// The known applications among guids
		/// </summary>
		public static string[] Parse(IEnumerable<string> guids)
		{
			return guids.Intersect(new[] { TWS_CAL, TWS_ALT }).ToArray();
		}
	}
}
