/*
 * An extra phone number kept by a user, owned by UserGuid.
 */
namespace TWS_Database.Artifacts
{
	public class CUserPhone : CArtifact
	{
		public string UserGuid { get; set; }
		public string Number { get; set; }
	}
}
