/*
 * Login and preference data of a user contact, including the guid of its active profile.
 */
namespace TWS_Database.Artifacts
{
	public class CUserInfos
	{
		public string Username { get; set; }
		public string Password { get; set; }
		public string Culture { get; set; }
		public string VoiceMailPassword { get; set; }
		public string ActiveProfileGuid { get; set; }
	}
}
