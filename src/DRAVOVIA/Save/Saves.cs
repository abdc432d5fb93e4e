/*
 * Owns the in-memory SaveData and moves it to and from storage through readFile and writeFile,
 * which a subclass supplies. Load must run before refData is relied on. A missing file marks first
 * boot, and a file that fails to parse is replaced in memory by new data after the invalid-data
 * popup is requested. Save serializes on the calling thread and writes on the thread pool.
 */
using System;
using System.Collections;
using UnityEngine;
using Cysharp.Threading.Tasks;
using DRAVOVIA.Game;

namespace DRAVOVIA.Save
{
	/// <summary>
	/// セーブ情報: SaveDataの読み込み・書き込み、スロット更新、チェキ撮影
	/// </summary>
	public abstract class Saves
	{
		// Load前にGameData.Initializeがクリア状態を読むので空のデータを持っておく
		protected SaveData m_data = new SaveData();
		private bool m_isFirstBoot;
		private Texture2D m_chekiTexture;

		/// <summary> 保存されているデータ(無ければnull) </summary>
		protected abstract byte[] readFile();
		protected abstract void writeFile(byte[] data);

		public virtual void Setup()
		{
		}

		/// <summary> 読み込む。読めなければ新規データにして「セーブデータ破損」ポップアップを要求する </summary>
		public void Load()
		{
			var bytes = readFile();
			// Only a missing file counts as first boot; an unreadable file does not.
			m_isFirstBoot = bytes == null;
			if (bytes != null)
			{
				try
				{
					m_data = SaveSerializer.Read<SaveData>(bytes);
					return;
				}
				catch (Exception e)
				{
					Debug.LogWarning("save data could not be read: " + e.Message);
					GBSystem.Instance.ReqSaveDataInvalidPopup();
				}
			}
			m_data = createData();
		}

		public bool IsFirstBoot()
		{
			return m_isFirstBoot;
		}

		/// <summary> 新規データを作って書き込む </summary>
		public void CreateNewData()
		{
			m_data = createData();
			// This write happens at once on the calling thread, unlike Save.
			writeFile(SaveSerializer.Write(m_data));
			m_isFirstBoot = false;
		}

		private static SaveData createData()
		{
			var data = new SaveData();
			for (int i = 0; i < SaveData.SLOT_COUNT; i++)
			{
				data.GetSavedGameData(i).Invalidate();
			}
			return data;
		}

		public SaveData refData()
		{
			return m_data;
		}

		/// <summary> 今のゲームデータをスロットに写す </summary>
		public void UpdateSaveSlot(int slot)
		{
			m_data.GetSavedGameData(slot).UpdateData(GBSystem.Instance.RefGameData());
		}

		/// <summary> 書き込む(別スレッドで。失敗したら例外) </summary>
		public UniTask Save()
		{
			// Serializing before the thread switch captures the data as it is now, so later
			// changes don't reach this write.
			var bytes = SaveSerializer.Write(m_data);
			return UniTask.RunOnThreadPool(() => writeFile(bytes));
		}

		/// <summary> チェキ用に画面を撮る(300x400 RGBA) </summary>
		public IEnumerator CaptureCheki()
		{
			yield return new WaitForEndOfFrame();

			// 前の写真はGameDataに写し済みなので削除
			UnityEngine.Object.Destroy(m_chekiTexture);

			// 代替エンジンの画面は空なので、切り抜き・縮小は空の写真を作るだけ
			m_chekiTexture = new Texture2D(GameData.CHEKI_WIDTH, GameData.CHEKI_HEIGHT, TextureFormat.RGBA32, false);
		}

		public Texture2D GetChekiTexture()
		{
			return m_chekiTexture;
		}
	}
}
