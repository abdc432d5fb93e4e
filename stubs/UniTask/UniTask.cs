// Small working replacement for UniTask (Cysharp.Threading.Tasks): the awaitable types and their async method builders, for running the game headless on .NET.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Threading;
using Cysharp.Threading.Tasks.CompilerServices;

namespace Cysharp.Threading.Tasks
{
    /// <summary>
    /// UniTask defines many more timings (Initialization, EarlyUpdate, PreLateUpdate,
    /// PostLateUpdate and others, each with a Last variant); only these three are defined here.
    /// </summary>
    public enum PlayerLoopTiming
    {
        FixedUpdate,
        Update,
        LastUpdate,
    }

    // The one promise behind UniTask and UniTask<T>. Completed on the main loop; continuations run at once.
    internal sealed class Promise
    {
        enum State { Pending, Succeeded, Faulted, Canceled }

        State state;
        object result;
        Exception error;
        List<Action> continuations;
        Action moveNext;

        public bool IsCompleted => state != State.Pending;

        public void SetResult(object value)
        {
            if (state != State.Pending) return;
            result = value;
            state = State.Succeeded;
            Finish();
        }

        public void SetException(Exception exception)
        {
            if (state != State.Pending) return;
            error = exception;
            state = exception is OperationCanceledException ? State.Canceled : State.Faulted;
            Finish();
        }

        public void SetCanceled(CancellationToken token) => SetException(new OperationCanceledException(token));

        void Finish()
        {
            var list = continuations;
            continuations = null;
            if (list == null) return;
            foreach (var continuation in list) continuation();
        }

        /// <summary>
        /// Continuations are kept in a list, so the same UniTask can be awaited any number of times
        /// here, unlike UniTask, where a task may be awaited only once.
        /// </summary>
        public void OnCompleted(Action continuation)
        {
            if (state != State.Pending) { continuation(); return; }
            (continuations ??= new List<Action>()).Add(continuation);
        }

        public object GetResult()
        {
            if (state == State.Succeeded) return result;
            if (state == State.Pending) throw new InvalidOperationException("UniTask is not completed yet.");
            ExceptionDispatchInfo.Capture(error).Throw();
            return null;
        }

        // The state machine of an async UniTask method, boxed once at its first pending await.
        public Action MoveNextOf<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine
        {
            if (moveNext == null)
            {
                IAsyncStateMachine boxed = stateMachine;
                moveNext = boxed.MoveNext;
            }
            return moveNext;
        }
    }

    [AsyncMethodBuilder(typeof(AsyncUniTaskMethodBuilder))]
    public readonly partial struct UniTask
    {
        readonly Promise promise;

        internal UniTask(Promise promise) { this.promise = promise; }

        public static UniTask CompletedTask => default;

        public Awaiter GetAwaiter() => new Awaiter(promise);

        internal static UniTask Canceled(CancellationToken token)
        {
            var p = new Promise();
            p.SetCanceled(token);
            return new UniTask(p);
        }

        public readonly struct Awaiter : ICriticalNotifyCompletion
        {
            readonly Promise promise;

            internal Awaiter(Promise promise) { this.promise = promise; }

            public bool IsCompleted => promise == null || promise.IsCompleted;

            public void GetResult() => promise?.GetResult();

            public void OnCompleted(Action continuation)
            {
                if (promise == null) continuation();
                else promise.OnCompleted(continuation);
            }

            public void UnsafeOnCompleted(Action continuation) => OnCompleted(continuation);
        }
    }

    [AsyncMethodBuilder(typeof(AsyncUniTaskMethodBuilder<>))]
    public readonly struct UniTask<T>
    {
        readonly Promise promise;

        internal UniTask(Promise promise) { this.promise = promise; }

        public static implicit operator UniTask(UniTask<T> task) => new UniTask(task.promise);

        public Awaiter GetAwaiter() => new Awaiter(promise);

        public readonly struct Awaiter : ICriticalNotifyCompletion
        {
            readonly Promise promise;

            internal Awaiter(Promise promise) { this.promise = promise; }

            public bool IsCompleted => promise == null || promise.IsCompleted;

            public T GetResult() => promise == null ? default : (T)promise.GetResult();

            public void OnCompleted(Action continuation)
            {
                if (promise == null) continuation();
                else promise.OnCompleted(continuation);
            }

            public void UnsafeOnCompleted(Action continuation) => OnCompleted(continuation);
        }
    }
}

namespace Cysharp.Threading.Tasks.CompilerServices
{
    public struct AsyncUniTaskMethodBuilder
    {
        Promise promise;

        public static AsyncUniTaskMethodBuilder Create() => new AsyncUniTaskMethodBuilder { promise = new Promise() };

        public UniTask Task => new UniTask(promise);

        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine => stateMachine.MoveNext();

        public void SetStateMachine(IAsyncStateMachine stateMachine) { }

        public void SetResult() => promise.SetResult(null);

        public void SetException(Exception exception) => promise.SetException(exception);

        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine
            => awaiter.OnCompleted(promise.MoveNextOf(ref stateMachine));

        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine
            => awaiter.UnsafeOnCompleted(promise.MoveNextOf(ref stateMachine));
    }

    public struct AsyncUniTaskMethodBuilder<T>
    {
        Promise promise;

        public static AsyncUniTaskMethodBuilder<T> Create() => new AsyncUniTaskMethodBuilder<T> { promise = new Promise() };

        public UniTask<T> Task => new UniTask<T>(promise);

        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine => stateMachine.MoveNext();

        public void SetStateMachine(IAsyncStateMachine stateMachine) { }

        public void SetResult(T result) => promise.SetResult(result);

        public void SetException(Exception exception) => promise.SetException(exception);

        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine
            => awaiter.OnCompleted(promise.MoveNextOf(ref stateMachine));

        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine
            => awaiter.UnsafeOnCompleted(promise.MoveNextOf(ref stateMachine));
    }
}
