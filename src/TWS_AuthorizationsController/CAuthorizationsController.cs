/*
 * Lists the SomethingGuid of each stored CAuthorization that ties the given user to the given
 * EGuidType; an unmatched pair yields an empty list.
 */
namespace TWS_AuthorizationsController
{
	using System.Collections.Generic;
	using TWS_Constants;
	using TWS_Context;
	using TWS_Database.Artifacts;

	public class CAuthorizationsController
	{
		public List<string> GetAuthorizedSomethingsGuidsByUser(string guidUser, EGuidType type)
		{
			return CContext.Database.Queryable<CAuthorization>().Where(a => a.UserGuid == guidUser && a.Type == type).Select(a => a.SomethingGuid).ToList();
		}
	}
}
