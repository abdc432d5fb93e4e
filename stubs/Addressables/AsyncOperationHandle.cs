// Stand-in for Addressables' AsyncOperationHandle (UnityEngine.ResourceManagement.AsyncOperations), for running the game headless on .NET.
using System;
using System.Collections.Generic;

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    // One load or instantiation. It completes on a later frame (Operations.Post), or at once through WaitForCompletion;
    // a handler added when it is already complete runs on the next frame, never inside the subscription.
    internal sealed class Operation
    {
        readonly Func<object> work;
        readonly List<(Delegate key, Action run)> handlers = new List<(Delegate, Action)>();
        internal object Result;
        internal bool IsDone, Released;

        internal Operation(Func<object> work)
        {
            this.work = work;
            Operations.Post(Complete);
        }

        // An operation that finishes when something else calls Finish (scene unloading).
        internal Operation() { }

        internal void Complete()
        {
            if (IsDone || work == null) return;
            try
            {
                Finish(work(), null);
            }
            catch (Exception e)
            {
                Finish(null, e);
            }
        }

        internal void Finish(object result, Exception error)
        {
            if (IsDone) return;
            Result = result;
            IsDone = true;
            if (error != null) Debug.LogError(error.Message);
            var now = handlers.ToArray();
            handlers.Clear();
            foreach (var h in now) Operations.Run(h.run);
        }

        internal void AddHandler(Delegate key, Action run)
        {
            if (key == null) return;
            if (IsDone)
            {
                Operations.Post(run);
                return;
            }
            handlers.Add((key, run));
        }

        internal void RemoveHandler(Delegate key)
        {
            int i = handlers.FindIndex(h => Equals(h.key, key));
            if (i >= 0) handlers.RemoveAt(i);
        }
    }

    // Runs work on a later frame: as an engine AsyncOperation, finished at the start of the next frame the engine runs.
    internal static class Operations
    {
        internal static void Post(Action run) => Engine.StartOperation(new AsyncOperation(run));

        internal static void Run(Action run)
        {
            try
            {
                run();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }

    public struct AsyncOperationHandle
    {
        internal readonly Operation op;

        internal AsyncOperationHandle(Operation op) { this.op = op; }

        public bool IsDone => op == null || op.Released || op.IsDone;
        public bool IsValid() => op != null && !op.Released;
        public object Result => op?.Result;

        public event Action<AsyncOperationHandle> Completed
        {
            add { var h = this; op?.AddHandler(value, () => value(h)); }
            remove { op?.RemoveHandler(value); }
        }

        public object WaitForCompletion()
        {
            op?.Complete();
            return Result;
        }
    }

    public struct AsyncOperationHandle<TObject>
    {
        internal readonly Operation op;

        internal AsyncOperationHandle(Operation op) { this.op = op; }

        public bool IsDone => op == null || op.Released || op.IsDone;
        public bool IsValid() => op != null && !op.Released;
        public TObject Result => op?.Result is TObject r ? r : default;

        public event Action<AsyncOperationHandle<TObject>> Completed
        {
            add { var h = this; op?.AddHandler(value, () => value(h)); }
            remove { op?.RemoveHandler(value); }
        }

        public TObject WaitForCompletion()
        {
            op?.Complete();
            return Result;
        }

        public static implicit operator AsyncOperationHandle(AsyncOperationHandle<TObject> handle) => new AsyncOperationHandle(handle.op);
    }
}
