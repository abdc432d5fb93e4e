/*
 * Stores the save as one file at SaveSettings' path. Setup creates the folder before any write,
 * and reading returns null without a file, which Load treats as first boot.
 */
using System.IO;
using UnityEngine;

namespace DRAVOVIA.Save.Steam
{
	/// <summary>
	/// Steam版のセーブ: persistentDataPathのファイル(Steamクラウドがそのまま同期する)
	/// </summary>
	public class SteamSave : Saves
	{
		public override void Setup()
		{
			Directory.CreateDirectory(Application.persistentDataPath);
		}

		protected override byte[] readFile()
		{
			var path = SaveSettings.GetFilePath();
			return File.Exists(path) ? File.ReadAllBytes(path) : null;
		}

		protected override void writeFile(byte[] data)
		{
			File.WriteAllBytes(SaveSettings.GetFilePath(), data);
		}
	}
}
