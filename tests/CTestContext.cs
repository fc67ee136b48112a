namespace TWS_Tests
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using Microsoft.Extensions.Configuration;
	using TWS_Context;
	using TWS_Database.Artifacts;

	/// <summary>
	/// CContext initialized once, as the start does, with the shipped settings over a temporary data folder
	/// </summary>
	public static class CTestContext
	{
		public static readonly string Folder = Path.Combine(Path.GetTempPath(), "tws-tests-" + Guid.NewGuid());
		public static readonly Dictionary<string, string> DataSettings = new Dictionary<string, string>
		{
			["Database"] = $"Filename={Folder}/tws.db;Connection=shared",
			["FilesStore"] = Folder + "/files",
			["Smtp:PickupDirectory"] = Folder + "/mails",
		};

		static CTestContext()
		{
			CContext.Initialize(new ConfigurationBuilder()
				.AddJsonFile(Path.Combine(AppContext.BaseDirectory, "appsettings.json"))
				.AddInMemoryCollection(DataSettings)
				.Build());
		}

		/// <summary>
		/// Saves a user with the device 1001 and a token for it
		/// </summary>
		public static (CContact User, string Token) NewUser(string username = null)
		{
			var user = new CContact
			{
				IsUser = true,
				DomainGuid = Guid.NewGuid().ToString(),
				UserInfos = new CUserInfos { Username = username ?? Guid.NewGuid().ToString() },
				Devices = new List<CDevice> { new CDevice { Number = "1001", Pass = "old" } },
			};
			CContext.Database.Save(user);
			var token = CContext.Database.Save(new CToken { UserGuid = user.Guid }).Result;
			return (user, token.Guid);
		}

		public static CContact Load(string guid)
		{
			return CContext.Database.Queryable<CContact>().Where(c => c.Guid == guid).FirstOrDefault();
		}
	}
}
