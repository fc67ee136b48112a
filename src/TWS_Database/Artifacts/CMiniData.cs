/*
 * Guid, label and kind of one search hit, as SearchForRulesFilter answers.
 */
namespace TWS_Database.Artifacts
{
	using TWS_Constants;

	public class CMiniData
	{
		public string Guid { get; set; }
		public string Label { get; set; }
		public EGuidType Type { get; set; }
	}
}
