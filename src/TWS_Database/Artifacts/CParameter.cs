/*
 * A named value per user and application, read by CParametersController.GetValue.
 */
namespace TWS_Database.Artifacts
{
	public class CParameter : CArtifact
	{
		public string Name { get; set; }
		public string Value { get; set; }
		public string UserGuid { get; set; }
		public string ApplicationGuid { get; set; }
	}
}
