/*
 * Wraps one LiteDatabase with a collection per artifact class, named after the class, and stores
 * enums as integers. Save gives an artifact without a Guid a new one on the caller's object, then
 * upserts, so one call inserts or replaces by Guid. Write failures are logged and returned as
 * CResult errors.
 */
namespace TWS_Database
{
	using System;
	using System.Linq;
	using LiteDB;
	using TWS_Database.Artifacts;
	using TWS_Logger;

	/// <summary>
	/// The LiteDB database: a collection per artifact class, named after it
	/// </summary>
	public class CDatabase
	{
		private readonly LiteDatabase _database;

		public CDatabase(string connectionString)
		{
			_database = new LiteDatabase(connectionString, new BsonMapper { EnumAsInteger = true });
		}

		public ILiteQueryable<T> Queryable<T>() where T : CArtifact
		{
			return Collection<T>().Query();
		}

		public CResult<T> Save<T>(T artifact) where T : CArtifact
		{
			var result = new CResult<T>();
			try
			{
				if (string.IsNullOrEmpty(artifact.Guid))
				{
					artifact.Guid = Guid.NewGuid().ToString();
				}
				Collection<T>().Upsert(artifact);
				result.Result = artifact;
			}
			catch (Exception ex)
			{
				CLogger.Error(ex);
				result.ErrorMessage = ex.Message;
			}
			return result;
		}

		public CResult Delete<T>(string[] guids) where T : CArtifact
		{
			var result = new CResult();
			try
			{
				// Guids are deleted one at a time; an unknown guid is skipped, and an exception
				// stops the loop with the earlier deletions kept.
				foreach (var guid in guids)
				{
					Collection<T>().Delete(guid);
				}
			}
			catch (Exception ex)
			{
				CLogger.Error(ex);
				result.ErrorMessage = ex.Message;
			}
			return result;
		}

		/// <summary>
		/// Sets one field of the document guid, by its dotted path
		/// </summary>
		public CResult Update<T>(string guid, string path, object value) where T : CArtifact
		{
			var result = new CResult();
			try
			{
				var collection = _database.GetCollection(typeof(T).Name);
				var document = collection.FindById(guid);
				var fields = path.Split('.');
				// Descends through every segment but the last; for a path such as
				// UserInfos.Culture it steps into UserInfos and then sets Culture there.
				var parent = fields.SkipLast(1).Aggregate(document, (d, field) => d[field].AsDocument);
				// The same mapper serializes the value, so any enums inside it are stored as
				// integers too.
				parent[fields.Last()] = _database.Mapper.Serialize(value?.GetType() ?? typeof(object), value);
				collection.Update(document);
			}
			catch (Exception ex)
			{
				CLogger.Error(ex);
				result.ErrorMessage = ex.Message;
			}
			return result;
		}

		private ILiteCollection<T> Collection<T>()
		{
			return _database.GetCollection<T>(typeof(T).Name);
		}
	}
}
