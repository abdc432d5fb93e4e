// Small working replacement for UniTask's DOTween bridge: `await` / ToUniTask on a tween, for running the game headless on .NET.
using System.Threading;
using DG.Tweening;

namespace Cysharp.Threading.Tasks
{
    // What a cancelled token does to the tween and to the await.
    public enum TweenCancelBehaviour
    {
        Kill,               // kills the tween; the await ends normally
        KillAndCancelAwait, // kills the tween; the await throws OperationCanceledException
    }

    public static class DOTweenAsyncExtension
    {
        public static UniTask.Awaiter GetAwaiter(this Tween tween) => tween.ToUniTask().GetAwaiter();

        // Done when the tween completes or is killed, checked on each Engine.Update after the tweens moved.
        public static UniTask ToUniTask(this Tween tween, TweenCancelBehaviour tweenCancelBehaviour = TweenCancelBehaviour.Kill, CancellationToken cancellationToken = default)
        {
            if (cancellationToken.IsCancellationRequested)
            {
                tween.Kill();
                return UniTask.Canceled(cancellationToken);
            }
            if (!tween.IsActive() || tween.IsComplete()) return UniTask.CompletedTask;
            var promise = new Promise();
            LoopRunner.AddTweenWait(() =>
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    tween.Kill();
                    if (tweenCancelBehaviour == TweenCancelBehaviour.KillAndCancelAwait) promise.SetCanceled(cancellationToken);
                    else promise.SetResult(null);
                    return true;
                }
                if (tween.IsActive() && !tween.IsComplete()) return false;
                promise.SetResult(null);
                return true;
            });
            return new UniTask(promise);
        }
    }
}
