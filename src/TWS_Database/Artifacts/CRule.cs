/*
 * Stored rule of a user in a domain, referenced by the RulesGuids of profiles.
 */
namespace TWS_Database.Artifacts
{
	public class CRule : CArtifact
	{
		public string UserGuid { get; set; }
		public string DomainGuid { get; set; }
		public string Name { get; set; }
	}
}
