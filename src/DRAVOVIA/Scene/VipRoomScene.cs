/*
 * Room scene that reports lightmap index 1, keeps the cast character visible by idling it and
 * enlarging its skinned-mesh bounds, and gives every character fixed eye lighting.
 */
using UnityEngine;

using DRAVOVIA.Game;

namespace DRAVOVIA.Scene
{
    public class VipRoomScene : EnvSceneBase
    {
	    public override int getLightmapIndex()
	    {
		    return 1;
	    }

	    /*
	     * VIP部屋ではRootMotionを有効化したままなので、
	     * もし呼ばれた瞬間にカメラの範囲外に出ていた場合
	     * 画面上からキャラが消える事象が起こる。
	     *
	     * それを防ぐために、SkinnedMeshRendererのboundsを大きくして
	     * カメラの範囲外に行かないようにしている
	     */
	    public override void ShowCharacter()
	    {
		    base.ShowCharacter();
		    
		    PlayCharacterMotion(GBSystem.Instance.RefGameData().GetCastCharacter(), MOTION.IDLE);
		    var tgt = FindCharacterRootByCharID(GBSystem.Instance.RefGameData().GetCastCharacter());
		    if (tgt != null)
		    {
			    var renders = tgt.GetComponentsInChildren<SkinnedMeshRenderer>(true);
			    foreach (var render in renders)
			    {
				    // A cube 10000 units wide centered at the origin keeps the renderers inside
				    // the camera's view.
				    render.bounds = new Bounds(Vector3.zero, Vector3.one * 10000);
			    }
		    }
	    }

	    public override void SetupCharacterEye()
	    {
		    // Same light limit and white tints for every character.
		    m_characters.ForEach(x => x.SetupEyeProperty(0.8f,Color.white,Color.white));
	    }
    }
}
