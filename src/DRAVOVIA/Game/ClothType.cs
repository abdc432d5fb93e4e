/*
 * Clothing kinds valued 0 to 3, with Auto last after the three outfits.
 */
namespace DRAVOVIA.Game
{
	public enum ClothType
	{
		Uniform,
		Casual,
		SwimWear,
		Auto
	}
}
