/*
 * Stores a voice mail rule for a user and domain and adds it to a profile through the user
 * controller. A failed save, a code other than NoError, or any exception becomes the returned
 * CResult error.
 */
namespace TWS_RulesController
{
	using System;
	using TWS_Constants;
	using TWS_Context;
	using TWS_Database;
	using TWS_Database.Artifacts;
	using TWS_Logger;

	public class CRulesController
	{
		/// <summary>
		/// Saves the user's voice mail rule and adds it to the profile guidProfile
		/// </summary>
		public CResult CreateDefaultVoiceMailRule(string guidUser, string guidDomain, string guidProfile)
		{
			var result = new CResult();
			try
			{
				var rule = CContext.Database.Save(new CRule { UserGuid = guidUser, DomainGuid = guidDomain, Name = "[VMRule]" });
				// A failed save throws into the catch, so no rule guid reaches the profile.
				rule.ThrowIfError();

				var error = CContext.Controllers.User.AddRuleToProfile(guidUser, guidProfile, rule.Result.Guid);
				if (error != EError.NoError)
				{
					result.ErrorMessage = error.ToString();
				}
			}
			catch (Exception ex)
			{
				CLogger.Error(ex);
				result.ErrorMessage = ex.Message;
			}
			return result;
		}
	}
}
