/*
 * Outcome codes whose names also appear as CResult error messages; NoError is zero.
 */
namespace TWS_Constants
{
	public enum EError
	{
		NoError,
		InvalidPasswordFormat,
		InvalidProfile,
		Exception,
	}
}
