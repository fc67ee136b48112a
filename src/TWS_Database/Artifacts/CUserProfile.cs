/*
 * Everything GetProfile gathers for a user in one answer: the person contact, authorized queues
 * and applications, parameters, lists and their people, profiles, collaboration guids, PBX type
 * and presences.
 */
namespace TWS_Database.Artifacts
{
	public class CUserProfile
	{
		public CContact User { get; set; }
		public CPhoneQueue[] PhoneQueues { get; set; }
		public CParameter[] Parameters { get; set; }
		public CContactsList[] ContactsLists { get; set; }
		public CContact[] People { get; set; }
		public CProfile[] Profiles { get; set; }
		public string[] CollaborationGuids { get; set; }
		public string PbxType { get; set; }
		public string[] AuthorizedApplications { get; set; }
		public CUserPresence[] UserPresences { get; set; }
	}
}
