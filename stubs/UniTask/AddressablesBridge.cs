// Small working replacement for UniTask's Addressables bridge: `await` / ToUniTask on an AsyncOperationHandle<T>, for running the game headless on .NET.
using System.Threading;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace Cysharp.Threading.Tasks
{
    public static class AddressablesAsyncExtensions
    {
        public static UniTask<T>.Awaiter GetAwaiter<T>(this AsyncOperationHandle<T> handle) => handle.ToUniTask().GetAwaiter();

        // Gives the handle's Result at the Update of the frame it is done in (at once if it already is).
        public static UniTask<T> ToUniTask<T>(this AsyncOperationHandle<T> handle, CancellationToken cancellationToken = default)
        {
            var promise = new Promise();
            if (cancellationToken.IsCancellationRequested) promise.SetCanceled(cancellationToken);
            else if (handle.IsDone) promise.SetResult(handle.Result);
            else
                LoopRunner.Add(PlayerLoopTiming.Update, () =>
                {
                    if (cancellationToken.IsCancellationRequested) { promise.SetCanceled(cancellationToken); return true; }
                    if (!handle.IsDone) return false;
                    promise.SetResult(handle.Result);
                    return true;
                });
            return new UniTask<T>(promise);
        }
    }
}
