/*
 * Static holder of the settings, database, file store, services and controllers that the back end
 * reaches. Initialize must run before any of them is used, since each property stays null until
 * then.
 */
namespace TWS_Context
{
	using System;
	using System.IO;
	using LiteDB;
	using Microsoft.Extensions.Configuration;
	using TWS_Database;

	public static class CContext
	{
		public static IConfiguration Settings { get; private set; }
		public static string ConfigPath { get; private set; }
		public static CDatabase Database { get; private set; }
		public static CFilesStore FilesStore { get; private set; }
		public static CServices Services { get; private set; }
		public static CControllers Controllers { get; private set; }

		public static void Initialize(IConfiguration settings)
		{
			Settings = settings;
			ConfigPath = Path.Combine(AppContext.BaseDirectory, settings["ConfigPath"]);
			// Creates the folder of the connection string's Filename before LiteDB opens that
			// file.
			Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(new ConnectionString(settings["Database"]).Filename)));
			Database = new CDatabase(settings["Database"]);
			FilesStore = new CFilesStore(settings["FilesStore"]);
			Services = new CServices();
			Controllers = new CControllers();
		}
	}
}
