/*
 * Grants a user one object, named by SomethingGuid, of the kind Type.
 */
namespace TWS_Database.Artifacts
{
	using TWS_Constants;

	public class CAuthorization : CArtifact
	{
		public string UserGuid { get; set; }
		public string SomethingGuid { get; set; }
		public EGuidType Type { get; set; }
	}
}
