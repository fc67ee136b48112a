/*
 * Reads stored CParameter values: either one value by name, user and application, or all of a
 * user's parameters found through a token.
 */
namespace TWS_ParametersController
{
	using TWS_Context;
	using TWS_Database.Artifacts;

	public class CParametersController
	{
		/// <summary>
		/// The user's value of the parameter name for that application, else defaultValue
		/// </summary>
		public string GetValue(string name, string defaultValue, string guidUser, string guidApplication)
		{
			// Takes the Value of the first match; when nothing matches or that Value is null,
			// defaultValue is answered.
			return CContext.Database.Queryable<CParameter>()
				.Where(p => p.Name == name && p.UserGuid == guidUser && p.ApplicationGuid == guidApplication)
				.Select(p => p.Value).FirstOrDefault() ?? defaultValue;
		}

		public CParameter[] GetParametersByUser(string guidToken)
		{
			string guidUser = CContext.Controllers.Tokens.GetUserGuidByToken(guidToken);
			return CContext.Database.Queryable<CParameter>().Where(p => p.UserGuid == guidUser).ToArray();
		}
	}
}
