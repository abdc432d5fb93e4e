/*
 * Mini-game kinds valued 0 to 3; NONE takes value 4 after them.
 */
namespace DRAVOVIA.Game
{
	public enum MiniGameType
	{
		TWISTER,
		HAND_SUMO,
		CHEKI,
		ASMR,
		NONE
	}
}
