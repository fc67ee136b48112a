/*
 * Stored directory, matched by Name in rule-filter searches.
 */
namespace TWS_Database.Artifacts
{
	public class CDirectory : CArtifact
	{
		public string Name { get; set; }
	}
}
