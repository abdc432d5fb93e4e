// Stand-in for Unity's AsyncOperation: finished by the Engine loop on a later frame, for running the game headless on .NET.
using System;

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        readonly Action work;
        bool done;
        float heldProgress;
        Action<AsyncOperation> onCompleted;

        internal AsyncOperation(Action work) { this.work = work; }

        public bool isDone => done;
        /// <summary>
        /// Unlike Unity's real load progress, this reads 0 (0.9 once held) until finished, then 1.
        /// </summary>
        public float progress => done ? 1f : heldProgress;
        public bool allowSceneActivation { get; set; } = true;
        public int priority { get; set; }

        public event Action<AsyncOperation> completed
        {
            add { if (done) value?.Invoke(this); else onCompleted += value; }
            remove { onCompleted -= value; }
        }

        internal void Hold() => heldProgress = 0.9f;

        internal void Finish()
        {
            try { work?.Invoke(); }
            catch (Exception e) { Engine.LogException(e); }
            done = true;
            var handlers = onCompleted;
            onCompleted = null;
            try { handlers?.Invoke(this); }
            catch (Exception e) { Engine.LogException(e); }
        }
    }
}
