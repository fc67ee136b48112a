/*
 * A device's number and password, joined with its PBX link's address, port, domain and guid.
 */
namespace TWS_Database.Artifacts
{
	public class CDevicePbxLink
	{
		public string Number { get; set; }
		public string Password { get; set; }
		public string PbxIp { get; set; }
		public int PbxPort { get; set; }
		public string PbxDomainGuid { get; set; }
		public string PbxGuid { get; set; }
	}
}
