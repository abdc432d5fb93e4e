/*
 * Base for bar minigames: it holds the shared setup and teardown steps, and each subclass supplies
 * its game loop, payment, BGM, trophy name and its own setup and release work. Setup stores the
 * context, raises the cast's likability unless entered from the extra path, resets the camera,
 * plays the subclass BGM, starts the subclass setup and poses the cast character. Release clears
 * the stored references, returns the cast to idle and then calls the subclass teardown.
 */
using UnityEngine;
using System.Threading;
using Cysharp.Threading.Tasks;
using DRAVOVIA.Game;
using DRAVOVIA.Scene;

namespace DRAVOVIA.Bar.MiniGame
{
	/// <summary>
	/// ミニゲームの基底クラスです。
	/// </summary>
	public abstract class MiniGameBase
	{
        protected GameObject		    m_parent        = null;   
        protected ConfirmDialog		    m_dialog        = null;   
	    /// <summary>
	    /// Cast character ID, filled in Setup before doSetup starts so subclass setup can read it.
	    /// </summary>
	    protected DRAVOVIA.Game.CharID        m_cast;
        protected bool					m_isDrunk		= false;  
        /// <summary>
        /// When true, Setup skips the likability gain.
        /// </summary>
        protected bool					m_isFromExtra	= false;

        /// <summary>
        /// Field of view applied to the game-room camera for every minigame.
        /// </summary>
        private const float CAMERA_FOV      = 37.84922f;

		///////////////////////////////////////////////////////////////////////////////////////
		///////////////////////////////////////////////////////////////////////////////////////

        public abstract bool IsDone();
		public abstract UniTask Update( CancellationToken cts );
		public abstract int		 CalcPayment();

		///////////////////////////////////////////////////////////////////////////////////////

		public void Setup( CancellationToken cts, GameObject obj, bool isDrunk, bool fromExtra = false )
		{
			m_parent	    = obj;
			m_dialog	    = GBSystem.Instance.GetConfirmDialog();
            m_isDrunk       = isDrunk;
            m_isFromExtra	= fromExtra;

			// Likability is granted only on the normal path, using the minigame and day amounts
			// from the likability parameters with the Low effect.
			if ( !fromExtra )
			{
		        DRAVOVIA.Game.GameData		data	= GBSystem.Instance.RefGameData();
		        DRAVOVIA.Game.Params.LikabilityParams	param	= GBSystem.Instance.RefLikabilityParams();
		        data.AddLikability(	data.GetCastCharacter(),
		                            param.AddMinigame,
		                            param.AddMinigameDayLikability ,
		                            Game.GameData.AddLikabilityEffect.Low
		                        );
			}
            // Camera setup
            var camera = GBSystem.Instance.GetGameRoomScene().GetCamera();
            // Camera is put at its parent's local origin with no rotation so every minigame starts
            // from the same view.
            camera.fieldOfView              = CAMERA_FOV;
            camera.transform.localPosition  = Vector3.zero;
            camera.transform.localRotation  = Quaternion.identity;

            m_cast = GBSystem.Instance.RefGameData().GetCastCharacter();

            GBSystem.Instance.PlayBGM(GetBGM());

            // Not awaited: doSetup runs until its first await, then Setup carries on to the
            // character posing below.
            doSetup( cts ).Forget();

			// Character setup
			var cr = GBSystem.Instance.GetGameRoomScene().FindCharacterRootByCharID( GBSystem.Instance.RefGameData().GetCastCharacter() );
			if ( cr != null )
			{
				// Turns the cast character 90 degrees about the y axis for the minigame view.
				cr.transform.localEulerAngles = new Vector3(0.0f, 90.0f, 0.0f);

				var smrs = cr.GetComponentsInChildren<SkinnedMeshRenderer>(true);
				foreach( var smr in smrs )
				{
	                // Bounds 10000 units per side around the origin keep these skinned meshes from
	                // being culled whatever pose they take.
	                smr.bounds = new Bounds(
	                    Vector3.zero,
	                    Vector3.one * 10000.0f
	                );
				}
			}
		}

		public void Release()
		{
			// References from Setup are dropped before the subclass teardown runs.
			m_parent	= null;
			m_dialog	= null;

			GBSystem.Instance.GetActiveEnvScene().PlayCharacterMotion( m_cast, EnvSceneBase.MOTION.IDLE, 0.01f );		// I don't like character hands to rest on heart effect.

            // Subclass cleanup runs last, after the cast has been sent back to idle.
            doRelease();
		}

        public abstract SoundManager.BGM GetBGM();

        /// <summary>
        /// トロフィーの解除
        /// </summary>
        public void UnlockTrophy()
        {
            // The trophy ID comes from the subclass through getTrophyString.
            Trophy.Unlock(getTrophyString());
        }

        /// <summary>
        /// ミニゲームごとのトロフィー名を返す
        /// </summary>
        protected abstract string getTrophyString();


        /// <summary>
        /// ミニゲームに応じた会話のIDの差し替え
        /// </summary>
        virtual public void SetMSGIDs((MSGGROUP,MSGGROUP) msgids)
        {
        }

        /// <summary>
        /// ミニゲーム中のポーズメニューを禁止するかどうか
		/// ミニゲーム中にはポーズメニューを禁止しない！
        /// </summary>
		public virtual bool IsPauseMenuDisabled()
		{
			return false;
		}

		///////////////////////////////////////////////////////////////////////////////////////

		protected abstract UniTask doSetup( CancellationToken cts );
        protected abstract void doRelease();

	}	// class MiniGameBase
}
