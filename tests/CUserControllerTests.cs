/*
 * Exercises the IUserController operations against the shared test database that CTestContext sets
 * up, reaching the controller through CContext.Controllers.User as the web route does. Tests share
 * that one database, so each builds its own users with fresh guids and keys its assertions on
 * them. Many assertions read stored state back through the database, checking what a call
 * persisted and not only what it answered.
 */
namespace TWS_Tests
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;
	using TWS_Constants;
	using TWS_Context;
	using TWS_Database;
	using TWS_Database.Artifacts;
	using TWS_Interfaces;
	using Xunit;

	public class CUserControllerTests
	{
		/// <summary>
		/// CContext is filled by CTestContext's static constructor, so each test touches
		/// CTestContext before it uses these properties.
		/// </summary>
		private static IUserController User => CContext.Controllers.User;
		private static CDatabase Database => CContext.Database;

		/// <summary>
		/// Saves a separate person contact and points the user's PersonGuid at it, the link that
		/// Get and GetProfile follow to answer the person.
		/// </summary>
		private static CContact SavePerson(CContact user, string firstname)
		{
			var person = Database.Save(new CContact { Firstname = firstname }).Result;
			user.PersonGuid = person.Guid;
			Database.Save(user);
			return person;
		}

		/// <summary>
		/// Reads a profile straight from storage, bypassing the controller, to check what was
		/// persisted.
		/// </summary>
		private static CProfile Profile(string guid)
		{
			return Database.Queryable<CProfile>().Where(p => p.Guid == guid).FirstOrDefault();
		}

		[Fact]
		public void GetProfileFillsEveryPartFromTheStoredData()
		{
			var (user, token) = CTestContext.NewUser();
			SavePerson(user, "Ada");
			var queue = Database.Save(new CPhoneQueue()).Result;
			// A second queue that has no authorization must stay out of PhoneQueues.
			Database.Save(new CPhoneQueue());
			Database.Save(new CAuthorization { UserGuid = user.Guid, SomethingGuid = queue.Guid, Type = EGuidType.PhoneQueue });
			Database.Save(new CAuthorization { UserGuid = user.Guid, SomethingGuid = "TWS-CAL", Type = EGuidType.Application });
			// An authorized application guid that is not one of the known applications is filtered
			// out, leaving only TWS-CAL.
			Database.Save(new CAuthorization { UserGuid = user.Guid, SomethingGuid = "unknown", Type = EGuidType.Application });
			Database.Save(new CParameter { UserGuid = user.Guid, Name = "Theme", Value = "dark" });
			var friend = Database.Save(new CContact { Firstname = "Bob" }).Result;
			Database.Save(new CContactsList { OwnerGuid = user.Guid, Name = "Friends", ContactsGuids = new List<string> { friend.Guid } });
			Database.Save(new CCollaborationInfos { UserGuid = user.Guid, Username = "ada" });
			// PbxType comes from the PBX link of the user's domain.
			Database.Save(new CPbxLink { DomainGuid = user.DomainGuid, PbxType = "Asterisk" });
			Database.Save(new CUserPresence { UserGuid = user.Guid, Label = "Away" });
			Database.Save(new CProfile { UserGuid = user.Guid, Name = "Work" });

			var profile = User.GetProfile(token);

			Assert.Equal("Ada", profile.User.Firstname);
			Assert.Equal(queue.Guid, Assert.Single(profile.PhoneQueues).Guid);
			Assert.Equal("dark", Assert.Single(profile.Parameters).Value);
			Assert.Equal("Friends", Assert.Single(profile.ContactsLists).Name);
			Assert.Equal("Bob", Assert.Single(profile.People).Firstname);
			Assert.Equal("Work", Assert.Single(profile.Profiles).Name);
			Assert.Single(profile.CollaborationGuids);
			Assert.Equal("Asterisk", profile.PbxType);
			Assert.Equal(new[] { "TWS-CAL" }, profile.AuthorizedApplications);
			Assert.Equal("Away", Assert.Single(profile.UserPresences).Label);
		}

		[Fact]
		public void GetAnswersTheUsersPerson()
		{
			var (user, token) = CTestContext.NewUser();
			var person = SavePerson(user, "Ada");

			// Get answers the linked person contact, not the user contact; an unknown token gives
			// null.
			Assert.Equal(person.Guid, User.Get(token).Guid);
			Assert.Null(User.Get("unknown"));
		}

		[Theory]
		[InlineData("ApplicationPages", "TWS-CAL", "TWS_Application", "ApplicationPages.xml")]
		[InlineData("AlerterXml", "TWS-ALT", "TWS_Alerter", "MiniFicheBasic.xml")]
		public void ConfigFilesAreTheShippedOnesUnlessAParameterNamesAnother(string name, string application, string folder, string shipped)
		{
			var (user, token) = CTestContext.NewUser();
			// Picks the reader under test from the parameter name in the data row.
			Func<string> read = name == "AlerterXml" ? () => User.GetAlerterContent(token) : () => User.GetMyApplicationPages(token);

			// With no parameter stored, the answer is the shipped file from that application's
			// folder under ConfigPath.
			Assert.Equal(File.ReadAllText(Path.Combine(CContext.ConfigPath, folder, shipped)), read());

			// A parameter whose Value names another file in the same folder switches the answer to
			// that file; naming the file after the user guid makes it new to the folder.
			File.WriteAllText(Path.Combine(CContext.ConfigPath, folder, user.Guid + ".xml"), "<Own />");
			Database.Save(new CParameter { UserGuid = user.Guid, ApplicationGuid = application, Name = name, Value = user.Guid + ".xml" });
			Assert.Equal("<Own />", read());
		}

		[Fact]
		public void SetCultureStoresIt()
		{
			var (user, token) = CTestContext.NewUser();

			// Checks the stored contact as well as the Ok flag.
			Assert.True(User.SetCulture(token, "fr-FR").Ok);
			Assert.Equal("fr-FR", CTestContext.Load(user.Guid).UserInfos.Culture);
		}

		[Fact]
		public void SetPasswordStoresIt()
		{
			var (user, _) = CTestContext.NewUser();

			Assert.True(User.SetPassword(user.Guid, "secret").Ok);
			Assert.Equal("secret", CTestContext.Load(user.Guid).UserInfos.Password);
		}

		[Fact]
		public void SetVoiceMailPasswordTakesZeroTo9999Only()
		{
			var (user, _) = CTestContext.NewUser();

			Assert.True(User.SetVoiceMailPassword(user.Guid, "0042").Ok);
			// Five digits fail with InvalidPasswordFormat, and the earlier four-digit value with
			// its leading zero stays stored as text.
			Assert.Equal("InvalidPasswordFormat", User.SetVoiceMailPassword(user.Guid, "12345").ErrorMessage);
			Assert.Equal("0042", CTestContext.Load(user.Guid).UserInfos.VoiceMailPassword);
		}

		[Fact]
		public void SetDevicePasswordStoresItOnThatDevice()
		{
			var (user, _) = CTestContext.NewUser();

			// Targets the device by its number; NewUser's only device is 1001, held at index 0.
			Assert.True(User.SetDevicePassword(user.Guid, "1001", "new").Ok);
			Assert.Equal("new", CTestContext.Load(user.Guid).Devices[0].Pass);
		}

		[Theory]
		[InlineData(true)]
		[InlineData(false)]
		public void GenerateNewPasswordMailsANewPassword(bool usernameIsEmail)
		{
			var address = Guid.NewGuid() + "@example.com";
			// With true the username is itself the mail address; with false it is a random guid
			// and the address exists only in Emails. Either way, the same address must be
			// reported.
			var (user, _) = CTestContext.NewUser(usernameIsEmail ? address : null);
			user.UserInfos.Password = "old";
			user.Emails = new List<CEmail> { new CEmail { Value = address } };
			Database.Save(user);

			var result = User.GenerateNewPassword(user.UserInfos.Username);

			Assert.True(result.Ok);
			Assert.Equal(address, result.InfoMessage);
			var password = CTestContext.Load(user.Guid).UserInfos.Password;
			Assert.Equal(8, password.Length);
			// Mails land as files in the test pickup folder; the one naming this run's random
			// address is singled out and must quote the stored password.
			var mail = Directory.GetFiles(CTestContext.Folder + "/mails").Select(File.ReadAllText).Single(m => m.Contains(address));
			Assert.Contains("Your new password is: " + password, mail);
		}

		[Fact]
		public void GenerateNewPasswordRefusesWhatItCannotMail()
		{
			var (noEmail, _) = CTestContext.NewUser();
			// Two users with the same username make the lookup ambiguous.
			CTestContext.NewUser("twin");
			CTestContext.NewUser("twin");

			// A username made only of whitespace counts as empty.
			Assert.Equal("User_Empty", User.GenerateNewPassword(" ").ErrorMessage);
			Assert.Equal("No_Result", User.GenerateNewPassword("nobody").ErrorMessage);
			// NewUser adds no Emails, so this user has nowhere to be mailed.
			Assert.Equal("No_Email_Found", User.GenerateNewPassword(noEmail.UserInfos.Username).ErrorMessage);
			Assert.Equal("Too_Many_Results", User.GenerateNewPassword("twin").ErrorMessage);
		}

		[Fact]
		public void SetCollaborationInfosAddsReplacesPerServerTypeAndDeletes()
		{
			var (_, token) = CTestContext.NewUser();

			User.SetCollaborationInfos(token, new CCollaborationInfos { ServerType = EServerType.Exchange, Username = "a" });
			// A second Exchange entry replaces the first instead of adding one, and the Google
			// entry is kept beside it.
			User.SetCollaborationInfos(token, new CCollaborationInfos { ServerType = EServerType.Exchange, Username = "b" });
			User.SetCollaborationInfos(token, new CCollaborationInfos { ServerType = EServerType.Google, Username = "c" });
			Assert.Equal(new[] { "b", "c" }, User.GetCollaborationInfos(token).Select(c => c.Username).OrderBy(u => u));

			// An entry with only ServerType set deletes that server type's entry.
			User.SetCollaborationInfos(token, new CCollaborationInfos { ServerType = EServerType.Exchange });
			Assert.Equal(EServerType.Google, Assert.Single(User.GetCollaborationInfos(token)).ServerType);
		}

		[Fact]
		public void DeleteProfileRefusesTheDefaultAndAnotherUsersProfile()
		{
			var (user, _) = CTestContext.NewUser();
			var (other, _) = CTestContext.NewUser();
			var saved = User.SaveProfile(user.Guid, new CProfile { Name = "Work" }).Result;
			var theirs = User.SaveProfile(other.Guid, new CProfile { Name = "Theirs" }).Result;
			var defaultProfile = User.CreateDefaultProfile(user.Guid);

			// The listing covers only this user's two profiles, not the other user's.
			Assert.Equal(2, User.GetProfiles(user.Guid).Length);
			Assert.Equal("cannot_delete_default_profile", User.DeleteProfile(user.Guid, defaultProfile.Guid).ErrorMessage);
			Assert.Equal("not_your_profile", User.DeleteProfile(user.Guid, theirs.Guid).ErrorMessage);
			// Saving another user's profile under this user is refused with the same code.
			Assert.Equal("not_your_profile", User.SaveProfile(user.Guid, theirs).ErrorMessage);
			Assert.True(User.DeleteProfile(user.Guid, saved.Guid).Ok);
			// Only the default profile remains after the deletion.
			Assert.Equal(defaultProfile.Guid, Assert.Single(User.GetProfiles(user.Guid)).Guid);
		}

		[Fact]
		public void TheDefaultProfileIsCreatedActiveUntilAnotherIsSet()
		{
			var (user, _) = CTestContext.NewUser();

			// The first call creates the default profile, answering on the user's first device,
			// and it stays active while no other profile is set.
			var defaultProfile = User.GetDefaultProfile(user.Guid);
			Assert.Equal("1001", defaultProfile.AnswerNumber);
			Assert.Equal(defaultProfile.Guid, User.GetActiveProfile(user.Guid).Guid);

			var other = User.SaveProfile(user.Guid, new CProfile { Name = "Other" }).Result;
			Assert.Equal(other.Guid, User.SetActiveProfile(user.Guid, other.Guid).Result.Guid);
			// Setting a profile active stores its guid in UserInfos.ActiveProfileGuid of the user
			// contact.
			Assert.Equal(other.Guid, CTestContext.Load(user.Guid).UserInfos.ActiveProfileGuid);
			Assert.Equal(other.Guid, User.GetActiveProfile(user.Guid).Guid);
			Assert.Equal(defaultProfile.Guid, User.GetDefaultProfile(user.Guid).Guid);
			var (stranger, _) = CTestContext.NewUser();
			// A profile of another user cannot be made active, so Result is null.
			Assert.Null(User.SetActiveProfile(stranger.Guid, other.Guid).Result);
		}

		[Fact]
		public void OutNumbersAreSetReadAndChanged()
		{
			var (user, _) = CTestContext.NewUser();
			var active = User.GetActiveProfile(user.Guid);
			var other = User.SaveProfile(user.Guid, new CProfile { OutNumber = "1001" }).Result;

			// An empty number is refused with InvalidPasswordFormat; an unknown profile, or a user
			// who does not own it, gives InvalidProfile.
			Assert.Equal("InvalidPasswordFormat", User.SetOutNumberInProfile(user.Guid, active.Guid, "").ErrorMessage);
			Assert.Equal("InvalidProfile", User.SetOutNumberInProfile(user.Guid, "unknown", "2002").ErrorMessage);
			Assert.Equal("InvalidProfile", User.SetOutNumberInProfile("stranger", active.Guid, "2002").ErrorMessage);
			Assert.Equal("1001", User.GetActualOutNumber(user.Guid));
			Assert.True(User.SetOutNumberInProfile(user.Guid, active.Guid, "2002").Ok);
			Assert.Equal("2002", User.GetActualOutNumber(user.Guid));

			// ChangeProfilesOutNumber rewrites the profiles whose OutNumber equals numberFrom. The
			// active profile now holds 2002, so the actual number stays 2002.
			Assert.True(User.ChangeProfilesOutNumber(user.Guid, "1001", "3003").Ok);
			Assert.Equal("3003", Profile(other.Guid).OutNumber);
			Assert.Equal("2002", User.GetActualOutNumber(user.Guid));
		}

		[Fact]
		public void CreateVMProfileHoldsTheStoredVoiceMailRule()
		{
			var (user, _) = CTestContext.NewUser();

			User.CreateVMProfile(user.Guid);

			// The voice mail profile is the user's only profile and is not marked default, so no
			// default profile was created on the way.
			var profile = Assert.Single(User.GetProfiles(user.Guid));
			Assert.Equal(("[VMProfile]", "1001", false), (profile.Name, profile.AnswerNumber, profile.IsDefault));
			var guidRule = Assert.Single(profile.RulesGuids);
			var rule = Database.Queryable<CRule>().Where(r => r.Guid == guidRule).FirstOrDefault();
			// Its single rule is stored for the user and the user's domain.
			Assert.Equal((user.Guid, user.DomainGuid), (rule.UserGuid, rule.DomainGuid));
		}

		[Fact]
		public void RulesAreAddedToAndRemovedFromProfiles()
		{
			var (user, _) = CTestContext.NewUser();
			// Reading the active profile first makes one exist for the empty-guid calls below.
			var active = User.GetActiveProfile(user.Guid);
			var other = User.SaveProfile(user.Guid, new CProfile()).Result;

			Assert.Equal(EError.InvalidProfile, User.AddRuleToProfile(user.Guid, "unknown", "r1"));
			Assert.Equal(EError.InvalidProfile, User.AddRuleToProfile("stranger", other.Guid, "r1"));
			foreach (var rule in new[] { "r1", "r2", "r3" })
			{
				// An empty profile guid adds to the active profile, so both profiles get r1, r2
				// and r3 in call order.
				User.AddRuleToProfile(user.Guid, "", rule);
				User.AddRuleToProfile(user.Guid, other.Guid, rule);
			}
			Assert.Equal(new[] { "r1", "r2", "r3" }, Profile(active.Guid).RulesGuids);

			Assert.Equal(EError.InvalidProfile, User.RemoveRuleFromProfile("stranger", other.Guid, "r1"));
			// Removal keeps the order of the remaining rules.
			Assert.Equal(EError.NoError, User.RemoveRuleFromProfile(user.Guid, other.Guid, "r1"));
			Assert.Equal(new[] { "r2", "r3" }, Profile(other.Guid).RulesGuids);
			User.RemoveRuleFromAllProfile(user.Guid, "r2");
			// The all-profile removals clear both profiles, whether given one rule guid or several
			// at a time.
			User.RemoveRulesFromAllProfile(user.Guid, new[] { "r1", "r3" });
			Assert.Empty(Profile(active.Guid).RulesGuids);
			Assert.Empty(Profile(other.Guid).RulesGuids);
		}

		[Fact]
		public void SearchForRulesFilterFindsAuthorizedDirectoriesAndOwnListsWithoutAccents()
		{
			var (user, token) = CTestContext.NewUser();
			var directory = Database.Save(new CDirectory { Name = "Ève" }).Result;
			// An unauthorized directory with the same unaccented name must not be found.
			Database.Save(new CDirectory { Name = "Eve" });
			Database.Save(new CAuthorization { UserGuid = user.Guid, SomethingGuid = directory.Guid, Type = EGuidType.Directory });
			var list = Database.Save(new CContactsList { OwnerGuid = user.Guid, Name = "Équipe" }).Result;
			Database.Save(new CContactsList { OwnerGuid = user.Guid, Name = "Amis" });

			// The match ignores case and accents: a lowercase, unaccented search finds the
			// accented name.
			Assert.Equal(directory.Guid, Assert.Single(User.SearchForRulesFilter(token, EGuidType.Directory, "eve")).Guid);
			// Lists need no authorization; the user's own lists are searched, and the hit keeps
			// the stored label with its accent.
			var found = Assert.Single(User.SearchForRulesFilter(token, EGuidType.ContactsList, "EQU"));
			Assert.Equal((list.Guid, "Équipe", EGuidType.ContactsList), (found.Guid, found.Label, found.Type));
		}

		[Fact]
		public void GetAdminTLKUserTokenIsTheTokenOfTheUserWithDevice0000()
		{
			// The token is looked up across the whole database, so this relies on being the only
			// test that gives a user device 0000.
			var (admin, token) = CTestContext.NewUser();
			admin.Devices.Add(new CDevice { Number = "0000" });
			Database.Save(admin);

			Assert.Equal(token, User.GetAdminTLKUserToken());
		}

		[Fact]
		public void GetUserDefaultDeviceIsTheFirstDevice()
		{
			var (user, _) = CTestContext.NewUser();

			Assert.Equal("1001", User.GetUserDefaultDevice(user.Guid));
			// An unknown user gives an empty string, not null.
			Assert.Equal("", User.GetUserDefaultDevice("unknown"));
		}

		[Fact]
		public void UserPhonesAreSavedListedAndDeletedByTheirOwnerOnly()
		{
			var (_, token) = CTestContext.NewUser();
			var (_, otherToken) = CTestContext.NewUser();
			// The phone is owned through the token's user, while UserGuid is left unset here.
			var phone = User.SaveUserPhone(token, new CUserPhone { Number = "0601" }).Result;

			Assert.Equal("0601", Assert.Single(User.GetUserPhones(token)).Number);
			// Deletion checks ownership through the token: another user's token fails with
			// not_your_phone, and the phone stays for its owner to delete.
			Assert.Equal("not_your_phone", User.DeleteUserPhone(otherToken, phone.Guid).ErrorMessage);
			Assert.True(User.DeleteUserPhone(token, phone.Guid).Ok);
			Assert.Empty(User.GetUserPhones(token));
		}

		[Fact]
		public void UserPresencesAreSavedListedAndDeleted()
		{
			var (user, _) = CTestContext.NewUser();
			var presence = User.SaveUserPresence(new CUserPresence { UserGuid = user.Guid, Label = "Lunch" }).Result;

			Assert.Equal("Lunch", Assert.Single(User.GetUserPresences(user.Guid)).Label);
			// Deletion takes an array of guids and needs no user.
			Assert.True(User.DeleteUserPresences(new[] { presence.Guid }).Ok);
			Assert.Empty(User.GetUserPresences(user.Guid));
		}

		[Fact]
		public void GetFileGivesTheStoredCopy()
		{
			var source = Path.Combine(CTestContext.Folder, "source.txt");
			File.WriteAllText(source, "content");
			var guid = Guid.NewGuid().ToString();

			Assert.True(User.StoreFile(guid, source).Ok);
			// Deleting the source shows that GetFile answers the copy inside the store, not the
			// original path.
			File.Delete(source);
			Assert.Equal("content", File.ReadAllText(User.GetFile(guid).Result));
			// An unknown guid gives the file_not_found error and no path.
			Assert.Equal("file_not_found", User.GetFile("unknown").ErrorMessage);
		}

		[Fact]
		public void GetDevicePbxLinkJoinsTheFirstDeviceToItsPbxLink()
		{
			var (user, token) = CTestContext.NewUser();
			// A first link in the same domain, one the device does not name, must be passed over.
			Database.Save(new CPbxLink { DomainGuid = user.DomainGuid, Ip = "10.0.0.1" });
			var link = Database.Save(new CPbxLink { DomainGuid = user.DomainGuid, Ip = "10.0.0.2", Port = 5060 }).Result;
			user.Devices[0].PbxLinkGuid = link.Guid;
			Database.Save(user);
			var (alone, aloneToken) = CTestContext.NewUser();
			var only = Database.Save(new CPbxLink { DomainGuid = alone.DomainGuid }).Result;

			var device = User.GetDevicePbxLink(token).Result;
			// The device's Pass becomes Password, and the named link supplies the address, port,
			// domain and guid.
			Assert.Equal(("1001", "old", "10.0.0.2", 5060, user.DomainGuid, link.Guid), (device.Number, device.Password, device.PbxIp, device.PbxPort, device.PbxDomainGuid, device.PbxGuid));
			// A device without a PbxLinkGuid falls back to a link of the user's domain, here its
			// only one.
			Assert.Equal(only.Guid, User.GetDevicePbxLink(aloneToken).Result.PbxGuid);
			// An empty token gives token_null and an unknown one user_null, and below, a user with
			// no devices gives device_null.
			Assert.Equal("token_null", User.GetDevicePbxLink("").ErrorMessage);
			Assert.Equal("user_null", User.GetDevicePbxLink("unknown").ErrorMessage);
			user.Devices.Clear();
			Database.Save(user);
			Assert.Equal("device_null", User.GetDevicePbxLink(token).ErrorMessage);
		}
	}
}
