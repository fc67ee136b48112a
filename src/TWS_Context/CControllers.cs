/*
 * Builds one of each controller when CContext.Initialize creates this object, and callers reach
 * those shared instances through CContext.Controllers. The controllers call each other through it,
 * as CRulesController calls User, so CContext must be initialized before any controller method
 * runs.
 */
namespace TWS_Context
{
	using TWS_ActionsController;
	using TWS_AuthorizationsController;
	using TWS_ContactsController;
	using TWS_ContactsListsController;
	using TWS_Interfaces;
	using TWS_ParametersController;
	using TWS_RulesController;
	using TWS_TokensController;
	using TWS_UserController;

	public class CControllers
	{
		public CTokensController Tokens { get; } = new CTokensController();
		public CContactsController Contacts { get; } = new CContactsController();
		public CAuthorizationsController Authorizations { get; } = new CAuthorizationsController();
		public CParametersController Parameters { get; } = new CParametersController();
		public CContactsListsController ContactsLists { get; } = new CContactsListsController();
		public IUserController User { get; } = new CUserController();
		public CActionsController Actions { get; } = new CActionsController();
		public CRulesController Rules { get; } = new CRulesController();
	}
}
