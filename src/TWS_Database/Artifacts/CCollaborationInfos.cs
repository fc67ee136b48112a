/*
 * A user's account on a collaboration server, stored per user and server type.
 */
namespace TWS_Database.Artifacts
{
	using TWS_Constants;

	public class CCollaborationInfos : CArtifact
	{
		public string UserGuid { get; set; }
		public EServerType ServerType { get; set; }
		public string Username { get; set; }
		public string Password { get; set; }
	}
}
