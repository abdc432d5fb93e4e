/*
 * Serializable languages valued 0 to 3; Japanese, as 0, is the default value.
 */
using System;

namespace DRAVOVIA.Save
{
	[Serializable]
	public enum Language
	{
		Japanese,
		English,
		Chinese_zhCN,
		Chinese_zhtw
	}
}
