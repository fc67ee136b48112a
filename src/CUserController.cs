/*
 * Serves per-user operations: profile data, passwords, profiles and their rules, collaboration
 * accounts, phones, presences, stored files and PBX connection details. Each method finds the
 * caller from a session token through CContext.Controllers.Tokens, or takes a user guid directly,
 * then reads or writes records through CContext.Database. Profiles hold the main shared state.
 * GetActiveProfile falls back to GetDefaultProfile, which calls CreateDefaultProfile, which saves
 * through SaveProfile and marks the new profile active with SetActiveProfile. Most methods catch
 * their own exceptions, log them with CLogger, and report failure as null, as an ErrorMessage on
 * CResult, or as an EError value. The only instance state is an admin token that
 * GetAdminTLKUserToken fills on first success.
 */
namespace TWS_UserController
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;
	using System.Text;
	using TWS_Constants;
	using TWS_Context;
	using TWS_Database;
	using TWS_Database.Artifacts;
	using TWS_Interfaces;
	using TWS_Logger;
	using TWS_Localizing;

	/// <summary>
	/// All data access goes through the static CContext, so an instance carries no per-request
	/// state; only the cached admin token below persists between calls.
	/// </summary>
	public class CUserController : IUserController
	{
		#region GET API / INTERNAL

		/// <summary>
		/// Holds the token found by GetAdminTLKUserToken. It stays empty until a match is found, so
		/// the lookup repeats on every call until one succeeds; after that the stored value is
		/// returned without querying again.
		/// </summary>
		private string _adminTLKuserToken = string.Empty;

		/// <summary>
		/// Return le profil complet
		/// </summary>
		/// <param name="guidToken"></param>
		/// <returns></returns>
		public CUserProfile GetProfile(string guidToken)
		{
			#region INITIALIZATION

			CUserProfile returnResult = null;

			#endregion

			#region CODE

			try
			{
				// Any exception in the steps below, including a null user from the token lookup,
				// goes to the catch, and the whole profile then becomes null rather than partly
				// filled.
				returnResult = new CUserProfile();
				var user = CContext.Controllers.Tokens.GetUserByToken(guidToken);

				returnResult.User = CContext.Controllers.Contacts.GetPerson(user.Guid, user.PersonGuid);

				var guidsPhoneQueues = CContext.Controllers.Authorizations.GetAuthorizedSomethingsGuidsByUser(user.Guid, EGuidType.PhoneQueue);

				// Loads the queue records whose guids the authorization controller granted to this
				// user; an empty grant list gives an empty array.
				var phoneQueues = CContext.Database.Queryable<CPhoneQueue>().Where(pq => guidsPhoneQueues.Contains(pq.Guid)).ToArray();

				var guidsApplications = CContext.Controllers.Authorizations.GetAuthorizedSomethingsGuidsByUser(user.Guid, EGuidType.Application);

				returnResult.PhoneQueues = phoneQueues;
				returnResult.Parameters = CContext.Controllers.Parameters.GetParametersByUser(guidToken);
				returnResult.ContactsLists = CContext.Controllers.ContactsLists.Get(guidToken);
				returnResult.People = CContext.Controllers.ContactsLists.GetPeople(guidToken);
				// GetProfiles returns null on a read error, which makes Select throw here and
				// nulls the whole result. The projection copies only Guid, Name and IsDefault into
				// new CProfile objects, leaving out numbers and rules.
				returnResult.Profiles = GetProfiles(user.Guid).Select(p => new CProfile
				{
					Guid = p.Guid,
					Name = p.Name,
					IsDefault = p.IsDefault,
				}).ToArray();

				returnResult.CollaborationGuids = CContext.Database.Queryable<CCollaborationInfos>().Where(c => c.UserGuid == user.Guid).Select(c => c.Guid).ToArray();

				// Takes the PBX type of the first link found for the user's domain; when there is
				// no link, FirstOrDefault yields the type's default value.
				returnResult.PbxType = CContext.Database.Queryable<CPbxLink>().Where(pbx => pbx.DomainGuid == user.DomainGuid).Select(pbx => pbx.PbxType).FirstOrDefault();

				// Application grants were fetched above as plain guids and are converted to the
				// typed form here.
				returnResult.AuthorizedApplications = CTwsApplicationsGuids.Parse(guidsApplications);

				returnResult.UserPresences = GetUserPresences(user.Guid);
			}
			catch (Exception ex)
			{
				CLogger.Error(ex);
				returnResult = null;
			}

			#endregion

			return returnResult;
		}

		/// <summary>
		/// Returns the contact record of the token's user, or null when the token lookup or
		/// GetPerson fails.
		/// </summary>
		public CContact Get(string guidToken)
		{
			try
			{
				var user = CContext.Controllers.Tokens.GetUserByToken(guidToken);
				var person = CContext.Controllers.Contacts.GetPerson(user.Guid, user.PersonGuid);

				return person;
			}
			catch (Exception ex)
			{
				CLogger.Error(ex);
				return null;
			}
		}

		public string GetMyApplicationPages(string guidToken)
		{
			try
			{
				string platorm = null;
				string useruid = CContext.Controllers.Tokens.GetUserGuidByToken(guidToken);
				// Reads the file name from the user's ApplicationPages parameter in scope TWS-CAL,
				// falling back to ApplicationPages.xml, and resolves it under
				// ConfigPath/TWS_Application.
				string appPagesXml = CContext.Controllers.Parameters.GetValue("ApplicationPages", "ApplicationPages.xml", useruid, "TWS-CAL");
				string applicationPagesFilePath = Path.Combine(CContext.ConfigPath, "TWS_Application", appPagesXml);

				// Returns null both when the file does not exist and after a logged exception.
				if (File.Exists(applicationPagesFilePath))
				{
					platorm = File.ReadAllText(applicationPagesFilePath, Encoding.UTF8);
				}

				return platorm;
			}
			catch (Exception ex)
			{
				CLogger.Error(ex);
				return null;
			}
		}

		public CResult SetCulture(string guidToken, string newCulture)
		{
			var returnResult = new CResult();
			try
			{
				var user = CContext.Controllers.Tokens.GetUserByToken(guidToken);
				// An unknown token leaves the result without an error, and nothing is saved.
				if (user != null)
				{
					// A contact may have no UserInfos, so one is created before Culture is set;
					// the whole contact is then saved.
					if (user.UserInfos == null)
					{
						user.UserInfos = new CUserInfos();
					}
					user.UserInfos.Culture = newCulture;

					var res = CContext.Database.Save(user);
					// ThrowIfError turns a failed save into an exception, so its message reaches
					// ErrorMessage through the catch.
					res.ThrowIfError();
				}
			}
			catch (Exception ex)
			{
				returnResult.ErrorMessage = ex.Message;
				CLogger.Error(ex);
			}
			return returnResult;
		}

		public CResult SetVoiceMailPassword(string guidUser, string newVoiceMailPassword)
		{
			var returnResult = new CResult();
			try
			{
				// Convert.ToInt32 throws on non-numeric text, and the catch reports that
				// exception's message. Numeric text must then fall within 0 to 9999. For example,
				// "0042" parses to 42 and passes, and the original string with its leading zeros
				// is stored; "12345" fails the range check and yields InvalidPasswordFormat.
				int passwdNumber = Convert.ToInt32(newVoiceMailPassword);
				if (passwdNumber >= 0 && passwdNumber <= 9999)
				{
					CContact user = CContext.Database.Queryable<CContact>().Where(c => c.Guid == guidUser).FirstOrDefault();
					// A missing user or UserInfos skips the update and the method still reports
					// success.
					if (user != null && user.UserInfos != null)
					{
						user.UserInfos.VoiceMailPassword = newVoiceMailPassword;
						CContext.Controllers.Contacts.Save(user).ThrowIfError();
					}
				}
				else
				{
					returnResult.ErrorMessage = EError.InvalidPasswordFormat.ToString();
				}
			}
			catch (Exception ex)
			{
				returnResult.ErrorMessage = ex.Message;
				CLogger.Error(ex);
			}
			return returnResult;
		}

		public CResult SetDevicePassword(string guidUser, string deviceNumber, string newPassword)
		{
			var returnResult = new CResult();
			try
			{
				CContact user = CContext.Database.Queryable<CContact>().Where(c => c.Guid == guidUser).FirstOrDefault();
				if (user != null && user.Devices != null)
				{
					// Only the first device whose Number equals deviceNumber gets the new Pass;
					// with no match, nothing is saved and no error is returned.
					var devicetoEdit = user.Devices.Where(d => d.Number == deviceNumber).FirstOrDefault();
					if (devicetoEdit != null)
					{
						devicetoEdit.Pass = newPassword;
						CContext.Controllers.Contacts.Save(user, false).ThrowIfError();
					}
				}
			}
			catch (Exception ex)
			{
				returnResult.ErrorMessage = ex.Message;
				CLogger.Error(ex);
			}
			return returnResult;
		}

		public CResult SetPassword(string guidUser, string newPassword)
		{
			var result = new CResult();

			try
			{
				// Follows the same lookup-and-skip pattern as SetVoiceMailPassword: when there is
				// no contact or no UserInfos, nothing changes and no error is set.
				CContact user = CContext.Database.Queryable<CContact>().Where(c => c.Guid == guidUser).FirstOrDefault();
				if (user != null && user.UserInfos != null)
				{
					user.UserInfos.Password = newPassword;
					CContext.Database.Save(user).ThrowIfError();
				}
			}
			catch (Exception ex)
			{
				CLogger.Error(ex);
				result.ErrorMessage = ex.Message;
			}
			return result;
		}

		public CResult GenerateNewPassword(string username)
		{
			var result = new CResult();

			try
			{
				// Each failure throws an Exception whose message is a short code (User_Empty,
				// No_Result, No_Email_Found or Too_Many_Results). The catch copies that code into
				// ErrorMessage and the username into InfoMessage.
				if (string.IsNullOrWhiteSpace(username))
				{
					throw new Exception("User_Empty");
				}

				username = username.ToLower().Trim();

				var usersData = CContext.Database.Queryable<CContact>()
					.Where(c => c.UserInfos.Username == username && c.IsUser).ToArray();

				if (usersData.Count() == 0)
				{
					throw new Exception("No_Result");
				}

				// A reset happens only when exactly one user matches; two or more matches raise
				// Too_Many_Results.
				if (usersData.Count() == 1)
				{
					var user = usersData[0];
					string emailTo = string.Empty;

					// The recipient is the username itself when it is a valid email; otherwise it
					// is the first entry of Emails, if that entry is valid. Later entries are
					// never tried.
					if (CTools.IsValidEmail(user.UserInfos.Username))
					{
						emailTo = user.UserInfos.Username;
					}
					else if (user.Emails != null && user.Emails.Count > 0 && CTools.IsValidEmail(user.Emails[0].Value))
					{
						emailTo = user.Emails[0].Value;
					}

					if (!string.IsNullOrEmpty(emailTo))
					{
						// The stored password changes before the email is sent, so a send failure
						// leaves the new password in place while the error is reported.
						string newPasword = CTools.GeneratePassword(8);

						result = CContext.Controllers.User.SetPassword(user.Guid, newPasword);
						result.ThrowIfError();

						var subject = LangHelper.GetString("NewPassword", user.UserInfos.Culture);
						var body = LangHelper.GetString("YourNewPassword", user.UserInfos.Culture);
						// The localized YourNewPassword text is used as a format string, with the
						// new password as its single argument.
						body = string.Format(body, newPasword);

						CContext.Controllers.Actions.SendEmail(user.Guid, "", "", emailTo, "", subject, body, "").ThrowIfError();
						// On success, InfoMessage carries the address the password was sent to.
						result.InfoMessage = emailTo;
					}
					else
					{
						throw new Exception("No_Email_Found");
					}
				}
				else
				{
					throw new Exception("Too_Many_Results");
				}
			}
			catch (Exception ex)
			{
				CLogger.Error(ex);
				result.ErrorMessage = ex.Message;
				result.InfoMessage = username;
			}
			return result;
		}

		#endregion GET API / INTERNAL

		#region CollaborationInfos API

		public CCollaborationInfos[] GetCollaborationInfos(string guidToken)
		{
			CCollaborationInfos[] returnResult = null;
			try
			{
				string guidUser = CContext.Controllers.Tokens.GetUserGuidByToken(guidToken);
				// Returns every collaboration record of the token's user, or null rather than an
				// empty array after a logged error.
				returnResult = CContext.Database.Queryable<CCollaborationInfos>()
					.Where(ci => ci.UserGuid == guidUser)
					.ToArray();
			}
			catch (Exception ex)
			{
				CLogger.Error(ex);
			}
			return returnResult;
		}

		public CResult SetCollaborationInfos(string guidToken, CCollaborationInfos collaborationInfos)
		{
			var returnResult = new CResult();
			try
			{
				var user = CContext.Controllers.Tokens.GetUserByToken(guidToken);
				// The first record matching this user and server type, if any, decides between
				// update and delete below.
				var collaborationInfosDB = CContext.Database.Queryable<CCollaborationInfos>()
					.Where(ci => ci.UserGuid == user.Guid && (int)ci.ServerType == (int)collaborationInfos.ServerType)
					.FirstOrDefault();

				// A blank username together with a blank password means removal: the existing
				// record is deleted, or nothing happens if there is none.
				if (string.IsNullOrWhiteSpace(collaborationInfos.Username) && string.IsNullOrWhiteSpace(collaborationInfos.Password))
				{
					if (collaborationInfosDB != null)
					{
						CContext.Database.Delete<CCollaborationInfos>(new string[] { collaborationInfosDB.Guid }).ThrowIfError();
					}
				}
				else
				{
					if (collaborationInfosDB != null)
					{
						// Copying the stored Guid gives the object being saved the identity of the
						// existing record for this server type.
						collaborationInfos.Guid = collaborationInfosDB.Guid;
					}
					// UserGuid always comes from the token, whatever the caller sent.
					collaborationInfos.UserGuid = user.Guid;
					CContext.Database.Save(collaborationInfos).ThrowIfError();
				}
			}
			catch (Exception ex)
			{
				returnResult.ErrorMessage = ex.Message;
				CLogger.Error(ex);
			}
			return returnResult;
		}

		#endregion CollaborationInfos API

		#region Profile API

		public CProfile[] GetProfiles(string guidUser)
		{
			CProfile[] returnResult = null;
			try
			{
				// Returns all of the user's profiles, an empty array when there are none, or null
				// after a logged error; callers handle that null in different ways.
				returnResult = CContext.Database.Queryable<CProfile>()
					.Where(p => p.UserGuid == guidUser).ToArray();
			}
			catch (Exception ex)
			{
				CLogger.Error(ex);
			}
			return returnResult;
		}

		public CResult<CProfile> SetActiveProfile(string guidUser, string guidProfile)
		{
			CResult<CProfile> returnResult = new CResult<CProfile>();
			try
			{
				var userdb = CContext.Database.Queryable<CContact>()
					.Where(u => u.Guid == guidUser)
					.FirstOrDefault();

				var profiledb = CContext.Database.Queryable<CProfile>()
					.Where(p => p.Guid == guidProfile)
					.FirstOrDefault();

				// The switch happens only when the profile exists, belongs to guidUser, and the
				// user has UserInfos. Otherwise Result stays null with no error message, so
				// callers should test Result.
				if (profiledb != null && profiledb.UserGuid == guidUser && userdb != null && userdb.UserInfos != null)
				{
					// Writes only the UserInfos.ActiveProfileGuid path on the contact instead of
					// saving the whole record; the Update result is not checked.
					CContext.Database.Update<CContact>(userdb.Guid, "UserInfos.ActiveProfileGuid", profiledb.Guid);
					returnResult.Result = profiledb;
				}
			}
			catch (Exception ex)
			{
				CLogger.Error(ex);
				returnResult.ErrorMessage = ex.Message;
			}

			return returnResult;
		}

		public CResult ChangeProfilesOutNumber(string guidUser, string numberFrom, string numberTo)
		{
			var returnResult = new CResult();
			try
			{
				// Every profile whose OutNumber equals numberFrom gets numberTo, so numbers 100,
				// 200, 100 with numberFrom 100 and numberTo 300 become 300, 200, 300. The loop
				// stops at the first failed save and leaves earlier profiles changed. A null from
				// GetProfiles throws and is reported as an error.
				foreach (var prof in GetProfiles(guidUser).Where(p => p.OutNumber == numberFrom))
				{
					prof.OutNumber = numberTo;
					SaveProfile(guidUser, prof).ThrowIfError();
				}
			}
			catch (Exception ex)
			{
				returnResult.ErrorMessage = ex.Message;
				CLogger.Error(ex);
			}
			return returnResult;
		}

		public CProfile GetActiveProfile(string guidUser)
		{
			CProfile returnResult = null;
			try
			{
				var userProfilGuid = CContext.Database.Queryable<CContact>()
					.Where(u => u.Guid == guidUser)
					.Select(u => u.UserInfos.ActiveProfileGuid)
					.FirstOrDefault();

				// A missing active guid, which also occurs when no contact has guidUser, falls
				// back to the default profile (created if needed) and stores it as active.
				if (userProfilGuid == null)
				{
					returnResult = GetDefaultProfile(guidUser);
					if (returnResult != null)
					{
						SetActiveProfile(guidUser, returnResult.Guid);
					}
				}
				else
				{
					// If the stored guid points to a profile that no longer exists, this returns
					// null; there is no fallback to the default profile in that case.
					returnResult = CContext.Database.Queryable<CProfile>()
						.Where(p => p.Guid == userProfilGuid).FirstOrDefault();
				}
			}
			catch (Exception ex)
			{
				CLogger.Error(ex);
			}
			return returnResult;
		}

		public CProfile GetDefaultProfile(string guidUser)
		{
			CProfile returnResult = null;
			try
			{
				returnResult = CContext.Database.Queryable<CProfile>()
					.Where(p => p.UserGuid == guidUser && p.IsDefault)
					.FirstOrDefault();

				// When no default exists, one is created and then read back with the same query.
				// CreateDefaultProfile returns null on failure, and in that case the re-query also
				// finds nothing.
				if (returnResult == null)
				{
					CreateDefaultProfile(guidUser);

					returnResult = CContext.Database.Queryable<CProfile>()
						.Where(p => p.UserGuid == guidUser && p.IsDefault)
						.FirstOrDefault();
				}
			}
			catch (Exception ex)
			{
				CLogger.Error(ex);
			}

			return returnResult;
		}

		public void CreateVMProfile(string guidUser)
		{
			try
			{
				// Builds a non-default profile named [VMProfile]; its answer and out numbers both
				// take the user's first device number, or an empty string when there is none.
				var vmProfile = new CProfile();
				vmProfile.UserGuid = guidUser;
				vmProfile.Name = "[VMProfile]";
				vmProfile.AnswerNumber = this.GetUserDefaultDevice(guidUser);
				vmProfile.OutNumber = vmProfile.AnswerNumber;
				vmProfile.IsDefault = false;

				var r = this.SaveProfile(guidUser, vmProfile);
				// The voicemail rule is created only after the save returns a Result, so the rule
				// can reference the new profile's Guid; DomainGuid comes from a fresh read of the
				// contact.
				if (r != null && r.Result != null)
				{
					var defaultUser = CContext.Database.Queryable<CContact>().Where(c => c.Guid == guidUser).FirstOrDefault();
					if (defaultUser != null)
					{
						CContext.Controllers.Rules.CreateDefaultVoiceMailRule(guidUser, defaultUser.DomainGuid, r.Result.Guid);
					}
				}
				// Checked after the rule step; any error is only logged, since the method returns
				// nothing.
				r.ThrowIfError();
			}
			catch (Exception ex)
			{
				CLogger.Error(ex);
			}
		}

		public CProfile CreateDefaultProfile(string guidUser)
		{
			try
			{
				// Same shape as CreateVMProfile, but with IsDefault true and the name
				// [DefaultProfile]. After saving, the profile is made active, so
				// GetActiveProfile's fallback calls SetActiveProfile twice for a new user.
				var defProfile = new CProfile();
				defProfile.UserGuid = guidUser;
				defProfile.Name = "[DefaultProfile]";
				defProfile.AnswerNumber = this.GetUserDefaultDevice(guidUser);
				defProfile.OutNumber = defProfile.AnswerNumber;
				defProfile.IsDefault = true;

				var r = this.SaveProfile(guidUser, defProfile);
				r.ThrowIfError();

				this.SetActiveProfile(guidUser, r.Result.Guid);

				return r.Result;
			}
			catch (Exception ex)
			{
				CLogger.Error(ex);
				return null;
			}
		}

		public CResult<CProfile> SaveProfile(string guidUser, CProfile profile)
		{
			var returnResult = new CResult<CProfile>();
			try
			{
				// A Guid already stored for another user is rejected with not_your_profile. An
				// unknown Guid passes as a new profile, and UserGuid is forced to guidUser before
				// saving.
				var profiledb = CContext.Database.Queryable<CProfile>().Where(p => p.Guid == profile.Guid).FirstOrDefault();
				if (profiledb != null && profiledb.UserGuid != guidUser)
				{
					throw new Exception("not_your_profile");
				}
				profile.UserGuid = guidUser;
				// The database result replaces the local one; its Result is the saved profile that
				// CreateDefaultProfile and CreateVMProfile read the Guid from.
				returnResult = CContext.Database.Save(profile);
				returnResult.ThrowIfError();
			}
			catch (Exception ex)
			{
				returnResult.ErrorMessage = ex.Message;
				CLogger.Error(ex);
			}
			return returnResult;
		}

		public string GetAdminTLKUserToken()
		{
			if (string.IsNullOrEmpty(_adminTLKuserToken))
			{
				// Candidates are contacts with both Devices and UserInfos, ordered by Firstname.
				// The first one in that order that has a device numbered "0000" and an existing
				// token wins. The query runs once for the count and again in the foreach.
				var allAdminsOptTLK = CContext.Database.Queryable<CContact>()
								.Where(u => u.Devices != null && u.UserInfos != null)
								.OrderBy(u => u.Firstname);

				if (allAdminsOptTLK != null && allAdminsOptTLK.ToList().Count() > 0)
				{
					CToken userToken;
					foreach (var admin in allAdminsOptTLK)
					{
						if (admin.Devices != null)
						{
							if (admin.Devices.Any(d => d.Number == "0000"))
							{
								userToken = CContext.Controllers.Tokens.GetTokenByUser(admin.Guid);
								if (userToken != null)
								{
									_adminTLKuserToken = userToken.Guid;
									break;
								}
							}
						}
					}
				}
			}

			return _adminTLKuserToken;
		}

		/// <summary>
		/// Has no try/catch, so database errors reach the caller; both shown callers wrap it in
		/// their own try. Returns the Number of the first device, or an empty string when the user,
		/// the list or its first entry is missing.
		/// </summary>
		public string GetUserDefaultDevice(string guidUser)
		{
			var returnResult = string.Empty;

			var user = CContext.Database.Queryable<CContact>().Where(u => u.Guid == guidUser).FirstOrDefault();

			if (user != null && user.Devices != null && user.Devices.Count > 0 && user.Devices[0] != null)
			{
				returnResult = user.Devices[0].Number;
			}

			return returnResult;
		}

		public string GetActualOutNumber(string guidUser)
		{
			var returnResult = string.Empty;
			try
			{
				// When no active profile is found, reading OutNumber throws; the catch logs it and
				// the empty string is returned, as it is for a blank OutNumber.
				CProfile prof = GetActiveProfile(guidUser);
				if (!string.IsNullOrWhiteSpace(prof.OutNumber))
				{
					returnResult = prof.OutNumber;
				}
			}
			catch (Exception ex)
			{
				CLogger.Error(ex);
			}
			return returnResult;
		}

		public CResult<CProfile> SetOutNumberInProfile(string guidUser, string guidProfile, string outNumber)
		{
			CResult<CProfile> returnResult = new CResult<CProfile>();
			try
			{
				// Ownership is checked by comparing the stored profile's UserGuid with guidUser; a
				// missing profile or one owned by another user gives InvalidProfile.
				CProfile prof = CContext.Database.Queryable<CProfile>().Where(p => p.Guid == guidProfile).FirstOrDefault();
				if (string.IsNullOrEmpty(outNumber))
				{
					returnResult.ErrorMessage = EError.InvalidPasswordFormat.ToString();
				}
				else if (prof == null || prof.UserGuid != guidUser)
				{
					returnResult.ErrorMessage = EError.InvalidProfile.ToString();
				}
				else
				{
					prof.OutNumber = outNumber;
					returnResult = CContext.Database.Save(prof);
				}
				// Turns any error message set above into an exception, so it passes through the
				// catch and is logged.
				returnResult.ThrowIfError();
			}
			catch (Exception ex)
			{
				returnResult.ErrorMessage = ex.Message;
				CLogger.Error(ex);
			}
			return returnResult;
		}

		public CResult DeleteProfile(string guidUser, string guidProfile)
		{
			CResult returnResult = new CResult();
			try
			{
				CProfile prof = CContext.Database.Queryable<CProfile>().Where(p => p.Guid == guidProfile).FirstOrDefault();
				// Deletion needs a profile that exists, is owned by guidUser, and is not the
				// default. The else-if chain names the failed condition, checking existence first,
				// then ownership, then the default flag.
				if (prof != null && prof.UserGuid == guidUser && !prof.IsDefault)
				{
					returnResult = CContext.Database.Delete<CProfile>(new string[] { guidProfile });
				}
				else if (prof == null)
				{
					returnResult.ErrorMessage = EError.InvalidProfile.ToString();
				}
				else if (prof.UserGuid != guidUser)
				{
					returnResult.ErrorMessage = "not_your_profile";
				}
				else if (prof.IsDefault)
				{
					returnResult.ErrorMessage = "cannot_delete_default_profile";
				}
			}
			catch (Exception ex)
			{
				returnResult.ErrorMessage = ex.Message;
				CLogger.Error(ex);
			}
			return returnResult;
		}

		public EError AddRuleToProfile(string guidUser, string guidProfile, string guidRule)
		{
			EError returnResult = EError.NoError;
			CProfile prof = null;
			CResult res;
			try
			{
				// An empty guidProfile targets the active profile, which may create and activate a
				// default one through GetActiveProfile.
				if (string.IsNullOrWhiteSpace(guidProfile))
				{
					prof = GetActiveProfile(guidUser);
				}
				else
				{
					prof = CContext.Database.Queryable<CProfile>().Where(p => p.Guid == guidProfile).FirstOrDefault();
				}

				if (prof == null || prof.UserGuid != guidUser)
				{
					returnResult = EError.InvalidProfile;
				}
				else
				{
					if (prof.RulesGuids == null)
					{
						prof.RulesGuids = new List<string>();
					}
					// A rule already in the list is not added again and nothing is saved; the
					// method still returns NoError.
					if (!prof.RulesGuids.Contains(guidRule))
					{
						prof.RulesGuids.Add(guidRule);
						res = SaveProfile(guidUser, prof);
						if (!string.IsNullOrWhiteSpace(res.ErrorMessage))
						{
							returnResult = EError.Exception;
						}
					}
				}
			}
			catch (Exception ex)
			{
				CLogger.Error(ex);
				returnResult = EError.Exception;
			}

			return returnResult;
		}

		public EError RemoveRuleFromProfile(string guidUser, string guidProfile, string guidRule)
		{
			EError returnResult = EError.NoError;
			CProfile prof = null;
			CResult res;
			try
			{
				// Unlike AddRuleToProfile, an empty guidProfile has no fallback to the active
				// profile.
				prof = CContext.Database.Queryable<CProfile>().Where(p => p.Guid == guidProfile).FirstOrDefault();

				if (prof == null || prof.UserGuid != guidUser)
				{
					returnResult = EError.InvalidProfile;
				}
				else
				{
					if (prof.RulesGuids != null && prof.RulesGuids.Contains(guidRule))
					{
						prof.RulesGuids.Remove(guidRule);
						res = SaveProfile(guidUser, prof);
						if (!string.IsNullOrWhiteSpace(res.ErrorMessage))
						{
							returnResult = EError.Exception;
						}
					}
				}
			}
			catch (Exception ex)
			{
				CLogger.Error(ex);
				returnResult = EError.Exception;
			}

			return returnResult;
		}

		public EError RemoveRuleFromAllProfile(string guidUser, string guidRule)
		{
			EError returnResult = EError.NoError;
			// GetProfiles catches its own errors, so a null here means a failed read and is
			// reported as InvalidProfile; an empty array leaves NoError.
			var profs = this.GetProfiles(guidUser);
			try
			{
				if (profs == null)
				{
					returnResult = EError.InvalidProfile;
				}
				else if (profs != null && profs.Count() > 0)
				{
					var profiles = profs.ToList();
					// Every profile is tried even after a failed save, and a single failure is
					// enough to return EError.Exception.
					profiles.ForEach(p =>
					{
						if (p.RulesGuids != null && p.RulesGuids.Contains(guidRule))
						{
							p.RulesGuids.Remove(guidRule);
							var res = this.SaveProfile(guidUser, p);
							if (!string.IsNullOrWhiteSpace(res.ErrorMessage))
							{
								returnResult = EError.Exception;
							}
						}
					});
				}
			}
			catch (Exception ex)
			{
				CLogger.Error(ex);
				returnResult = EError.Exception;
			}

			return returnResult;
		}

		public EError RemoveRulesFromAllProfile(string guidUser, string[] guidRules)
		{
			EError returnResult = EError.NoError;
			var profs = this.GetProfiles(guidUser);
			try
			{
				if (profs == null)
				{
					returnResult = EError.InvalidProfile;
				}
				else if (profs != null && profs.Count() > 0)
				{
					var profiles = profs.ToList();
					profiles.ForEach(p =>
					{
						// With a non-empty guidRules, each profile that has a rule list is saved,
						// whether or not any guid was removed; a null or empty guidRules saves
						// nothing.
						if (p.RulesGuids != null && guidRules != null && guidRules.Length > 0)
						{
							var rules = guidRules.ToList();
							rules.ForEach(guidRule =>
							{
								if (p.RulesGuids.Contains(guidRule))
								{
									p.RulesGuids.Remove(guidRule);
								}
							});

							var res = this.SaveProfile(guidUser, p);
							if (!string.IsNullOrWhiteSpace(res.ErrorMessage))
							{
								returnResult = EError.Exception;
							}
						}
					});
				}
			}
			catch (Exception ex)
			{
				CLogger.Error(ex);
				returnResult = EError.Exception;
			}

			return returnResult;
		}

		#endregion Profile API

		#region RULES

		public List<CMiniData> SearchForRulesFilter(string guidToken, EGuidType guidType, string search)
		{
			try
			{
				// Initialisation des variables locales
				string guidUser = CContext.Controllers.Tokens.GetUserGuidByToken(guidToken);
				List<CMiniData> results = new List<CMiniData>();

				// Builds guid and label pairs for the chosen type: Directory lists the directories
				// the user is authorized for, and ContactsList lists the lists the user owns. Any
				// other type leaves the list empty.
				switch (guidType)
				{
					case EGuidType.Directory:
						var guidsDirectories = CContext.Controllers.Authorizations.GetAuthorizedSomethingsGuidsByUser(guidUser, EGuidType.Directory);
						results = CContext.Database.Queryable<CDirectory>()
							.Where(d => guidsDirectories.Contains(d.Guid))
							.Select(d => new CMiniData
							{
								Guid = d.Guid,
								Label = d.Name,
								Type = EGuidType.Directory
							}).ToList();
						break;

					case EGuidType.ContactsList:
						results = CContext.Database.Queryable<CContactsList>()
							.Where(cl => cl.OwnerGuid == guidUser)
							.Select(cl => new CMiniData
							{
								Guid = cl.Guid,
								Label = cl.Name,
								Type = EGuidType.ContactsList
							}).ToList();
						break;
				}
			
				if (!string.IsNullOrWhiteSpace(search))
				{
					// Both sides pass through replaceSpecialCharacters, making this a case- and
					// accent-insensitive substring match. For example, the label "Équipe Nord"
					// becomes "equipe nord" and the search "EQU" becomes "equ", so the entry is
					// kept.
					results.RemoveAll(md => !(replaceSpecialCharacters(md.Label)).Contains(replaceSpecialCharacters(search)));
				}
				return results;
			}
			catch (Exception ex)
			{
				CLogger.Error(ex);
				return null;
			}
		}

		/// <summary>
		/// Lowercases first, so only lowercase accented letters need mapping, then folds each
		/// listed letter to a plain one. æ, œ and ß expand to two letters, so the string length can
		/// change. Null is returned unchanged.
		/// </summary>
		private string replaceSpecialCharacters(string input)
		{
			if (input != null)
			{
				input = input.ToLower();
				input = input.Replace("à", "a");
				input = input.Replace("ä", "a");
				input = input.Replace("â", "a");
				input = input.Replace("å", "a");
				input = input.Replace("ã", "a");
				input = input.Replace("ā", "a");
				input = input.Replace("ă", "a");
				input = input.Replace("é", "e");
				input = input.Replace("è", "e");
				input = input.Replace("ê", "e");
				input = input.Replace("ë", "e");
				input = input.Replace("î", "i");
				input = input.Replace("ï", "i");
				input = input.Replace("ì", "i");
				input = input.Replace("í", "i");
				input = input.Replace("ĩ", "i");
				input = input.Replace("ô", "o");
				input = input.Replace("ö", "o");
				input = input.Replace("ò", "o");
				input = input.Replace("ó", "o");
				input = input.Replace("õ", "o");
				input = input.Replace("û", "u");
				input = input.Replace("ú", "u");
				input = input.Replace("ù", "u");
				input = input.Replace("ü", "u");
				input = input.Replace("µ", "u");
				input = input.Replace("ý", "y");
				input = input.Replace("ÿ", "y");
				input = input.Replace("æ", "ae");
				input = input.Replace("œ", "oe");
				input = input.Replace("ñ", "n");
				input = input.Replace("ß", "ss");
				input = input.Replace("ç", "c");
			}
			return input;
		}

		#endregion RULES

		#region ALERTER API

		public string GetAlerterContent(string guidToken)
		{
			try
			{
				string platorm = null;

				string useruid = CContext.Controllers.Tokens.GetUserGuidByToken(guidToken);

				// The layout file name comes from the AlerterXml parameter in scope TWS-ALT,
				// defaulting to MiniFicheBasic.xml, and is looked up under ConfigPath/TWS_Alerter;
				// a missing file returns null.
				string getAlerterxml = CContext.Controllers.Parameters.GetValue("AlerterXml", "MiniFicheBasic.xml", useruid, "TWS-ALT");
				string alerterXmlLayoutFilePath = CContext.ConfigPath + Path.DirectorySeparatorChar + "TWS_Alerter" + Path.DirectorySeparatorChar + getAlerterxml;

				if (File.Exists(alerterXmlLayoutFilePath))
				{
					platorm = File.ReadAllText(alerterXmlLayoutFilePath, Encoding.UTF8);
				}

				return platorm;
			}
			catch (Exception ex)
			{
				CLogger.Error(ex);
				return null;
			}
		}

		#endregion ALERTER API

		#region USER PHONES

		public List<CUserPhone> GetUserPhones(string guidToken)
		{
			try
			{
				var guidUser = CContext.Controllers.Tokens.GetUserGuidByToken(guidToken);
				// Returns only phones whose UserGuid is the token's user, or null after a logged
				// error.
				var result = CContext.Database.Queryable<CUserPhone>()
				.Where(up => up.UserGuid == guidUser).ToList();
				return result;
			}
			catch (Exception ex)
			{
				CLogger.Error(ex);
				return null;
			}
		}

		public CResult<CUserPhone> SaveUserPhone(string guidToken, CUserPhone userPhone)
		{
			var result = new CResult<CUserPhone>();
			try
			{
				string guidUser = CContext.Controllers.Tokens.GetUserGuidByToken(guidToken);
				// Any UserGuid sent by the caller is overwritten with the token's user before
				// saving.
				userPhone.UserGuid = guidUser;

				result = CContext.Database.Save(userPhone);

				return result;
			}
			catch (Exception ex)
			{
				CLogger.Error(ex);
				result.ErrorMessage = ex.Message;
			}
			return result;
		}

		public CResult DeleteUserPhone(string guidToken, string guidUserPhone)
		{
			CResult result = new CResult();
			try
			{
				string guidUser = CContext.Controllers.Tokens.GetUserGuidByToken(guidToken);
				// The lookup matches on both guid and owner, so an unknown guid and another user's
				// phone both give not_your_phone.
				var userPhone = CContext.Database.Queryable<CUserPhone>()
					.Where(up => up.Guid == guidUserPhone && up.UserGuid == guidUser)
					.FirstOrDefault();

				if (userPhone != null)
				{
					result = CContext.Database.Delete<CUserPhone>(new string[] { guidUserPhone });
				}
				else
				{
					result.ErrorMessage = "not_your_phone";
				}
			}
			catch (Exception ex)
			{
				result.ErrorMessage = ex.Message;
				CLogger.Error(ex);
			}
			return result;
		}

		#endregion USER PHONES

		#region USER PRESENCE

		public CUserPresence[] GetUserPresences(string guidUser)
		{
			try
			{
				// Presence records are read by user guid directly; the save and delete methods
				// below pass their records and guids to the database as given.
				return CContext.Database.Queryable<CUserPresence>().Where(up => up.UserGuid == guidUser).ToArray();
			}
			catch (Exception ex)
			{
				CLogger.Error(ex);
				return null;
			}
		}

		public CResult<CUserPresence> SaveUserPresence(CUserPresence userPresence)
		{
			CResult<CUserPresence> result = new CResult<CUserPresence>();

			try
			{
				result = CContext.Database.Save(userPresence);
			}
			catch (Exception ex)
			{
				CLogger.Error(ex);
				result.ErrorMessage = ex.Message;
			}

			return result;
		}

		public CResult DeleteUserPresences(string[] guidsUserPresences)
		{
			CResult result = new CResult();
			try
			{
				result = CContext.Database.Delete<CUserPresence>(guidsUserPresences);
			}
			catch (Exception ex)
			{
				CLogger.Error(ex);
				result.ErrorMessage = ex.Message;
			}
			return result;
		}

		#endregion USER PRESENCE

		#region FILE

		public CResult StoreFile(string guid, string filePath)
		{
			var result = new CResult();
			try
			{
				// Storage and lookup are handed to CContext.FilesStore; only thrown exceptions are
				// converted into ErrorMessage here.
				result = CContext.FilesStore.Store(guid, filePath);
			}
			catch (Exception ex)
			{
				result.ErrorMessage = ex.Message;
				CLogger.Error(ex);
			}
			return result;
		}

		public CResult<string> GetFile(string guid)
		{
			var result = new CResult<string>();
			try
			{
				result = CContext.FilesStore.Get(guid);
			}
			catch (Exception ex)
			{
				result.ErrorMessage = ex.Message;
				CLogger.Error(ex);
			}
			return result;
		}

		#endregion FILE

		#region Pbx

		public CResult<CDevicePbxLink> GetDevicePbxLink(string guidToken)
		{
			var returnResult = new CResult<CDevicePbxLink>();
			try
			{
				// The guards run in order, and each one returns early with a code: token_null,
				// user_null, device_null, then pbxlink_error. Only the user's first device is
				// considered.
				if(string.IsNullOrEmpty(guidToken))
				{
					returnResult.ErrorMessage = "token_null";	
				}
				if (!returnResult.Ok)
				{
					return returnResult;
				}

				CContact userdb = CContext.Controllers.Tokens.GetUserByToken(guidToken);
				if (userdb == null)
				{
					returnResult.ErrorMessage = "user_null";
					return returnResult;
				}

				if (userdb.Devices == null || userdb.Devices.Count == 0 || userdb.Devices[0] == null)
				{
					returnResult.ErrorMessage = "device_null";
					return returnResult;
				}

				var pbxlinks = CContext.Services.Admin(userdb.DomainGuid).TWS_GetPbxLinksByDomain(userdb.DomainGuid).ToList();
				if (pbxlinks == null || pbxlinks.Count < 1 || pbxlinks[0] == null)
				{
					returnResult.ErrorMessage = "pbxlink_error";
					return returnResult;
				}
				else
				{
					// Just an extra security
					if (string.IsNullOrEmpty(userdb.Devices[0].PbxLinkGuid))
					{
						// This assignment changes only the in-memory contact; nothing is saved
						// here.
						userdb.Devices[0].PbxLinkGuid = pbxlinks[0].Guid;
					}

					// Returns the first link whose Guid matches the device's PbxLinkGuid. For
					// example, with links A and B and an empty device link, the device takes A and
					// A's Ip and Port are returned. If the device names a link that is not in the
					// list, Result stays null and no error is set.
					foreach (CPbxLink pbxlink in pbxlinks)
					{
						if (pbxlink != null && pbxlink.Guid == userdb.Devices[0].PbxLinkGuid)
						{
							returnResult.Result = new CDevicePbxLink();
							returnResult.Result.Number = userdb.Devices[0].Number;
							returnResult.Result.Password = userdb.Devices[0].Pass;
							returnResult.Result.PbxIp = pbxlink.Ip;
							returnResult.Result.PbxPort = pbxlink.Port;
							returnResult.Result.PbxDomainGuid = pbxlink.DomainGuid;
							returnResult.Result.PbxGuid = pbxlink.Guid;
							return returnResult;
						}
					}
				}
			}
			catch (Exception ex)
			{
				CLogger.Error(ex);
				returnResult.ErrorMessage = ex.Message;
			}

			return returnResult;
		}

		#endregion Pbx
	}
}
