/*
 * Coin sprite that rises steadily and respawns below the view with a new sprite, speed and
 * position after passing y = 300.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace DRAVOVIA.Home
{
	/// <summary>
	/// ギャンブルのコイン
	/// </summary>
	public class GambleCoin : MonoBehaviour
	{
		[SerializeField]
		List<Sprite> m_images = default;
		[SerializeField]
		Image m_image = default;
		float m_speed;

		/// <summary>
		/// 初期化処理
		/// </summary>
		/// <param name="startPosition">初期座標</param>
		public void Setup(Vector3 startPosition)
		{
			m_image.sprite = m_images[Random.Range(0, m_images.Count)];
			// Speed is in units per physics step, so each coin rises at its own constant rate.
			m_speed = Random.Range(2.0f, 8.0f);
			transform.localPosition = startPosition;
		}

		void FixedUpdate()
		{
			var p = transform.localPosition;
			transform.localPosition = new Vector3(p.x, p.y + m_speed, p.z);
			if (transform.localPosition.y > 300)
			{
				var x = Random.Range(-350f, 350f);
				var y = Random.Range(-250f, -350f);
				Setup(new Vector3(x, y, 0));
			}
		}
	}
}
