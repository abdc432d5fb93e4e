/*
 * Serializable menu button kinds; NUM equals 3, the count of members before it.
 */
using System;
namespace DRAVOVIA.Bar
{
	[Serializable]
	public enum MenuButtonType
	{
		CONVERSTION,
		PRESENT,
		FOOD,
		NUM
	}
}
