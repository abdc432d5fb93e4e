namespace DRAVOVIA.Account
{
	/// <summary>
	/// プラットフォームのアカウント情報
	/// </summary>
	public abstract class Accounts
	{
		/// <summary>
		/// Platform-specific account preparation; an override may do nothing when sign-in happens
		/// elsewhere.
		/// </summary>
		public abstract void Setup();
	}
}
