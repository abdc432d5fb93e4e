/*
 * Two serializable enums: a three-step price rank and once-only present kinds, where Num is 7.
 */
using System;

namespace DRAVOVIA.Game.Params
{
	[Serializable]
	public enum ExpensiveRank
	{
		Low,
		Middle,
		High
	}

	[Serializable]
	public enum OnlyOncePresentType
	{
		Panties_a,
		Panties_b,
		Panties_c,
		Panties_d,
		Panties_e,
		Stockings,
		Scouter,
		Num
	}
}
