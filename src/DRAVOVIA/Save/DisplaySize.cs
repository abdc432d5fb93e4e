/*
 * Display size choices: two resolutions valued 0 and 1, then FULL_SCREEN as 2.
 */
namespace DRAVOVIA.Save
{
	public enum DisplaySize
	{
		DISPLAY_1080P,
		DISPLAY_720P,
		FULL_SCREEN
	}
}
