/*
 * Copies files into one folder under their guid as the file name, and answers the stored path for
 * a guid. The constructor makes the folder path absolute and creates the folder.
 */
namespace TWS_Context
{
	using System.IO;
	using TWS_Database;

	/// <summary>
	/// The stored files, each under its guid in one folder
	/// </summary>
	public class CFilesStore
	{
		private readonly string _folder;

		public CFilesStore(string folder)
		{
			_folder = Path.GetFullPath(folder);
			Directory.CreateDirectory(_folder);
		}

		public CResult Store(string guid, string filePath)
		{
			// Overwrites any file already stored under the same guid.
			File.Copy(filePath, Path.Combine(_folder, guid), true);
			return new CResult();
		}

		public CResult<string> Get(string guid)
		{
			var result = new CResult<string>();
			var path = Path.Combine(_folder, guid);
			if (File.Exists(path))
			{
				result.Result = path;
			}
			else
			{
				result.ErrorMessage = "file_not_found";
			}
			return result;
		}
	}
}
