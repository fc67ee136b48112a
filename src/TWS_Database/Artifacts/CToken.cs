/*
 * Access token: its Guid is the token string and UserGuid is its owner.
 */
namespace TWS_Database.Artifacts
{
	public class CToken : CArtifact
	{
		public string UserGuid { get; set; }
	}
}
