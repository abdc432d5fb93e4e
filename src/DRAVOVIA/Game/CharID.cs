/*
 * Character IDs valued 0 to 2; NUM equals 3, their count.
 */
namespace DRAVOVIA.Game
{
	public enum CharID
	{
		KANA,
		RIN,
		MIUKA,
		NUM
	}
}
