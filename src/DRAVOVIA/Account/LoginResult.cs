/*
 * Login outcomes; Success is 0 and each failure kind is nonzero.
 */
namespace DRAVOVIA.Account
{
	public enum LoginResult
	{
		Success = 0,
		Error = 1,
		PlatformError = 2,
		Ban = 3
	}
}
