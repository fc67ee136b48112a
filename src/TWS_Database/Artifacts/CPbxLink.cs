/*
 * A PBX endpoint of a domain, with its type, address and port.
 */
namespace TWS_Database.Artifacts
{
	public class CPbxLink : CArtifact
	{
		public string DomainGuid { get; set; }
		public string PbxType { get; set; }
		public string Ip { get; set; }
		public int Port { get; set; }
	}
}
