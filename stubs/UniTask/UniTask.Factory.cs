// Small working replacement for UniTask's waits (Delay, DelayFrame, WaitUntil, WaitWhile, RunOnThreadPool, WhenAll) on the engine stand-in's simulated frames, for running the game headless on .NET.
using System;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace Cysharp.Threading.Tasks
{
    public readonly partial struct UniTask
    {
        // Done once `done` says so at a later check of `timing`; a cancelled token ends it with OperationCanceledException.
        static UniTask Wait(PlayerLoopTiming timing, CancellationToken cancellationToken, Func<bool> done)
        {
            if (cancellationToken.IsCancellationRequested) return Canceled(cancellationToken);
            var promise = new Promise();
            LoopRunner.Add(timing, () =>
            {
                if (cancellationToken.IsCancellationRequested) { promise.SetCanceled(cancellationToken); return true; }
                bool finished;
                try { finished = done(); }
                catch (Exception e) { promise.SetException(e); return true; }
                if (finished) promise.SetResult(null);
                return finished;
            });
            return new UniTask(promise);
        }

        public static UniTask Delay(int millisecondsDelay, bool ignoreTimeScale = false, PlayerLoopTiming delayTiming = PlayerLoopTiming.Update, CancellationToken cancellationToken = default)
            => Delay(TimeSpan.FromMilliseconds(millisecondsDelay), ignoreTimeScale, delayTiming, cancellationToken);

        // Counts the frames' delta time from the next frame on (1000 ms = 60 frames at timeScale 1).
        public static UniTask Delay(TimeSpan delayTimeSpan, bool ignoreTimeScale = false, PlayerLoopTiming delayTiming = PlayerLoopTiming.Update, CancellationToken cancellationToken = default)
        {
            int startFrame = Time.frameCount;
            double seconds = delayTimeSpan.TotalSeconds, elapsed = 0;
            return Wait(delayTiming, cancellationToken, () =>
            {
                if (Time.frameCount == startFrame) return false;
                elapsed += ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
                // The margin lets sixty float deltas of 1/60 reach one second despite rounding.
                return elapsed >= seconds - 1e-6;
            });
        }

        public static UniTask DelayFrame(int delayFrameCount, PlayerLoopTiming delayTiming = PlayerLoopTiming.Update, CancellationToken cancellationToken = default)
        {
            int startFrame = Time.frameCount;
            return Wait(delayTiming, cancellationToken, () => Time.frameCount - startFrame >= delayFrameCount);
        }

        public static UniTask WaitUntil(Func<bool> predicate, PlayerLoopTiming timing = PlayerLoopTiming.Update, CancellationToken cancellationToken = default)
            => Wait(timing, cancellationToken, predicate);

        public static UniTask WaitWhile(Func<bool> predicate, PlayerLoopTiming timing = PlayerLoopTiming.Update, CancellationToken cancellationToken = default)
            => Wait(timing, cancellationToken, () => !predicate());

        // The action runs on a thread-pool thread; the engine waits for it before the next frame's Update, where the await resumes.
        public static UniTask RunOnThreadPool(Action action)
        {
            var task = Task.Run(action);
            Engine.TrackBackground(task);
            int startFrame = Time.frameCount;
            var promise = new Promise();
            LoopRunner.Add(PlayerLoopTiming.Update, () =>
            {
                if (Time.frameCount == startFrame || !task.IsCompleted) return false;
                if (task.IsFaulted) promise.SetException(task.Exception.InnerException);
                else promise.SetResult(null);
                return true;
            });
            return new UniTask(promise);
        }

        // Done when all are done; the first failure or cancellation ends it at once.
        public static UniTask WhenAll(params UniTask[] tasks)
        {
            if (tasks.Length == 0) return CompletedTask;
            var promise = new Promise();
            int remaining = tasks.Length;
            foreach (var task in tasks)
            {
                var awaiter = task.GetAwaiter();
                awaiter.OnCompleted(() =>
                {
                    try { awaiter.GetResult(); }
                    catch (Exception e) { promise.SetException(e); return; }
                    if (--remaining == 0) promise.SetResult(null);
                });
            }
            return new UniTask(promise);
        }
    }
}
