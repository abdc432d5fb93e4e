/*
 * Cross-fades the screen by capturing the rendered frame, showing it on a full-screen RawImage and
 * fading that image out so the content beneath appears. execute starts the capture coroutine and
 * waits one frame for it. It then shows the copied RenderTexture at full opacity and tweens its
 * alpha to zero, deactivating the object when the tween completes.
 */
using DG.Tweening;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Cysharp.Threading.Tasks;

namespace DRAVOVIA
{
    public class CrossFade : MonoBehaviour
    {
        const int WIDTH  = 1920;
        const int HEIGHT = 1080;

        [SerializeField] RawImage m_rawImage;

        RenderTexture m_renderTexture;
        Texture2D m_capture;
            
        IEnumerator capture()
        {
            // RenderTextureをまだ作ってないなら作成
            if (m_renderTexture == null)
            {
                // Created once and reused, this texture holds the frame after the blit, so the
                // screenshot Texture2D can be destroyed right after.
                m_renderTexture = new RenderTexture(WIDTH, HEIGHT, 0, UnityEngine.Experimental.Rendering.GraphicsFormat.R8G8B8A8_UNorm);
            }

            // スクリーンショットTextureがあったら削除
            if (m_capture != null)
            {
                Destroy(m_capture);
                m_capture = null;
            }

            // レンダリングされてから実行
            yield return new WaitForEndOfFrame();

            // キャプチャをTextureにする
            m_capture = ScreenCapture.CaptureScreenshotAsTexture();

            // そのテクスチャを中継用のRenderTextureにコピーする
            Graphics.Blit(m_capture, m_renderTexture);
        }

        public async UniTask execute(float time)
        {
            // Fade用のキャンバスを表示
            gameObject.SetActive(true);

            // キャプチャの最中に訪問者を見せるのが気持ち悪いので消しておく
            m_rawImage.gameObject.SetActive(false);

            // Flameが終わりしだいキャプチャー開始
            StartCoroutine(capture());

            // One frame lets the coroutine pass WaitForEndOfFrame and blit into m_renderTexture,
            // after which the captured Texture2D is no longer needed.
            await UniTask.DelayFrame(1);

            Destroy(m_capture);
            m_capture = null;


            // Rawimageに撮影したものを貼り付ける
            m_rawImage.gameObject.SetActive(true);

            m_rawImage.texture = m_renderTexture;
            m_rawImage.color = Color.white;

            // フェードアウト
            m_rawImage.DOFade(0.0f, time).OnComplete(() => {
                gameObject.SetActive(false);
            }).Play();
        }

        public bool IsActive()
        {
            return gameObject.activeSelf;
        }
    }
}
