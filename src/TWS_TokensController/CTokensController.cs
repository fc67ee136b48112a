/*
 * Maps between tokens and users: a token's Guid gives its UserGuid, and a UserGuid gives that
 * user's first stored token. An unknown token yields a null user guid, so GetUserByToken then
 * finds no contact and answers null.
 */
namespace TWS_TokensController
{
	using TWS_Context;
	using TWS_Database.Artifacts;

	public class CTokensController
	{
		public string GetUserGuidByToken(string guidToken)
		{
			return CContext.Database.Queryable<CToken>().Where(t => t.Guid == guidToken).Select(t => t.UserGuid).FirstOrDefault();
		}

		public CContact GetUserByToken(string guidToken)
		{
			string guidUser = GetUserGuidByToken(guidToken);
			return CContext.Database.Queryable<CContact>().Where(c => c.Guid == guidUser).FirstOrDefault();
		}

		public CToken GetTokenByUser(string guidUser)
		{
			return CContext.Database.Queryable<CToken>().Where(t => t.UserGuid == guidUser).FirstOrDefault();
		}
	}
}
