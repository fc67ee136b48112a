namespace TWS_ContactsListsController
{
	using System.Linq;
	using TWS_Context;
	using TWS_Database.Artifacts;

	public class CContactsListsController
	{
		/// <summary>
		/// The lists the user owns
		/// </summary>
		public CContactsList[] Get(string guidToken)
		{
			string guidUser = CContext.Controllers.Tokens.GetUserGuidByToken(guidToken);
			return CContext.Database.Queryable<CContactsList>().Where(cl => cl.OwnerGuid == guidUser).ToArray();
		}

		/// <summary>
		/// The contacts that the user's lists hold
		/// </summary>
		public CContact[] GetPeople(string guidToken)
		{
			var guidsContacts = Get(guidToken).Where(cl => cl.ContactsGuids != null).SelectMany(cl => cl.ContactsGuids).ToList();
			return CContext.Database.Queryable<CContact>().Where(c => guidsContacts.Contains(c.Guid)).ToArray();
		}
	}
}
