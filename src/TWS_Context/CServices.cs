namespace TWS_Context
{
	public class CServices
	{
		private readonly CAdminService _admin = new CAdminService();

		/// <summary>
		/// The admin service of the domain guidDomain
		/// </summary>
		public CAdminService Admin(string guidDomain)
		{
			return _admin;
		}
	}
}
