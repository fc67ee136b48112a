/*
 * Named list of contact guids owned by OwnerGuid; ContactsGuids can be null.
 */
namespace TWS_Database.Artifacts
{
	using System.Collections.Generic;

	public class CContactsList : CArtifact
	{
		public string Name { get; set; }
		public string OwnerGuid { get; set; }
		public List<string> ContactsGuids { get; set; }
	}
}
