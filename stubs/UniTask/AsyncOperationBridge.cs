// Small working replacement for UniTask's UnityAsyncExtensions: `await` on an AsyncOperation of the engine stand-in, for running the game headless on .NET.
using UnityEngine;

namespace Cysharp.Threading.Tasks
{
    public static class UnityAsyncExtensions
    {
        // Resumes at the Update of the frame the operation is done in.
        public static UniTask.Awaiter GetAwaiter(this AsyncOperation asyncOperation)
        {
            if (asyncOperation.isDone) return UniTask.CompletedTask.GetAwaiter();
            return UniTask.WaitUntil(() => asyncOperation.isDone).GetAwaiter();
        }
    }
}
