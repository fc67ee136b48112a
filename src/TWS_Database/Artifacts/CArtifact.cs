namespace TWS_Database.Artifacts
{
	using LiteDB;

	/// <summary>
	/// Base of the stored artifacts: the Guid is the document id
	/// </summary>
	public class CArtifact
	{
		[BsonId]
		public string Guid { get; set; }
	}
}
