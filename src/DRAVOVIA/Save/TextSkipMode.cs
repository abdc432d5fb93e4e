/*
 * Text skip modes; ALREADY_READ_ONLY is 0 and the default, ALL is 1.
 */
namespace DRAVOVIA.Save
{
	public enum TextSkipMode
	{
		ALREADY_READ_ONLY,
		ALL
	}
}
