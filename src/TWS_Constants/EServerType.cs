namespace TWS_Constants
{
	/// <summary>
	/// The collaboration server of a CCollaborationInfos
	/// </summary>
	public enum EServerType
	{
		Exchange,
		Google,
		Office365,
	}
}
