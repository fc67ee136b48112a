/*
 * Answers every stored PBX link whose DomainGuid equals the given domain.
 */
namespace TWS_Context
{
	using TWS_Database.Artifacts;

	public class CAdminService
	{
		public CPbxLink[] TWS_GetPbxLinksByDomain(string guidDomain)
		{
			return CContext.Database.Queryable<CPbxLink>().Where(pbx => pbx.DomainGuid == guidDomain).ToArray();
		}
	}
}
