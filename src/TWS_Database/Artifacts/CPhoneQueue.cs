/*
 * Stored phone queue that has only its Guid; users reach it through authorizations.
 */
namespace TWS_Database.Artifacts
{
	public class CPhoneQueue : CArtifact
	{
	}
}
