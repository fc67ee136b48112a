/*
 * One mail address of a contact, stored inside it.
 */
namespace TWS_Database.Artifacts
{
	public class CEmail
	{
		public string Value { get; set; }
	}
}
