/*
 * A presence label defined by a user, owned by UserGuid.
 */
namespace TWS_Database.Artifacts
{
	public class CUserPresence : CArtifact
	{
		public string UserGuid { get; set; }
		public string Label { get; set; }
	}
}
