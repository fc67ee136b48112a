/*
 * The user operations that the web route looks up by method name and calls with a JSON array of
 * arguments in parameter order. Renaming a method, reordering its parameters or overloading it
 * changes or breaks what callers must send. Parameters named guidToken take a token guid that
 * resolves to its user; guidUser takes the user's own guid.
 */
namespace TWS_Interfaces
{
	using System.Collections.Generic;
	using TWS_Constants;
	using TWS_Database;
	using TWS_Database.Artifacts;

	public interface IUserController
	{
		CUserProfile GetProfile(string guidToken);
		CContact Get(string guidToken);
		string GetMyApplicationPages(string guidToken);
		CResult SetCulture(string guidToken, string newCulture);
		CResult SetVoiceMailPassword(string guidUser, string newVoiceMailPassword);
		CResult SetDevicePassword(string guidUser, string deviceNumber, string newPassword);
		CResult SetPassword(string guidUser, string newPassword);
		/// <summary>
		/// Looks the user up by username. A blank name fails with User_Empty, no match with
		/// No_Result, several matches with Too_Many_Results, and a user without mail with
		/// No_Email_Found. On success, InfoMessage holds the address that was mailed.
		/// </summary>
		CResult GenerateNewPassword(string username);
		CCollaborationInfos[] GetCollaborationInfos(string guidToken);
		CResult SetCollaborationInfos(string guidToken, CCollaborationInfos collaborationInfos);
		CProfile[] GetProfiles(string guidUser);
		/// <summary>
		/// Result is null when the profile does not belong to the user.
		/// </summary>
		CResult<CProfile> SetActiveProfile(string guidUser, string guidProfile);
		CResult ChangeProfilesOutNumber(string guidUser, string numberFrom, string numberTo);
		CProfile GetActiveProfile(string guidUser);
		CProfile GetDefaultProfile(string guidUser);
		void CreateVMProfile(string guidUser);
		CProfile CreateDefaultProfile(string guidUser);
		CResult<CProfile> SaveProfile(string guidUser, CProfile profile);
		/// <summary>
		/// Token of the user who owns a device numbered 0000.
		/// </summary>
		string GetAdminTLKUserToken();
		string GetUserDefaultDevice(string guidUser);
		string GetActualOutNumber(string guidUser);
		CResult<CProfile> SetOutNumberInProfile(string guidUser, string guidProfile, string outNumber);
		CResult DeleteProfile(string guidUser, string guidProfile);
		/// <summary>
		/// An empty guidProfile targets the user's active profile; an unknown profile, or one owned
		/// by someone else, gives InvalidProfile.
		/// </summary>
		EError AddRuleToProfile(string guidUser, string guidProfile, string guidRule);
		EError RemoveRuleFromProfile(string guidUser, string guidProfile, string guidRule);
		EError RemoveRuleFromAllProfile(string guidUser, string guidRule);
		EError RemoveRulesFromAllProfile(string guidUser, string[] guidRules);
		List<CMiniData> SearchForRulesFilter(string guidToken, EGuidType guidType, string search);
		string GetAlerterContent(string guidToken);
		List<CUserPhone> GetUserPhones(string guidToken);
		CResult<CUserPhone> SaveUserPhone(string guidToken, CUserPhone userPhone);
		CResult DeleteUserPhone(string guidToken, string guidUserPhone);
		CUserPresence[] GetUserPresences(string guidUser);
		CResult<CUserPresence> SaveUserPresence(CUserPresence userPresence);
		CResult DeleteUserPresences(string[] guidsUserPresences);
		CResult StoreFile(string guid, string filePath);
		CResult<string> GetFile(string guid);
		CResult<CDevicePbxLink> GetDevicePbxLink(string guidToken);
	}
}
