/*
 * Serializable gallery lock states valued 0 to 2, from LOCKED to UNLOCKED.
 */
using System;
namespace DRAVOVIA.Save
{
	[Serializable]
	public enum GalleryUnlockState
	{
		LOCKED,
		UNLOCKED_NEW,
		UNLOCKED
	}
}
