/*
 * Holds the background choices and per-scene lighting for a 2D talk scene built on EnvSceneBase. A
 * static sprite cache, filled by LoadBGSprite through Addressables, is shared by every instance,
 * and SetBG copies the chosen sprite's texture onto the background mesh's material. The serialized
 * scene type picks both the eye lighting pushed to each character and the clothing set.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.AddressableAssets;

using DRAVOVIA.Game;

namespace DRAVOVIA.Scene
{
	public class Talk2DScene : EnvSceneBase
	{
		[ SerializeField ]
		private GameObject m_bg = null;

		[ SerializeField ]
		private Talk2DScene.SceneType m_sceneType = Talk2DScene.SceneType.Afternoon;

		/// <summary>
		/// Values double as indices into the sprite cache, so their order must match the path array
		/// in LoadBGSprite; Num is the count of real backgrounds, 18.
		/// </summary>
		public enum BGType
		{
			Road,				//00	外道路
			BarOpen,			//01	カラオケバー営業中
			BarClose,			//02	カラオケバー休み
			HomeAfternoon,		//03	自宅午前
			HomeNight,			//04	自宅夜中
			Restaurant,			//05	焼肉屋
			Karaoke,			//06	カラオケ
			Cinema,				//07	映画館
			NightPool,			//08	夜プール
			YakinikuHigh,		//09	高級焼肉
			RestaurantHigh,		//10	高級料理
			Station,			//11	駅前
			CampAfternoon,		//12	キャンプ場昼
			CampNight,			//13	キャンプ場晩
			AmusementPark,		//14	遊園地
			Propose,			//15	プロポーズ
			Maguro,				//16	まぐろ
			Deck,				//17	デッキ
			Num
		};

		private enum SceneType
		{
			Afternoon,			//00	自宅
			CampFire,			//01	キャンプ場
			Evening,			//02	カラオケ
			Night,				//03	映画館
			NightPool,			//04	夜プール
		}

		/// <summary>
		/// One slot per BGType value; a slot stays null until its asynchronous load completes.
		/// </summary>
		private static List<Sprite> s_BGSprites;

		public static void LoadBGSprite()
		{
			s_BGSprites = new List<Sprite>();
			string[] path = new string[]{
				"Images/BG/bg_001_0.png",		//00	外道路
				"Images/BG/bg_003_0.png",		//01	カラオケバー営業中
				"Images/BG/bg_003_1.png",		//02	カラオケバー休み
				"Images/BG/bg_004_0.png",		//03	自宅午前
				"Images/BG/bg_004_1.png",		//04	自宅夜中
				"Images/BG/bg_005_0.png",		//05	焼肉屋
				"Images/BG/bg_006_0.png",		//06	カラオケ
				"Images/BG/bg_007_0.png",		//07	映画館
				"Images/BG/bg_008_0.png",		//08	夜プール
				"Images/BG/bg_010_0.png",		//09	高級焼肉
				"Images/BG/bg_009_0.png",		//10	高級料理
				"Images/BG/bg_002_0.png",		//11	駅
				"Images/BG/bg_012_0.png",		//12	キャンプ場昼
				"Images/BG/bg_012_1.png",		//13	キャンプ場晩
				"Images/BG/bg_013_0.png",		//14	遊園地
				"Images/BG/bg_015_0.png",		//15	プロポーズ
				"Images/BG/bg_016_0.png",		//16	まぐろ
				"Images/BG/bg_017_0.png",		//17	デッキ
			};

			// Pre-filling with nulls lets each completion callback write its own index, whatever
			// order the loads finish in.
			for(int i=0; i < path.Length; i++)
				s_BGSprites.Add(null);

			void load(int index)
			{
				// Indices at or past BGType.Num are skipped, so a path entry beyond the enum would
				// never be loaded.
				if(index >= (int)BGType.Num)
				{
					return;
				}

				var handle = Addressables.LoadAssetAsync<Sprite>(path[index]);
				// The lambda captures index, so each callback stores into its own slot, e.g.
				// load(5) fills slot 5 with the sprite from path[5].
				handle.Completed += (func =>{
					s_BGSprites[index] = handle.Result;
				});
			};

			for(int i=0; i < (int)BGType.Num; ++i)
				load(i);
		}

		/// <summary>
		/// Reads the cached sprite at the enum's integer value and assigns its texture to the
		/// background renderer's material.
		/// </summary>
		public void SetBG(Talk2DScene.BGType type)
		{
			//ここで背景差分を貼る
			this.m_bg.GetComponent<MeshRenderer>().material.mainTexture = s_BGSprites[(int)type].texture;
		}

		public override void SetupCharacterEye()
		{
			float lightMaxLimit = 0;
			Color mainColor = Color.white;
			Color shadowColor = Color.white;
			// Each scene type sets a light limit plus main and shadow tints; only NightPool
			// changes the shadow tint from white.
			switch(m_sceneType)
			{
				case SceneType.Afternoon:
					lightMaxLimit = 1.2f;
					mainColor = Color.white;
					shadowColor = Color.white;
					break;
				case SceneType.CampFire:
					lightMaxLimit = 1.0f;
					mainColor = new Color(0.9607843f, 0.6313726f, 0.6745098f);
					shadowColor = Color.white;
					break;
				case SceneType.Evening:
					lightMaxLimit = 1.0f;
					mainColor = new Color(1, 0.9372549f, 0.9294118f);
					shadowColor = Color.white;
					break;
				case SceneType.Night:
					lightMaxLimit = 1.0f;
					mainColor = new Color(1, 0.9568627f, 0.8352941f);
					shadowColor = Color.white;
					break;
				case SceneType.NightPool:
					lightMaxLimit = 1.2f;
					mainColor = new Color(1, 0.8745098f, 0.9490196f);
					shadowColor = new Color(1, 0, 0.6862745f);
					break;
			}

			// The chosen values are applied to every character in m_characters.
			m_characters.ForEach(x => x.SetupEyeProperty(lightMaxLimit,mainColor,shadowColor)); 
		}

		protected override ClothType getClothType()
		{
			// Only NightPool returns swimwear; every other scene type falls through to Casual.
			switch(m_sceneType)
			{
				default:
					return ClothType.Casual;
				case SceneType.NightPool:
					return ClothType.SwimWear;
			}
		}
	};
}
