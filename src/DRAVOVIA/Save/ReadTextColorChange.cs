/*
 * Two-state switch for read-text color change; OFF is 0, ON is 1.
 */
namespace DRAVOVIA.Save
{
	public enum ReadTextColorChange
	{
		OFF,
		ON
	}
}
