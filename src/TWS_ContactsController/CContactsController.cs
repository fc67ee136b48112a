namespace TWS_ContactsController
{
	using TWS_Context;
	using TWS_Database;
	using TWS_Database.Artifacts;

	public class CContactsController
	{
		public CContact GetPerson(string guidUser, string guidPerson)
		{
			return CContext.Database.Queryable<CContact>().Where(c => c.Guid == guidPerson).FirstOrDefault();
		}

		/// <summary>
		/// Saves the contact; nothing in this back end listens for the notification
		/// </summary>
		public CResult Save(CContact contact, bool notify = true)
		{
			return CContext.Database.Save(contact);
		}
	}
}
