/*
 * Builds the save file path under Application.persistentDataPath. The existence check reports
 * whether a save file has been written there yet.
 */
using System.IO;
using UnityEngine;

namespace DRAVOVIA.Save.Steam
{
	/// <summary>
	/// セーブファイルの置き場所(Steamクラウドが同期するpersistentDataPath)
	/// </summary>
	public static class SaveSettings
	{
		public const string FILE_NAME = "savedata.dat";

		public static string GetFilePath()
		{
			return Path.Combine(Application.persistentDataPath, FILE_NAME);
		}

		/// <summary> 初回起動判定用: セーブファイルがあるか </summary>
		public static bool ExistSaveDataForFirstBootCheck()
		{
			return File.Exists(GetFilePath());
		}
	}
}
