/*
 * Stored person or user; a user contact carries UserInfos, Devices and a PersonGuid pointing to
 * the contact holding its person data.
 */
namespace TWS_Database.Artifacts
{
	using System.Collections.Generic;

	public class CContact : CArtifact
	{
		public string PersonGuid { get; set; }
		public string DomainGuid { get; set; }
		public bool IsUser { get; set; }
		public string Firstname { get; set; }
		public CUserInfos UserInfos { get; set; }
		public List<CDevice> Devices { get; set; }
		public List<CEmail> Emails { get; set; }
	}
}
