// Small working replacement for UniTask's Cysharp.Threading.Tasks.Linq namespace (the game only names it in `using` lines), for running the game headless on .NET.
namespace Cysharp.Threading.Tasks.Linq
{
    public static class UniTaskAsyncEnumerable
    {
    }
}
