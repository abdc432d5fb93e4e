namespace DRAVOVIA.Account
{
	/// <summary>
	/// Steamのアカウント: サインインはSteamクライアント(SteamManager)が済ませているので、することはない
	/// </summary>
	public class SteamAccount : Accounts
	{
		/// <summary>
		/// Empty on purpose, because sign-in is already done before this runs.
		/// </summary>
		public override void Setup()
		{
		}
	}
}
