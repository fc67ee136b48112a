/*
 * A user's phone device, stored inside its contact, with the guid of its PBX link.
 */
namespace TWS_Database.Artifacts
{
	public class CDevice
	{
		public string Number { get; set; }
		public string Pass { get; set; }
		public string PbxLinkGuid { get; set; }
	}
}
