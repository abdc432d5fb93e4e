// Small working replacement for UniTask's extension methods (Forget, SuppressCancellationThrow, AttachExternalCancellation, GetCancellationTokenOnDestroy), for running the game headless on .NET.
using System;
using System.Threading;
using UnityEngine;

namespace Cysharp.Threading.Tasks
{
    public static class UniTaskExtensions
    {
        // Runs the task without awaiting it; a failure is printed, a cancellation is ignored.
        public static void Forget(this UniTask task)
        {
            var awaiter = task.GetAwaiter();
            awaiter.OnCompleted(() =>
            {
                try { awaiter.GetResult(); }
                catch (OperationCanceledException) { }
                catch (Exception e) { Debug.LogException(e); }
            });
        }

        // true when the task was cancelled, instead of throwing.
        public static UniTask<bool> SuppressCancellationThrow(this UniTask task)
        {
            var awaiter = task.GetAwaiter();
            var promise = new Promise();
            awaiter.OnCompleted(() =>
            {
                try { awaiter.GetResult(); promise.SetResult(false); }
                catch (OperationCanceledException) { promise.SetResult(true); }
                catch (Exception e) { promise.SetException(e); }
            });
            return new UniTask<bool>(promise);
        }

        // Ends with OperationCanceledException as soon as the token is cancelled, if the task is not done before.
        public static UniTask AttachExternalCancellation(this UniTask task, CancellationToken cancellationToken)
        {
            if (!cancellationToken.CanBeCanceled) return task;
            if (cancellationToken.IsCancellationRequested) return UniTask.Canceled(cancellationToken);
            var awaiter = task.GetAwaiter();
            if (awaiter.IsCompleted) return task;
            var promise = new Promise();
            var registration = cancellationToken.Register(() => promise.SetCanceled(cancellationToken));
            awaiter.OnCompleted(() =>
            {
                registration.Dispose();
                try { awaiter.GetResult(); promise.SetResult(null); }
                catch (Exception e) { promise.SetException(e); }
            });
            return new UniTask(promise);
        }
    }

    /// <summary>
    /// UniTask's tokens cancel during OnDestroy, in the same frame; these cancel at the start of
    /// the next one.
    /// </summary>
    public static class UniTaskCancellationExtensions
    {
        // Cancelled at the start of the frame after the object (or the component's object) is destroyed.
        public static CancellationToken GetCancellationTokenOnDestroy(this Component component) => LoopRunner.TokenOnDestroy(component);

        public static CancellationToken GetCancellationTokenOnDestroy(this GameObject gameObject) => LoopRunner.TokenOnDestroy(gameObject);
    }
}
